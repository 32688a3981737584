/*
 * Turns immediate-mode GUI drawing into awaitable UniTasks. Each From* call registers a completion
 * source, together with its drawing callbacks, in a list held by one lazily created component that
 * persists across scene loads. That component's OnGUI draws every registered entry on each IMGUI
 * pass. The caller's callback receives an action that completes the task, with a value in the
 * ValueFrom variants. Once the task ends for any reason, a continuation removes the entry and runs
 * the optional close action, while the window variants keep their rect and scroll position between
 * passes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace JalroLix.Tasks
{
    public class AsyncGUI: MonoBehaviour
    {
        /// <summary>
        /// Keyed by IUniTaskSource so generic and non-generic completion sources share one list;
        /// the key only serves to tell entries apart when one is removed.
        /// </summary>
        private readonly List<KeyValuePair<IUniTaskSource, GUIActions>> _guis = new();

        /// <summary>
        /// Per-entry callbacks bound to one completion source; TrySetException and TrySetCancelled
        /// let OnGUI end a task without knowing its result type. The token is only checked at the
        /// start of each OnGUI pass, so a cancellation takes effect on the next pass rather than at
        /// once.
        /// </summary>
        private readonly struct GUIActions
        {
            public readonly Action OnGUI;
            public readonly Action OnClose;
            public readonly Action<Exception> TrySetException;
            public readonly Action<CancellationToken> TrySetCancelled;
            public readonly CancellationToken CancellationToken;

            public GUIActions(Action onGUI, Action onClose, Action<Exception> trySetException, Action<CancellationToken> trySetCancelled, CancellationToken cancellationToken)
            {
                OnGUI = onGUI;
                OnClose = onClose;
                TrySetException = trySetException;
                TrySetCancelled = trySetCancelled;
                CancellationToken = cancellationToken;
            }
        }

        private static AsyncGUI _instance;

        /// <summary>
        /// Creates the host GameObject on first use and marks it to survive scene loads so open
        /// GUIs keep drawing; Unity's overloaded null check makes a destroyed instance count as
        /// missing, so a new one is made then.
        /// </summary>
        private static AsyncGUI GetInstance()
        {
            if (_instance != null) return _instance;
            var gameObject = new GameObject("AsyncGUI");
            _instance = gameObject.AddComponent<AsyncGUI>();
            DontDestroyOnLoad(gameObject);
            return _instance;
        }

        /// <summary>
        /// Draws every open GUI once per IMGUI pass, over a copy because completing a task removes its
        /// entry. A cancelled token ends its task instead of drawing it, and an exception thrown while
        /// drawing faults that task alone.
        /// </summary>
        private void OnGUI()
        {
            foreach (var gui in _guis.ToArray())
            {
                var actions = gui.Value;
                if (actions.CancellationToken.IsCancellationRequested)
                {
                    actions.TrySetCancelled(actions.CancellationToken);
                    continue;
                }

                try { actions.OnGUI(); }
                catch (OperationCanceledException) { actions.TrySetCancelled(CancellationToken.None); }
                catch (Exception e) { actions.TrySetException(e); }
            }
        }

        public static async UniTask From(Action<Action> onGUI, CancellationToken cancellationToken, Action onClose = null)
        {
            var popupInstance = GetInstance();
            var completionSource = new UniTaskCompletionSource();

            var guis = popupInstance._guis;
            // The callback gets a close action that calls TrySetResult, so calling it again on
            // later passes or after completion has no effect.
            var kvp = new KeyValuePair<IUniTaskSource, GUIActions>(completionSource, new GUIActions(
                onGUI: () => onGUI(() => completionSource.TrySetResult()),
                onClose: onClose,
                trySetException: e => completionSource.TrySetException(e),
                trySetCancelled: c => completionSource.TrySetCanceled(c),
                cancellationToken: cancellationToken
                ));
            guis.Add(kvp);
            // Registered after the Add so the entry exists when this runs; it removes the entry by
            // value and then runs onClose whether the task succeeded, failed or was cancelled.
            completionSource.Task.GetAwaiter().OnCompleted(() => { guis.Remove(kvp); kvp.Value.OnClose?.Invoke(); });
            await completionSource.Task;
        }

        public static async UniTask FromWindow(Action<Action> onGUI, int windowId, Rect screenRect, string title, bool draggable = true, CancellationToken cancellationToken = default, Action onClose = null)
        {
            var popupInstance = GetInstance();
            var completionSource = new UniTaskCompletionSource();

            var guis = popupInstance._guis;
            // Captured by the window closure so the scroll offset, like the reassigned screenRect,
            // carries over from one pass to the next.
            Vector2 scrollPosition = Vector2.zero;
            var kvp = new KeyValuePair<IUniTaskSource, GUIActions>(completionSource, new GUIActions(
                onGUI: () => screenRect = GUILayout.Window(windowId, screenRect, _ =>
                {
                {
                    // Failures raised while drawing the window content are routed to this task's
                    // completion source, cancellation becoming a cancelled task and anything else
                    // a faulted one.
                    try
                    {
                        using var scope = new GUILayout.ScrollViewScope(scrollPosition);
                        // Keeps the position the scroll view reports so the next pass starts where
                        // the user left it.
                        scrollPosition = scope.scrollPosition;
                        onGUI(() => completionSource.TrySetResult());
                    }
                    catch (OperationCanceledException)
                    {
                        completionSource.TrySetCanceled(CancellationToken.None);
                    }
                    catch (Exception e)
                    {
                        completionSource.TrySetException(e);
                    }

                    // Called after the content so the whole window area acts as a drag handle when
                    // draggable is true.
                    if (draggable) GUI.DragWindow();
                }
                }, title),
                onClose: onClose,
                trySetException: e => completionSource.TrySetException(e),
                trySetCancelled: c => completionSource.TrySetCanceled(c),
                cancellationToken: cancellationToken
            ));
            guis.Add(kvp);
            completionSource.Task.GetAwaiter().OnCompleted(() => { guis.Remove(kvp); kvp.Value.OnClose?.Invoke(); });
            await completionSource.Task;
        }

        /// <summary>
        /// Like FromWindow, but the task completes with the value passed to the callback's setter,
        /// and no drag handling is added.
        /// </summary>
        public static async UniTask<TReturn> ValueFromWindow<TReturn>(Action<Action<TReturn>> onGUI, int windowId, Rect screenRect, string title, CancellationToken cancellationToken, Action onClose = null)
        {
            var popupInstance = GetInstance();
            var completionSource = new UniTaskCompletionSource<TReturn>();

            var guis = popupInstance._guis;
            Vector2 scrollPosition = Vector2.zero;
            var kvp = new KeyValuePair<IUniTaskSource, GUIActions>(completionSource, new GUIActions(
                onGUI: () => screenRect = GUILayout.Window(windowId, screenRect, _ =>
                {
                    try
                    {
                        using var scope = new GUILayout.ScrollViewScope(scrollPosition);
                        scrollPosition = scope.scrollPosition;
                        onGUI(result => completionSource.TrySetResult(result));
                    }
                    catch (OperationCanceledException)
                    {
                        completionSource.TrySetCanceled(CancellationToken.None);
                    }
                    catch (Exception e)
                    {
                        completionSource.TrySetException(e);
                    }
                }, title),
                onClose: onClose,
                trySetException: e => completionSource.TrySetException(e),
                trySetCancelled: c => completionSource.TrySetCanceled(c),
                cancellationToken: cancellationToken
                ));
            guis.Add(kvp);
            completionSource.Task.GetAwaiter().OnCompleted(() => { guis.Remove(kvp); kvp.Value.OnClose?.Invoke(); });
            return await completionSource.Task;
        }

        /// <summary>
        /// Value-returning form of From; the first value passed to the setter becomes the result,
        /// later ones are ignored by TrySetResult.
        /// </summary>
        public static async UniTask<TReturn> ValueFrom<TReturn>(Action<Action<TReturn>> onGUI, CancellationToken cancellationToken, Action onClose = null)
        {
            var popupInstance = GetInstance();
            var completionSource = new UniTaskCompletionSource<TReturn>();

            var guis = popupInstance._guis;
            var kvp = new KeyValuePair<IUniTaskSource, GUIActions>(completionSource, new GUIActions(
                onGUI: () => onGUI(result => completionSource.TrySetResult(result)),
                onClose: onClose,
                trySetException: e => completionSource.TrySetException(e),
                trySetCancelled: c => completionSource.TrySetCanceled(c),
                cancellationToken: cancellationToken
            ));
            guis.Add(kvp);
            completionSource.Task.GetAwaiter().OnCompleted(() => { guis.Remove(kvp); kvp.Value.OnClose?.Invoke(); });
            return await completionSource.Task;
        }
    }
}
