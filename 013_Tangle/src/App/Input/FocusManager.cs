using System;
using System.Linq;
using System.Collections.Generic;

namespace Tangle.App.Input
{
    /// <summary>
    /// Focus works as a stack: the last focusable in the list holds focus, and the list is empty
    /// when nothing is focused.
    /// </summary>
    public class FocusManager : IFocusManager
    {
        #region IFocusManager Interface
        /// <summary>
        /// LastOrDefault gives null when the list is empty, meaning no element holds focus.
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
            // Clears the stack without raising CurrentFocusChanged.
            _focusables.Clear();
        }
        #endregion

        #region Methods
        public bool ContainsFocusable(IFocusable focusable)
        {
            return _focusables.Contains(focusable);
        }

        #region Debugging Methods
        /// <summary>
        /// Builds one line per focusable for debugging; Log discards the text.
        /// </summary>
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
