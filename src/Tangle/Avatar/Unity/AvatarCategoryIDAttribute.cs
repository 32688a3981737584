/*
 * Marks a class with a category ID string, kept read-only exactly as passed to the constructor and
 * readable through reflection.
 */
using System;

namespace Tangle.Avatar.Unity
{
    [AttributeUsage(AttributeTargets.Class)]
    public class AvatarCategoryIDAttribute : Attribute
    {
        public readonly string CategoryID;

        public AvatarCategoryIDAttribute(string categoryID)
        {
            CategoryID = categoryID;
        }
    }
}
