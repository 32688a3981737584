/*
 * Adapts the generated UI action map to ITangleUIActions, giving each of its eight actions, from
 * Submit through Tab, its own UnityInputActionWrapper. Button-style actions such as Click and
 * Submit are used through the wrapper events. Value actions such as Point and ScrollWheel are read
 * with ReadValue, with a type matching their control. Enable, Disable and the enabled flag all act
 * on the single map, and Dispose releases all eight wrappers.
 */
using JalroLix.Tasks;
using UnityEngine;
using UnityEngine.Events;
using Tangle.App.Input;

namespace Tangle.App.Services.Input
{
    public class UnityUIActionsWrapper : ITangleUIActions
    {
        private TangleActions.UIActions _uiActions;
        
        public ITangleInputAction Submit { get; }
        public ITangleInputAction Cancel { get; }
        public ITangleInputAction Point { get; }
        public ITangleInputAction Click { get; }
        public ITangleInputAction ScrollWheel { get; }
        public ITangleInputAction MiddleClick { get; }
        public ITangleInputAction RightClick { get; }
        public ITangleInputAction Tab { get; }

        public bool enabled => _uiActions.enabled;
        public string GetName() => _uiActions.Get().name;
        /// <summary>
        /// Every wrapper subscribes to its action here, so building this object twice over the same
        /// map would add a second set of handlers to each action.
        /// </summary>
        public UnityUIActionsWrapper(TangleActions.UIActions uiActions)
        {
            _uiActions = uiActions;
            Submit = new UnityInputActionWrapper(_uiActions.Submit);
            Cancel = new UnityInputActionWrapper(_uiActions.Cancel);
            Point = new UnityInputActionWrapper(_uiActions.Point);
            Click = new UnityInputActionWrapper(_uiActions.Click);
            ScrollWheel = new UnityInputActionWrapper(_uiActions.ScrollWheel);
            MiddleClick = new UnityInputActionWrapper(_uiActions.MiddleClick);
            RightClick = new UnityInputActionWrapper(_uiActions.RightClick);
            Tab = new UnityInputActionWrapper(_uiActions.Tab);
        }
        
        /// <summary>
        /// After this call the underlying actions are disposed, and reading any property's value or
        /// events is no longer valid.
        /// </summary>
        public void Dispose()
        {
            Submit?.Dispose();
            Cancel?.Dispose();
            Point?.Dispose();
            Click?.Dispose();
            ScrollWheel?.Dispose();
            MiddleClick?.Dispose();
            RightClick?.Dispose();
            Tab?.Dispose();
        }

        public void Enable()
        {
            _uiActions.Enable();
        }

        public void Disable()
        {
            _uiActions.Disable();
        }
    }
}
