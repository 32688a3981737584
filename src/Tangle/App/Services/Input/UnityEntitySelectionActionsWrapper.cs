/*
 * Adapts the generated entity-selection action map to ITangleEntitySelectionActions. Delete and
 * Copy each get their own UnityInputActionWrapper. Enable and Disable switch the whole map, and
 * Dispose releases only the two wrappers, which leaves the map's enabled state unchanged.
 */
using JalroLix.Tasks;
using Tangle.App.Input;
using UnityEngine.InputSystem;

namespace Tangle.App.Services.Input
{
    public class UnityEntitySelectionActionsWrapper : ITangleEntitySelectionActions
    {
        private TangleActions.EntitySelectionActions _entitySelectionActions;

        public bool enabled => _entitySelectionActions.enabled;

        /// <summary>
        /// Get() returns the underlying action map, so this gives the map's name.
        /// </summary>
        public string GetName() => _entitySelectionActions.Get().name;

        public ITangleInputAction Delete { get; }
        public ITangleInputAction Copy { get; }

        public UnityEntitySelectionActionsWrapper(TangleActions.EntitySelectionActions entitySelectionActions)
        {
            _entitySelectionActions = entitySelectionActions;
            Delete = new UnityInputActionWrapper(_entitySelectionActions.Delete);
            Copy = new UnityInputActionWrapper(_entitySelectionActions.Copy);
        }
        
        /// <summary>
        /// Each wrapper unsubscribes from its action and disposes it, so these properties must not
        /// be used after this call.
        /// </summary>
        public void Dispose()
        {
            Delete?.Dispose();
            Copy?.Dispose();
        }

        public void Enable()
        {
            _entitySelectionActions.Enable();
        }

        public void Disable()
        {
            _entitySelectionActions.Disable();
        }
    }
}
