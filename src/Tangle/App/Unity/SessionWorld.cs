/*
 * Links the viewport and entity systems: while the viewport's move mode is on, entity controls are
 * switched off, and they come back when it ends.
 */
using Tangle.App.Unity.Entities;
using UnityEngine;
using Zenject;
using EntitySystem = Tangle.App.Unity.Entities.EntitySystem;
using Logger = Tangle.EditorNonConditionalWarningLogger;

namespace Tangle.App.Unity
{
    public class SessionWorld : MonoBehaviour
    {
        private ViewportSystem _viewportSystem;
        private EntitySystem _entitySystem;

        [Inject]
        public void Construct( EntitySystem entitySystem, ViewportSystem viewportSystem )
        {
            _entitySystem = entitySystem;
            _viewportSystem = viewportSystem;
        }

        void Start()
        {
            // Subscribed in Start and removed in OnDestroy. The Unity bool check there skips
            // unsubscribing from a viewport system that is already destroyed.
            _viewportSystem.MoveModeChanged += OnViewportMoveModeChanged;
        }

        public void OnDestroy()
        {
            if ( _viewportSystem ) _viewportSystem.MoveModeChanged -= OnViewportMoveModeChanged;
        }

        void OnViewportMoveModeChanged( bool active )
        {
            _entitySystem.SetControlsActive( !active );
        }
    }
}
