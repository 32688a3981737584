/*
 * Builds the generated TangleActions asset, enables it and exposes it through
 * UnityTangleActionsWrapper. A binding mask keeps only the bindings in the Windows control
 * scheme's group active. Every action map is then enabled explicitly. Teardown disables the asset
 * first and then disposes the wrapper tree, which releases every per-action wrapper.
 */
using JalroLix.Tasks;
using Tangle.App.Input;
using UnityEngine.InputSystem;

namespace Tangle.App.Services.Input
{
    public class UnityInputSystem : IInputSystem
    {
        private readonly global::TangleActions _tangleInputActions;
        private readonly UnityUIActionsWrapper _uiActionsWrapper;
        public ITangleActions TangleActions { get; }

        public UnityInputSystem()
        {
            _tangleInputActions = new global::TangleActions();
            _tangleInputActions.Enable();
            TangleActions = new UnityTangleActionsWrapper(_tangleInputActions);

            // The mask is set before the maps are enabled, so bindings outside the Windows
            // scheme's group never take effect.
            DisablePlatformSpecificBindings();
            
            foreach (var actionMap in _tangleInputActions.asset.actionMaps)
            {
                actionMap.Enable();
            }
        }

        private void DisablePlatformSpecificBindings()
        {
            InputControlScheme activeControlScheme;

            activeControlScheme = _tangleInputActions.WindowsScheme;

            // The mask is always built from the Windows scheme's group, whatever platform is
            // running.
            _tangleInputActions.bindingMask = InputBinding.MaskByGroup(activeControlScheme.bindingGroup);
        }

        public void Teardown()
        {
            _tangleInputActions?.Disable();
            TangleActions?.Dispose();
        }
    }
}
