/*
 * Wraps shortcut display text in italic, light-weight rich-text tags, either as one string or
 * split across a pair.
 */
namespace Tangle.App.Unity
{
    public static class TooltipContentUtility
    {
        public static void FormatShortcutString(ref string shortcutDisplayName)
        {
            shortcutDisplayName = "<i><font-weight=300>" + shortcutDisplayName + "</i></font-weight>";
        }
        
        /// <summary>
        /// The opening tag is placed on the first string and the closing tag on the second.
        /// </summary>
        public static void FormatShortcutStrings(ref string firstShortcutDisplayName, ref string secondShortcutDisplayName)
        {
            firstShortcutDisplayName = "<i><font-weight=300>" + firstShortcutDisplayName;
            secondShortcutDisplayName = secondShortcutDisplayName + "</i></font-weight>";
        }
    }
}
