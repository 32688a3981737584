/*
 * Connects a Unity object to an injected focus manager. It takes focus on enable when
 * FocusOnEnabled is set, and releases it on disable or destroy. Each call to OnInputFocusChanged
 * raises FocusChanged and rewires the UI Cancel and Submit actions, so the serialized UnityEvents
 * fire only after focus has been gained.
 */
using System;
using JalroLix.Core.Unity;
using Tangle.App.Input;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

namespace Tangle.App.Unity
{
	public class FocusableBehaviour : MonoBehaviour, IFocusable
	{
		[Header("Get focus when enabled")]
		public bool FocusOnEnabled = false;

		public bool IsInputFocused => _focusManager.CurrentFocusable == this;

		private IFocusManager _focusManager;
		private IInputSystem _inputSystem;
		private ITangleLogger _logger;

		public event Action<bool> FocusChanged;

		public UnityEvent onCancelPerformed;
		public UnityEvent onSubmitPerformed;

		[Inject]
		public void Construct(IFocusManager focusManager, IInputSystem inputSystem, ITangleLogger logger)
		{
			_focusManager = focusManager;
			_inputSystem = inputSystem;
			_logger = logger;
		}

		public void OnInputFocusChanged(bool gainedFocus)
		{
			FocusChanged?.SafeInvoke<bool>(gainedFocus, _logger.Error);

			// Without input actions there is nothing to rewire, so only the event is raised.
			if (_inputSystem?.TangleActions == null) return;
			
			// Unsubscribing first stops handlers from stacking when focus is gained twice, and
			// leaves them detached when focus is lost.
			_inputSystem.TangleActions.UI.Cancel.Performed -= FireCancelEvent;
			_inputSystem.TangleActions.UI.Submit.Performed -= FireSubmitEvent;
			
			if (!gainedFocus) return;
				
			_inputSystem.TangleActions.UI.Submit.Performed += FireSubmitEvent;
			_inputSystem.TangleActions.UI.Cancel.Performed += FireCancelEvent;
		}

		private void OnEnable()
		{
			if (FocusOnEnabled)
				GetFocus();
		}

		private void OnDisable()
		{
			ReleaseFocus();
		}

		private void OnDestroy()
		{
			if (_focusManager != null)
				ReleaseFocus();

			_inputSystem.TangleActions.UI.Cancel.Performed -= FireCancelEvent;
			_inputSystem.TangleActions.UI.Submit.Performed -= FireSubmitEvent;
		}

		private void FireCancelEvent()
		{
			onCancelPerformed?.Invoke();
		}

		private void FireSubmitEvent()
		{
			onSubmitPerformed?.Invoke();
		}

		public void GetFocus()
		{
			_focusManager.GetInputFocus(this);
		}

		public void ReleaseFocus()
		{
			_focusManager?.ReleaseInputFocus(this);
		}
	}
}
