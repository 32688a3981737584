/*
 * Holds the shared Add Component menu paths under which this library's UI components are listed.
 */
namespace JalroLix.UI {
    public static class ComponentMenu {
        public const string BasePath = "absurd:joy/UI/";
        public const string EffectPath = BasePath + "Effects/";
        public const string AnimationPath = BasePath + "Animation/";
    }
}
