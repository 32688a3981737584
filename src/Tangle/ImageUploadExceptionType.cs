/*
 * Four image upload failure kinds, plus a second set of names that alias the same four values.
 */
namespace Tangle
{
    public enum ImageUploadExceptionType
    {
        FileNotFound,
        FileCannotBeAccessed,
        FileIsTooLarge,
        FileNotCorrectType,
        FileDoesNotExist = FileNotFound,
        CouldNotGetLocalImage = FileCannotBeAccessed,
        SizeLimitReached = FileIsTooLarge,
        CorrectFileTypeOnly = FileNotCorrectType,
    }
}
