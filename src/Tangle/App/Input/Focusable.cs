using System;

namespace Tangle.App.Input
{
    /// <summary>
    /// Focus is held by the focus manager; this object has focus only while it is the manager's
    /// current focusable.
    /// </summary>
    public class Focusable : IFocusable
    {
        #region IFocusable Interface
        public bool IsInputFocused => _focusManager.CurrentFocusable == this;
        public event Action<bool> FocusChanged;
        #endregion

        #region Data Members
        private IFocusManager _focusManager;
        private ITangleLogger _logger;
        #endregion

        #region Creation and Destruction Methods
        public Focusable(IFocusManager focusManager, ITangleLogger logger)
        {
            _focusManager = focusManager;
            _logger = logger;
        }

        /// <summary>
        /// Removes focusable from input focus manager when object is destroyed.
        /// Ensures that destroyed focusables that hold focus don't require polling to determine when focus is lost
        /// </summary>
        public void OnInputFocusChanged(bool gainedFocus)
        {
            FocusChanged?.Invoke(gainedFocus);
        }

        public void Dispose()
        {
            // Releases focus on disposal, so a destroyed focusable that holds focus does not leave
            // focus stuck on it.
            _focusManager.ReleaseInputFocus(this);
        }
        #endregion
    }
}
