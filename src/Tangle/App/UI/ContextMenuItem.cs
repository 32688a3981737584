/*
 * An immutable pair of a menu label and the action it runs.
 */
using System;

namespace Tangle.App.UI
{
    public readonly struct ContextMenuItem
    {
        public readonly string label;
        public readonly Action action;

        public ContextMenuItem(string label, Action action)
        {
            this.label = label;
            this.action = action;
        }
    }
}
