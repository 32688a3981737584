/*
 * Writable side of a user panel state: it inherits the read-side events and properties, and adds
 * setters that write straight into the shared realtime model, whose change callbacks then raise
 * the inherited events.
 */
using UnityEngine;
using Normal.Realtime;
using JalroLix.AbsurdServer;
using Normal.Realtime.Collections;
using Tangle.CommonRealtime;
using Tangle.App;
using Zenject;
using Cysharp.Threading.Tasks;
using UnityEngine.SceneManagement;
using OneOf;
using ConnectOptions = Normal.Realtime.Room.ConnectOptions;

namespace Tangle.App.UserPanelState.Normcore
{
    public class LocalNormcoreUserPanelState : NormcoreUserPanelState, ILocalUserPanelState
    {
        public LocalNormcoreUserPanelState(UserPanelStateModel model) : base(model){
            
        }
        
        /// <summary>
        /// Ownership of the model is requested before the room id is written; the provider already
        /// assigns the local model to this client right after inserting it.
        /// </summary>
        public void SetCurrentRoomIdTo(uint newRoomId){
            _panelStateRtModel.RequestOwnership(false);
            _panelStateRtModel.currentRoomId = newRoomId;
        }

        public void SetMic(bool micOn){
            _panelStateRtModel.isMicOn = micOn;
        }

        public void SetVideo(bool videoOn){
            _panelStateRtModel.isVideoOn = videoOn;
        }
        
        public void SetScreenShare(bool setScreenShare){
            _panelStateRtModel.isScreenShareOn = setScreenShare;
        }
        
        public void SetTransitioning(bool setTransitioning){
            _panelStateRtModel.isTransitioning = setTransitioning;
        }

        /// <summary>
        /// The enum is stored as its uint value, and the base class casts it back both when reading
        /// OverlayState and when raising OverlayChanged.
        /// </summary>
        public void SetOverlayState(IUserPanelState.PanelOverlayState overlayState){
            _panelStateRtModel.panelOverlayState = (uint)overlayState;
        }
        
        public void SetFingieState(float fingieState){
            _panelStateRtModel.fingieState = fingieState;
        }
        
        public void SetUserStatus(string userStatus){
            _panelStateRtModel.userStatus = userStatus;
        }

    }
}
