/*
 * Adapts the generated session action map to ITangleSessionActions. The constructor wraps each
 * session action in its own UnityInputActionWrapper, and the wrapper subscribes to that action at
 * once. Each interface property therefore raises Started, Canceled and Performed as soon as the
 * map is enabled. Enable and Disable act on the whole map and leave the wrappers subscribed, so
 * events stop while the map is disabled and start again when it is enabled. Dispose releases every
 * wrapper, and with it every underlying action.
 */
using JalroLix.Tasks;
using Tangle.App.Input;

namespace Tangle.App.Services.Input
{
    public class UnitySessionActionsWrapper : ITangleSessionActions
    {
        private TangleActions.SessionActions _sessionActions;

        /// <summary>
        /// Reports the map's own enabled state, which the asset-level Enable and Disable in
        /// UnityInputSystem also change.
        /// </summary>
        public bool enabled => _sessionActions.enabled;
        public string GetName() => _sessionActions.Get().name;
        public ITangleInputAction RaiseFingies { get; }
        public ITangleInputAction ToggleMic { get; }
        public ITangleInputAction ToggleVideo { get; }
        public ITangleInputAction ZoomIn { get; }
        public ITangleInputAction ZoomOut { get; }
        public ITangleInputAction Away { get; }
        public ITangleInputAction SetUserStatus { get; }
        public ITangleInputAction ToggleMoveMode { get; }
        public ITangleInputAction ToggleCursors { get; }
        public ITangleInputAction CameraFit { get; }
        public ITangleInputAction ToggleDoorState { get; }
        public ITangleInputAction Airhorn { get; }
        public ITangleInputAction Home { get; }
        public ITangleInputAction Confetti { get; }
        public ITangleInputAction EnvironmentalVolumeUp { get; }
        public ITangleInputAction EnvironmentalVolumeDown { get; }
        public ITangleInputAction PasteLink { get; }
        public ITangleInputAction ToggleFullScreen { get; }

        /// <summary>
        /// Each property wraps the generated action of the same name, except ToggleFullScreen,
        /// which wraps the generated ToggleFullscreen. A new session action needs a property, a
        /// line here and a line in Dispose, or it will not be exposed or released.
        /// </summary>
        public UnitySessionActionsWrapper(TangleActions.SessionActions sessionActions)
        {
            _sessionActions = sessionActions;
            RaiseFingies = new UnityInputActionWrapper(_sessionActions.RaiseFingies);
            ToggleMic = new UnityInputActionWrapper(_sessionActions.ToggleMic);
            ToggleVideo = new UnityInputActionWrapper(_sessionActions.ToggleVideo);
            ZoomIn = new UnityInputActionWrapper(_sessionActions.ZoomIn);
            ZoomOut = new UnityInputActionWrapper(_sessionActions.ZoomOut);
            Away = new UnityInputActionWrapper(_sessionActions.Away);
            SetUserStatus = new UnityInputActionWrapper(_sessionActions.SetUserStatus);
            ToggleMoveMode = new UnityInputActionWrapper(_sessionActions.ToggleMoveMode);
            ToggleCursors = new UnityInputActionWrapper(_sessionActions.ToggleCursors);
            CameraFit = new UnityInputActionWrapper(_sessionActions.CameraFit);
            ToggleDoorState = new UnityInputActionWrapper(_sessionActions.ToggleDoorState);
            Airhorn = new UnityInputActionWrapper(_sessionActions.Airhorn);
            Home = new UnityInputActionWrapper(_sessionActions.Home);
            Confetti = new UnityInputActionWrapper(_sessionActions.Confetti);
            EnvironmentalVolumeUp = new UnityInputActionWrapper(_sessionActions.EnvironmentalVolumeUp);
            EnvironmentalVolumeDown = new UnityInputActionWrapper(_sessionActions.EnvironmentalVolumeDown);
            PasteLink = new UnityInputActionWrapper(_sessionActions.PasteLink);
            ToggleFullScreen = new UnityInputActionWrapper(_sessionActions.ToggleFullscreen);
        }

        /// <summary>
        /// The order follows the constructor. Each call unsubscribes a wrapper and disposes its
        /// InputAction, but the map's enabled state stays as it is.
        /// </summary>
        public void Dispose()
        {
            RaiseFingies?.Dispose();
            ToggleMic?.Dispose();
            ToggleVideo?.Dispose();
            ZoomIn?.Dispose();
            ZoomOut?.Dispose();
            Away?.Dispose();
            SetUserStatus?.Dispose();
            ToggleMoveMode?.Dispose();
            ToggleCursors?.Dispose();
            CameraFit?.Dispose();
            ToggleDoorState?.Dispose();
            Airhorn?.Dispose();
            Home?.Dispose();
            Confetti?.Dispose();
            EnvironmentalVolumeUp?.Dispose();
            EnvironmentalVolumeDown?.Dispose();
            PasteLink?.Dispose();
            ToggleFullScreen?.Dispose();
        }

        /// <summary>
        /// Affects only this map, not the other maps in the same asset.
        /// </summary>
        public void Enable()
        {
            _sessionActions.Enable();
        }

        public void Disable()
        {
            _sessionActions.Disable();
        }
    }
}
