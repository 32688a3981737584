/*
 * Shows one cursor out of a set ordered by integer priority: the highest-priority cursor whose
 * Active flag is set. Add and Remove change the set and then call Refresh, and cursors call
 * Refresh themselves when their state changes, so CurrentCursor tracks the last cursor that got
 * OnShow.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Tangle.App.Unity
{
    public static class CursorStack
    {
        /// <summary>
        /// SortedList keeps keys in ascending order, so the last index holds the highest priority.
        /// </summary>
        private static readonly SortedList<int, ICursor> Cursors = new SortedList<int, ICursor>();
        private static ICursor CurrentCursor;

        public static void Refresh()
        {
            if (Cursors.Count > 0)
            {
                for (int i = Cursors.Count - 1; i >= 0; --i)
                {
                    ICursor cursor = Cursors.Values[i];
                    if (cursor == null || !cursor.Active)
                    {
                        continue;
                    }

                    // If the winner is unchanged it only gets OnUpdate; a new winner first hides
                    // the old one, even one just removed from the list.
                    if (cursor == CurrentCursor)
                    {
                        cursor.OnUpdate();
                    }
                    else
                    {
                        CurrentCursor?.OnHide();
                        cursor.OnShow();
                        CurrentCursor = cursor;
                    }

                    return;
                }
            }

            if (CurrentCursor != null)
            {
                CurrentCursor.OnHide();
                CurrentCursor = null;
            }
        }

        public static void Add(int priority, ICursor cursor)
        {
            // Taken keys push the cursor down: with 5 and 4 in use, adding at 5 stores it at 3.
            while (Cursors.ContainsKey(priority))
            {
                Debug.LogWarning("Cursor " + cursor.Name + " has same priority as " + Cursors[priority].Name + ". Decrementing priority");
                --priority;
            }

            Cursors.Add(priority, cursor);
            Refresh();
        }

        public static bool Remove(ICursor cursor)
        {
            // Matches by reference and removes only the first match.
            for (int i = 0; i < Cursors.Values.Count; ++i)
            {
                if (Cursors.Values[i] != cursor)
                {
                    continue;
                }

                Cursors.RemoveAt(i);
                Refresh();
                return true;
            }

            return false;
        }
    }
}
