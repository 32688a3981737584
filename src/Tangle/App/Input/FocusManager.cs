/*
 * Keeps a stack of focusables in a list whose last entry holds input focus. GetInputFocus moves an
 * entry to the top and ReleaseInputFocus removes one. Whenever the top changes, OnFocusMoved tells
 * the old top it lost focus and the new top it gained it, then raises CurrentFocusChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace Tangle.App.Input
{
    public class FocusManager : IFocusManager
    {
        #region IFocusManager Interface
        /// <summary>
        /// Null when the stack is empty, so a null value here means nothing holds focus.
        /// </summary>
        public IFocusable CurrentFocusable => _focusables.LastOrDefault();
        public event Action CurrentFocusChanged;
        #endregion

        #region Data Members
        private readonly List<IFocusable> _focusables;
        private readonly ITangleLogger _logger;
        private const bool LogState = false;
        #endregion

        #region Creation and Destruction Methods
        public FocusManager(ITangleLogger logger)
        {
            _logger = logger;
            _focusables = new List<IFocusable>();
        }
        public void Dispose()
        {
            // Clears the stack without calling OnInputFocusChanged on anyone and without raising
            // CurrentFocusChanged.
            _focusables.Clear();
        }
        #endregion

        #region Methods
        public bool ContainsFocusable(IFocusable focusable)
        {
            return _focusables.Contains(focusable);
        }

        // Moves the focusable to the top of the stack; the one it replaces is told it lost focus.
        public void GetInputFocus(IFocusable focusable)
        {
            if (focusable == null || CurrentFocusable == focusable) return;
            var previous = CurrentFocusable;
            // Removing before adding moves an entry that is already on the stack instead of
            // duplicating it; for example [A, B, C] with GetInputFocus(A) becomes [B, C, A], and C
            // is told it lost focus.
            _focusables.Remove(focusable);
            _focusables.Add(focusable);
            OnFocusMoved(previous);
        }

        // Takes the focusable off the stack; if it held focus, the one below gets it back.
        public void ReleaseInputFocus(IFocusable focusable)
        {
            var previous = CurrentFocusable;
            // Removing an entry that is not on top changes no focus, so nobody is notified; with
            // [A, B], releasing B gives focus back to A, while releasing A only leaves [B].
            if (!_focusables.Remove(focusable) || previous != focusable) return;
            OnFocusMoved(previous);
        }

        private void OnFocusMoved(IFocusable previous)
        {
            previous?.OnInputFocusChanged(false);
            CurrentFocusable?.OnInputFocusChanged(true);
            CurrentFocusChanged?.Invoke();
        }

        #region Debugging Methods
        private void LogAllFocusables()
        {
            string focusableStr = string.Empty;
            foreach (IFocusable focusable in _focusables)
            {
                focusableStr += $"{focusable}\n";
            }

            Log(focusableStr);
        }
        private void Log(string str)
        {
        }
        #endregion
        #endregion
    }
}
