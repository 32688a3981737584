/*
 * Shows an immediate-mode GUI window with a scrollable body and up to three buttons, and returns
 * the button pressed as an awaitable result. Show builds a draw callback and a centred rectangle
 * and hands them to AsyncGUI.ValueFromWindow. The callback reports the clicked button through the
 * completion action it receives.
 */
#nullable enable
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using JalroLix.Tasks;
using JetBrains.Annotations;
using UnityEngine;

namespace Tangle.App.Unity
{
    public class NativeDialog
    {
        public enum DialogResult
        {
            Primary,
            Secondary,
            Close
        }

        public static async UniTask<DialogResult> Show(
            string title, string body, string closeButtonText, CancellationToken cancellationToken,
            [CanBeNull] string primaryButtonText = null, [CanBeNull] string secondaryButtonText = null)
        {
            // The window ID is a hash of all the texts joined together, with null buttons joining
            // as empty, so dialogs with identical text share an ID.
            int windowId = (title + body + closeButtonText + primaryButtonText + secondaryButtonText).GetHashCode();
            float width = 240;
            float height = 140;
            // Centres a 240 by 140 window; on a 1920 by 1080 screen its corner sits at (840, 470).
            Rect screenRect = new Rect((Screen.width - width) / 2, (Screen.height - height) / 2, width, height);
            Vector2 scrollPosition = new Vector2();
            Action<Action<DialogResult>> dialog = complete =>
            {
                using (var scrollView = new GUILayout.ScrollViewScope(scrollPosition))
                {
                    GUILayout.Label(body);
                    // The position is written back to the captured variable, so scrolling persists
                    // across GUI passes.
                    scrollPosition = scrollView.scrollPosition;
                }
                
                using (var h = new GUILayout.HorizontalScope())
                {
                    GUILayout.FlexibleSpace();
                    // Buttons whose text is null or whitespace are not drawn. Order is primary,
                    // secondary, close, and returning after complete skips the rest of the row.
                    if (!string.IsNullOrWhiteSpace(primaryButtonText) && GUILayout.Button(primaryButtonText))
                    {
                        complete(DialogResult.Primary);
                        return;
                    }
                    if (!string.IsNullOrWhiteSpace(secondaryButtonText) && GUILayout.Button(secondaryButtonText))
                    {
                        complete(DialogResult.Secondary);
                        return;
                    }
                    if (!string.IsNullOrWhiteSpace(closeButtonText) && GUILayout.Button(closeButtonText))
                    {
                        complete(DialogResult.Close);
                        return;
                    }
                    GUILayout.FlexibleSpace();
                }
            };
            
            return await AsyncGUI.ValueFromWindow(dialog, windowId, screenRect, title, cancellationToken);
        }
    }
}
