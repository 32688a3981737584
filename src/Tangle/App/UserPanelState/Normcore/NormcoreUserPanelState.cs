/*
 * Wraps one user's realtime panel-state model as an IUserPanelState. Properties read the model's
 * fields directly, and each didChange callback hooked in the constructor is forwarded as a typed
 * event that passes this wrapper as sender. Room changes are the only case with extra state: the
 * wrapper remembers the last room id so it can report both the old and the new id. Dispose removes
 * every hook and drops the model, so the wrapper must not be read after that.
 */
using System;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using Normal.Realtime;
using ConnectOptions = Normal.Realtime.Room.ConnectOptions;
using OneOf;
using Tangle.App;
using Tangle.App.UserPanelState;
using Tangle.App.UserPanelState.Normcore;
using Tangle.CommonRealtime;
using UnityEngine.SceneManagement;

namespace Tangle.App.UserPanelState.Normcore
{
    /// <summary>
    /// Read-only view that the provider creates for every user except the local one; the local
    /// user's subclass adds the setters.
    /// </summary>
    public class NormcoreUserPanelState : IUserPanelState, IDisposable
    {
        public event Action<IUserPanelState, uint, uint> CurrentRoomIdChanged;

        public uint CurrentRoomId => _panelStateRtModel.currentRoomId;

        public event Action<IUserPanelState, bool> IsMicOnChanged;
        public bool IsMicOn => _panelStateRtModel.isMicOn;

        public bool IsVideoOn => _panelStateRtModel.isVideoOn;

        public bool IsScreenShareOn => _panelStateRtModel.isScreenShareOn;

        public bool IsTransitioning => _panelStateRtModel.isTransitioning;

        public event Action<IUserPanelState, IUserPanelState.PanelOverlayState> OverlayChanged;
        /// <summary>
        /// The stored uint is cast unchecked, so a value with no matching member comes back as an
        /// undefined PanelOverlayState rather than failing.
        /// </summary>
        public IUserPanelState.PanelOverlayState OverlayState => (IUserPanelState.PanelOverlayState)_panelStateRtModel.panelOverlayState;

        public event Action<IUserPanelState, float> FingieStateChanged;
        public float FingieState => _panelStateRtModel.fingieState;

        public event Action<IUserPanelState, string> UserStatusChanged;
        public string UserStatus => _panelStateRtModel.userStatus;

        public event Action<IUserPanelState, bool> IsVideoOnChanged;
        public event Action<IUserPanelState, bool> IsScreenShareOnChanged;
        public event Action<IUserPanelState, bool> IsTransitioningChanged;

        /// <summary>
        /// Protected so the local subclass writes to the same model whose callbacks are wired to
        /// the events below; it is null after Dispose.
        /// </summary>
        protected UserPanelStateModel _panelStateRtModel;

        /// <summary>
        /// Seeded from the model, so the first room change reports the room the user was in.
        /// </summary>
        private uint previousRoomID;

        public NormcoreUserPanelState(UserPanelStateModel model){
            
            _panelStateRtModel = model;
            previousRoomID = model.currentRoomId;

            // Each hook subscribed here has a matching removal in Dispose; a handler added in only
            // one place would leave the model referencing this wrapper.
            _panelStateRtModel.currentRoomIdDidChange += OnCurrentRoomChanged;
            _panelStateRtModel.isMicOnDidChange += OnMicOnChanged;
            _panelStateRtModel.panelOverlayStateDidChange += OnOverlayChanged;
            _panelStateRtModel.fingieStateDidChange += OnFingieStateChanged;
            _panelStateRtModel.userStatusDidChange += OnUserStatusChanged;
            _panelStateRtModel.isVideoOnDidChange += IsVideoOnDidChange;
            _panelStateRtModel.isScreenShareOnDidChange += IsScreenShareOnDidChange;
            _panelStateRtModel.isTransitioningDidChange += IsTransitioningChange;
        }
        
        public void Dispose(){

            _panelStateRtModel.currentRoomIdDidChange -= OnCurrentRoomChanged;
            _panelStateRtModel.isMicOnDidChange -= OnMicOnChanged;
            _panelStateRtModel.panelOverlayStateDidChange -= OnOverlayChanged;
            _panelStateRtModel.fingieStateDidChange -= OnFingieStateChanged;
            _panelStateRtModel.userStatusDidChange -= OnUserStatusChanged;
            _panelStateRtModel.isVideoOnDidChange -= IsVideoOnDidChange;
            _panelStateRtModel.isScreenShareOnDidChange -= IsScreenShareOnDidChange;
            _panelStateRtModel.isTransitioningDidChange -= IsTransitioningChange;

            _panelStateRtModel = null;
        }

        /// <summary>
        /// The model argument is ignored; as with every forwarded event, listeners receive the
        /// wrapper rather than the model.
        /// </summary>
        private void IsVideoOnDidChange(UserPanelStateModel model, bool value){
            IsVideoOnChanged?.Invoke(this, value);
        }

        private void IsScreenShareOnDidChange(UserPanelStateModel model, bool value){
            IsScreenShareOnChanged?.Invoke(this, value);
        }
        private void IsTransitioningChange(UserPanelStateModel model, bool value){
            IsTransitioningChanged?.Invoke(this, value);
        }

        /// <summary>
        /// The change is raised with the remembered id first, and only then is the new id stored.
        /// For example, moving from room 5 to room 7 fires (this, 5, 7) and leaves previousRoomID
        /// at 7 for the next change.
        /// </summary>
        private void OnCurrentRoomChanged(UserPanelStateModel rtModel, uint newRoomID){
            CurrentRoomIdChanged?.Invoke(this, previousRoomID, newRoomID);
            previousRoomID = newRoomID;
        }

        private void OnMicOnChanged(UserPanelStateModel rtModel, bool isMicOn){
            IsMicOnChanged?.Invoke(this, isMicOn);
        }

        private void OnOverlayChanged(UserPanelStateModel rtModel, uint overlayState){
            OverlayChanged?.Invoke(this, (IUserPanelState.PanelOverlayState)overlayState);
        }

        private void OnFingieStateChanged(UserPanelStateModel rtModel, float fingieState){
            FingieStateChanged?.Invoke(this, fingieState);
        }

        private void OnUserStatusChanged(UserPanelStateModel rtModel, string status){
            UserStatusChanged?.Invoke(this, status);
        }
    }
}
