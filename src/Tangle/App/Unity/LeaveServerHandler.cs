using System;
using Tangle.App.Input;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Class to handle the leaving of a server.
    /// Opens the window to double-check that you want to leave.
    /// </summary>
    public class LeaveServerHandler : IDisposable
	{
		readonly IInputSystem _inputSystem;
		readonly IFocusable _sessionFocusable;
		private readonly ExitFlowPopupNotifications _exitFlowPopupNotifications;
		private readonly ITangleLogger _logger;

		/// <summary>
		/// Zenject injected constructor
		/// </summary>
		public LeaveServerHandler(IInputSystem inputSystem, 
			SessionFocusable sessionFocusable,
			ExitFlowPopupNotifications exitFlowPopupNotifications,
			ITangleLogger logger)
		{
			_inputSystem = inputSystem;
			_sessionFocusable = sessionFocusable;
			_exitFlowPopupNotifications = exitFlowPopupNotifications;
			_logger = logger;
			
			// Cancel is bound only while the session has focus. The binding is made in
			// OnSessionFocusChanged, not here.
			_sessionFocusable.FocusChanged += OnSessionFocusChanged;
		}

		public void Dispose()
        {
			if (_inputSystem != null && _inputSystem.TangleActions != null)
            {
				// Unhooked regardless of focus, because the handler stays bound if focus was never
				// lost before disposal.
				_inputSystem.TangleActions.UI.Cancel.Performed -= OnShortcutPerformed;
			}

			if (_sessionFocusable != null)
            {
				_sessionFocusable.FocusChanged -= OnSessionFocusChanged;
			}
		}
		
		private void OnSessionFocusChanged(bool gainedFocus)
		{
			// disable our cancel in case it was already hooked
			_inputSystem.TangleActions.UI.Cancel.Performed -= OnShortcutPerformed;

			if (!gainedFocus)
			{
				return;
			}

			// Together with the removal above, this leaves exactly one handler however many times
			// focus is gained.
			_inputSystem.TangleActions.UI.Cancel.Performed += OnShortcutPerformed;
		}

		void OnShortcutPerformed()
		{
			// queuing popup asking to confirm leaving the server
			_exitFlowPopupNotifications.QueueLeaveServerPopup();
		}
	}
}
