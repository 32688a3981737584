/*
 * Struct whose only member is a nested Category enum of Screen and Window.
 */
namespace Tangle.App.Unity
{
    public struct ScreenshareCategory
    {
        public enum Category { Screen, Window }
    }
}
