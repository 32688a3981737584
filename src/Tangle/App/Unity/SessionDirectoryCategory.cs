/*
 * Struct whose only member is a nested Category enum of User and Room.
 */
namespace Tangle.App.Unity
{
    public struct SessionDirectoryCategory
    {
        public enum Category { User, Room }
    }
}
