/*
 * Adapts the generated settings-menu action map to ITangleSettingsMenuActions, and exposes its
 * single ToggleMenu action as ToggleSettingsMenu. Enable and Disable switch the whole map. Dispose
 * releases the wrapped action but leaves the map's enabled state as it is.
 */
using JalroLix.Tasks;
using Tangle.App.Input;

namespace Tangle.App.Services.Input
{
    public class UnitySettingsMenuActionsWrapper : ITangleSettingsMenuActions
    {
        private TangleActions.SettingsMenuActions _settingsMenuActions;

        public bool enabled => _settingsMenuActions.enabled;
        public string GetName() => _settingsMenuActions.Get().name;
        public ITangleInputAction ToggleSettingsMenu { get; }
        
        public UnitySettingsMenuActionsWrapper(TangleActions.SettingsMenuActions settingsMenuActions)
        {
            _settingsMenuActions = settingsMenuActions;
            // The interface name ToggleSettingsMenu maps to the generated action ToggleMenu.
            ToggleSettingsMenu = new UnityInputActionWrapper(_settingsMenuActions.ToggleMenu);
        }
        
        public void Dispose()
        {
            ToggleSettingsMenu?.Dispose();
        }

        public void Enable()
        {
            _settingsMenuActions.Enable();
        }

        public void Disable()
        {
            _settingsMenuActions.Disable();
        }
    }
}
