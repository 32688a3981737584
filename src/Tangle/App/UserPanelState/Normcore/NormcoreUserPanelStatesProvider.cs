/*
 * Keeps a realtime-synchronised dictionary of per-user panel states, keyed by user id strings, and
 * mirrors it into the base provider's collection. PrepareInternal creates a dedicated scene and
 * Realtime object and connects to a datastore. InitializeInternal then inserts the local user's
 * model, replays the entries already present and subscribes to later inserts and removals, so
 * Prepare must run first. DisconnectInternal undoes the subscriptions and tears down the Realtime
 * object, the loaded asset and the scene, and a lost realtime connection triggers that disconnect
 * with an error.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tangle.CommonRealtime;
using Normal.Realtime;
using UnityEngine.SceneManagement;
using Tangle.App;
using System.Net;
using System.Collections.Generic;
using Normal.Realtime.Collections;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Zenject;
using Cysharp.Threading.Tasks;
using System.Linq;
using OneOf;
using OneOf.Types;
using ConnectOptions = Normal.Realtime.Room.ConnectOptions;
using NormCorePreferences = Tangle.App.Preferences.IPreferencesProvider;

namespace Tangle.App.UserPanelState.Normcore
{
    public class NormcoreUserPanelStatesProvider : AbstractUserPanelStateProvider {
        
        private readonly LazyInject<RoomOperations> _roomOperations;
        private readonly NormCorePreferences _prefs;

        private User _localUser;
        private Server _serverInfo;
        private Realtime _realtime;
        private string _datastoreName;
        private Scene _scene;


        private UserPanelStatesDictionary _model; //global user data that other players access
        private ConnectOptions _connectOptions;

        private const string LoadDataName = "RealtimeLoadData_UserPanelState";
        private const string FeatureName = "Realtime_UserPanelStates";
        private RealtimeLoadDataScriptableObject _loadDataAsset;

        public NormcoreUserPanelStatesProvider(LazyInject<RoomOperations> roomOperations, NormCorePreferences preferencesProvider, ITangleLogger logger) : base(logger){
            _roomOperations = roomOperations;
            _prefs = preferencesProvider;
        }

        /// <summary>
        /// Either the caller's token or the provider's lifecycle token cancels both the base
        /// preparation and the connection attempt.
        /// </summary>
        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken) {
            using CancellationTokenSource linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, LifecycleCancellationTokenSource.Token);
            ServiceConnectionResult result = await base.PrepareInternal(sessionContext, linkedCts.Token);
            // Only a Cancelled result from the base ends preparation early; success and error
            // results both fall through to the setup below.
            if(result.TryPickT1(out Cancelled status, out OneOf<Success, ServiceConnectionError> remainder)){
                return status;
            }
            
            _localUser = Context.User;
            _serverInfo = Context.ServerInfo;
            _scene = RealtimeConnectionUtils.CreateRealtimeScene( FeatureName, _localUser.userId.ToString());
            _realtime = RealtimeConnectionUtils.CreateRealtimeObject(LoadDataName, _serverInfo.name, _serverInfo.uuid, _scene, out _loadDataAsset);
            _datastoreName = RealtimeConnectionUtils.CreateDatastoreName(Context.TangleEnvironmentSettings.AbsurdServerUri, _serverInfo, FeatureName);
            _realtime.didDisconnectFromRoom += OnNormcoreConnectionLost;
            // The shared dictionary survives any single owner leaving and is destroyed only when
            // the last client leaves, while each user's own entry (see
            // AddLocalUserPanelStateNormcoreModel) is destroyed along with its owner.
            _model = new UserPanelStatesDictionary{   
                destroyWhenOwnerLeaves = false,
                destroyWhenLastClientLeaves = true,
            };
            _connectOptions = RealtimeConnectionUtils.CreateConnectOptions<UserPanelStatesDictionary>(Context.TangleEnvironmentSettings.AbsurdServerUri, _localUser.authToken, _model);
            await RealtimeConnectionUtils.TryConnectRealtime(_realtime, _datastoreName, _connectOptions, linkedCts.Token);

            return new Success();
        }

        protected override async Task<ServiceConnectionResult> InitializeInternal(CancellationToken cancellationToken)
        {
            // The local entry is seeded with the initial room's bitId, so its CurrentRoomId starts
            // at that room.
            Bit<RoomBitModel> startingRoom = await _roomOperations.Value.GetOrCreateInitialRoom(cancellationToken);
            using CancellationTokenSource linkedCts = cancellationToken.CreateLinkedCTS(LifecycleCancellationTokenSource.Token);
            // The local entry is inserted and confirmed before the replay below runs, so the loop
            // also creates the local user's state object.
            await AddLocalUserPanelStateNormcoreModel(startingRoom.bitId, linkedCts.Token);

            // Entries already present were inserted before the handlers below were attached, so
            // they are fed through the same handler by hand, with remote set to whether the key
            // differs from the local user's id.
            foreach(KeyValuePair<string, UserPanelStateModel> activeUserPanelsKvp in _model.userPanelStatesDictionary){
                OnNormcoreUserPanelStateModelAdded(_model.userPanelStatesDictionary, activeUserPanelsKvp.Key, activeUserPanelsKvp.Value, activeUserPanelsKvp.Key != Context.User.userId.ToString());
            }
            
            _model.userPanelStatesDictionary.didInsertModelForKey += OnNormcoreUserPanelStateModelAdded;
            _model.userPanelStatesDictionary.didRemoveModelForKey += OnNormcoreUserPanelStateModelRemoved;
            return new Success();
        }

        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            await base.DisconnectInternal(reason);

            //model destroyed when everyone disconnects, so we just unsub, no need to manage rt ownership or anything
            _model.userPanelStatesDictionary.didInsertModelForKey -= OnNormcoreUserPanelStateModelAdded;
            _model.userPanelStatesDictionary.didRemoveModelForKey -= OnNormcoreUserPanelStateModelRemoved;

            if(_realtime != null){
                _realtime.didDisconnectFromRoom -= OnNormcoreConnectionLost;
                RealtimeConnectionUtils.DisconnectRealtime(_realtime);

                if(_realtime != null){
                    UnityEngine.Object.Destroy(_realtime.gameObject);
                }
            }

            //prevent memory leak on successive connections and disconnects
            if(_loadDataAsset != null){
                UnityEngine.Resources.UnloadAsset(_loadDataAsset);
            }

            if(_scene.IsValid()){
                await SceneManager.UnloadSceneAsync(_scene).ToUniTask();
            }
        }

        /// <summary>
        /// Because this method is async void, any exception is caught and logged here rather than
        /// escaping to the caller's context.
        /// </summary>
        private async void OnNormcoreConnectionLost(Realtime realtime){
            try{
                // Takes the first IPv4 address of this host, or null if it has none, in which case
                // the IP line prints empty.
                System.Net.IPAddress ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(f => f.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                ConnectionLostError error = new("\tRoom Name: " + realtime.room.name + "\n"
                    + string.Format("\tIP: {0}\n", ip)
                    + string.Format("\tGMT: {0:MM/dd/yy H:mm:ss zzz}", System.DateTime.UtcNow));
                await Disconnect(new ServiceConnectionError(error));
            }catch(Exception e){
                _logger.Exception(e);
            }
        }

        

        private void OnNormcoreUserPanelStateModelAdded(
            StringKeyDictionary<UserPanelStateModel> dictionary, string userIdString, UserPanelStateModel userPanelStateModel, bool remote){
            
            // Keys are user ids stored as strings; a key that does not parse as a uint is logged
            // and dropped without creating a panel state.
            if(!uint.TryParse(userIdString, out uint remoteUserId)){
                _logger.Error($"Failed to add user panel. Could not parse user id: {userIdString}");
                return;
            }

            IUserPanelState userPanelState;
            // Matching is done on strings, so key "42" is the local entry only when the local
            // userId also formats as "42"; that entry gets the writable subclass.
            if(userIdString == _localUser.userId.ToString()){
                userPanelState = new LocalNormcoreUserPanelState(userPanelStateModel);
            }
            else{
                // This check is only a diagnostic: a non-local key reported with remote false is
                // logged, but the entry is still wrapped and added.
                if(!remote) _logger.Error($"normcore event remote bool shows as false when the change is not from a remote client, remote id {userIdString}, local id {_localUser.userId}.");

                userPanelState = new NormcoreUserPanelState(userPanelStateModel);
            }

            // The base collection reports a repeated user id or a second local model as errors,
            // which are logged here; success returns silently.
            OneOf<Success, DuplicateIdError, DuplicateLocalModelError> result = AddUserPanelState(remoteUserId, userPanelState);
            if(result.TryPickT0(out Success success, out OneOf<DuplicateIdError, DuplicateLocalModelError> error)){
                return;
            }
            _logger.Error(result.ToString());
        }

        private void OnNormcoreUserPanelStateModelRemoved(
            StringKeyDictionary<UserPanelStateModel> dictionary, string userIdString, bool remote){
            
            if(!uint.TryParse(userIdString, out uint remoteUserId)){
                _logger.Error($"Failed to remove user panel. Could not parse user id: {userIdString}");
                return;
            }

            // Removing an id that the base collection does not hold returns NotFound, which is
            // logged rather than thrown.
            OneOf<Success, NotFound> result = RemoveUserPanelState(remoteUserId);
            if(result.TryPickT0(out Success success, out NotFound notFound)){
                return;
            }
            _logger.Error(result.ToString());
        }
        private async UniTask AddLocalUserPanelStateNormcoreModel(uint roomID, CancellationToken cancellationToken){ 
            // Mic and video start from the stored preferences, while overlay and fingie state
            // start at zero and status starts empty. The ownership flags make the entry vanish
            // with its owner and stop other clients from taking it over.
            UserPanelStateModel userPanelState = new UserPanelStateModel { 
                currentRoomId = roomID,
                isMicOn = _prefs.MicEnabled.GetValue(),
                isVideoOn = _prefs.VideoEnabled.GetValue(),
                panelOverlayState = 0,
                fingieState = 0,
                userStatus = "",
                
                destroyWhenOwnerLeaves = true,
                destroyWhenLastClientLeaves = true,
                preventOwnershipTakeover = true
            };

            string localIdString = Context.User.userId.ToString();
            bool? finishedInsert = null;
            // Insert reports completion through the callback, and the nullable flag stays null
            // until then: null means pending, true means inserted and false means rejected.
            _model.userPanelStatesDictionary.Insert(localIdString, userPanelState, (b) => finishedInsert = b);
            // Polls once per Update frame until the callback has fired; cancelling either linked
            // token ends the wait with an exception instead.
            await UniTask.WaitUntil(() => finishedInsert.HasValue, PlayerLoopTiming.Update, cancellationToken);
            if (finishedInsert == false) throw new ErrorCodeException(ErrorCode.RealtimeProvider_FailedToInsertData, $"User panel state of user {localIdString} could not be inserted.");
            // Ownership is assigned to this client only after the insert has been confirmed.
            userPanelState.SetOwnership(_realtime.clientID, false);

        }
    }
}
