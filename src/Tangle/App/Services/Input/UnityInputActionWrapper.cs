/*
 * Turns a Unity InputAction's started, canceled and performed callbacks into plain Action events
 * with no parameters, and passes value reads straight through. The constructor subscribes to the
 * action right away, and Dispose undoes those subscriptions and then disposes the action, which
 * this wrapper therefore owns.
 */
using System;
using UnityEngine.InputSystem;
using JalroLix.Core;
using Tangle.App.Input;

namespace Tangle.App.Services.Input
{
    public class UnityInputActionWrapper : ITangleInputAction
    {
        private InputAction _inputAction;

        /// <summary>
        /// Listeners get no callback context; to get a value they call ReadValue while handling the
        /// event.
        /// </summary>
        public event Action Started;
        public event Action Canceled;
        public event Action Performed;

        public UnityInputActionWrapper(InputAction inputAction)
        {
            _inputAction = inputAction;
            _inputAction.started += InputActionOnStarted;
            _inputAction.canceled += InputActionOnCanceled;
            _inputAction.performed += InputActionOnPerformed;
        }
        
        /// <summary>
        /// TValue must match the action's control value type, because the call goes straight to
        /// InputAction.ReadValue.
        /// </summary>
        public TValue ReadValue<TValue>() where TValue : struct
        {
            return _inputAction.ReadValue<TValue>();
        }

        private void InputActionOnPerformed(InputAction.CallbackContext obj)
        {
            Performed?.Invoke();
        }

        private void InputActionOnCanceled(InputAction.CallbackContext obj)
        {
            Canceled?.Invoke();
        }

        private void InputActionOnStarted(InputAction.CallbackContext obj)
        {
            Started?.Invoke();
        }

        /// <summary>
        /// The handlers are removed before the action is disposed, so no event can reach this
        /// wrapper during disposal.
        /// </summary>
        public void Dispose()
        {
            if (_inputAction == null)
            {
                return;
            }
            _inputAction.started -= InputActionOnStarted;
            _inputAction.canceled -= InputActionOnCanceled;
            _inputAction.performed -= InputActionOnPerformed;
            _inputAction?.Dispose();
        }
    }
}
