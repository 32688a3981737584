/*
 * Joins a per-feature realtime room and keeps the base provider's cursor-state list in step with a
 * shared dictionary of cursor models keyed by user id. PrepareInternal creates the dictionary, a
 * dedicated scene, a Realtime object and a datastore name, subscribes to insert, remove and
 * disconnect callbacks, and then connects. Once connected, it wraps the entries already in the
 * dictionary, then inserts and takes ownership of the local user's cursor. DisconnectInternal
 * undoes these steps, and a lost room connection calls Disconnect with a ConnectionLostError.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Normal.Realtime;
using Normal.Realtime.Collections;
using OneOf;
using Tangle.CommonRealtime;
using TangleDarkRiftCommon;
using UnityEngine;
using UnityEngine.SceneManagement;

using Tangle.Unity;

namespace Tangle.App.Unity.Normcore
{
    public class NormcoreCursorStatesProvider : AbstractCursorStatesProvider
    {
        //CursorStates RTModel / Feature Name
        private const string LoadDataName = "RealtimeLoadData_CursorState";
        private const string FeatureName = "Realtime_CursorStates";

        //Scene & Realtime Instance
        private Scene        _scene;
        private Realtime     _realtime;
        private String       _datastoreName;
        private CursorStatesDictionary _model;
        private RealtimeLoadDataScriptableObject _loadDataAsset;

        //Constructor
        public NormcoreCursorStatesProvider(ITangleLogger logger) : base(logger) {}

        //Connect, setup data sync, preparing
        protected override async Task<ServiceConnectionResult> PrepareInternal(
           SessionContext sessionContext,
           CancellationToken cancellationToken)
        {
            var baseResult = await base.PrepareInternal(sessionContext, cancellationToken);
            // If base preparation failed, return its error before any scene, Realtime object or
            // model is created.
            if (baseResult.TryPickT1(out var error, out _))
                return error;


            //set up model
            _model = new CursorStatesDictionary {
                destroyWhenOwnerLeaves = false,
                destroyWhenLastClientLeaves = true,
            };

            // --- First neex to establish a scene
            _scene = RealtimeConnectionUtils.CreateRealtimeScene(FeatureName, Context.User.userId.ToString());
            // The load-data asset returned here is kept so DisconnectInternal can unload it.
            _realtime = RealtimeConnectionUtils.CreateRealtimeObject(LoadDataName,Context.ServerInfo.name, Context.ServerInfo.uuid,_scene,out _loadDataAsset);
            _datastoreName = RealtimeConnectionUtils.CreateDatastoreName(Context.TangleEnvironmentSettings.AbsurdServerUri, Context.ServerInfo, FeatureName);

            // Get Callbacks started
            _realtime.didDisconnectFromRoom += OnConnectionLost;
            // Subscribed before connecting; entries already in the dictionary after connect are
            // wrapped separately by the loop below.
            _model.cursorStatesDictionary.didInsertModelForKey += OnNormcoreCursorStateModelAdded;
            _model.cursorStatesDictionary.didRemoveModelForKey += OnNormcoreCursorStateModelRemoved;
            var connectOptions = RealtimeConnectionUtils.CreateConnectOptions<CursorStatesDictionary>(
                Context.TangleEnvironmentSettings.AbsurdServerUri,
                Context.User.authToken,
                _model);
            // Awaited with the caller's token, so a cancellation stops preparation before any
            // cursor states are created.
            await RealtimeConnectionUtils.TryConnectRealtime(_realtime, _datastoreName, connectOptions, cancellationToken);


            // Now after connecting and setting up scen and everything, we have to access the model and create personal cursor states

            // 1. Add cursor states for already existing models that we got within the connectOptions
            foreach (var (sessionID, cursorStateModel) in _model.cursorStatesDictionary)
            {
                // The remote flag passed here is not read by the handler.
                OnNormcoreCursorStateModelAdded(_model.cursorStatesDictionary, sessionID, cursorStateModel, remote: true);
            }

            // 2. Add local cursor state
            await AddLocalCursor(Context, cancellationToken);

            return new OneOf.Types.Success();
        }



        //Disconnect / used when something isn't right
        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            await base.DisconnectInternal(reason);

            // Expects _model to have been assigned by PrepareInternal.
            _model.cursorStatesDictionary.didInsertModelForKey -= OnNormcoreCursorStateModelAdded;
            _model.cursorStatesDictionary.didRemoveModelForKey -= OnNormcoreCursorStateModelRemoved;
            // Unity's bool conversion of an Object is false both for null and for a destroyed
            // object.
            if (_realtime)
            {
                _realtime.didDisconnectFromRoom -= OnConnectionLost;
                RealtimeConnectionUtils.DisconnectRealtime(_realtime);
                if (_realtime != null)
                {
                    UnityEngine.Object.Destroy(_realtime.gameObject);
                }
            }
            // Releases the asset that CreateRealtimeObject returned through its out parameter.
            if (_loadDataAsset != null) Resources.UnloadAsset(_loadDataAsset);
            // A default Scene value is not valid, so the unload is skipped if PrepareInternal
            // never created one.
            if (_scene.IsValid()) await SceneManager.UnloadSceneAsync(_scene).ToUniTask();
        }


        //Called when there is somthing wrong / when kicked out?
        private async void OnConnectionLost(Realtime realtime)
        {
            // Takes the first IPv4 address of the local host; FirstOrDefault gives null when there
            // is none, and that prints as empty text in the message.
            IPAddress ipAddress = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(f => f.AddressFamily == AddressFamily.InterNetwork);
            var error = new ConnectionLostError($"\tRoom Name: {realtime.room.name}\n" +
                                                $"\tIP: {ipAddress}\n" +
                                                $"\tGMT: {DateTime.UtcNow:MM/dd/yy H:mm:ss zzz}");

            // Disconnect yields either success, which is ignored, or not-connected, which is only
            // logged as a warning.
            var result = await Disconnect(new ServiceConnectionError(error));
            result.Switch(
                success => {},
                notConnected => _logger.Warning($"{nameof(NormcoreCursorStatesProvider)}.{nameof(this.OnConnectionLost)} called Disconnect but server was already not connected.")
            );
        }

        private void OnNormcoreCursorStateModelAdded(StringKeyDictionary<CursorStateModel> stringKeyDictionary, string userIdString, CursorStateModel cursorStateModel, bool remote)
        {
            // Keys must be decimal uint text; uint.Parse throws on anything else.
            uint userId = uint.Parse(userIdString);

            // Each inserted model gets a new wrapper, which subscribes to that model's change
            // callbacks.
            ICursorState cursorState = new NormcoreCursorState(cursorStateModel);
            var result = AddCursorState(cursorState);
            // TryPickT0 fails when AddCursorState returned an error; the whole result is logged
            // and no exception is thrown.
            if (!result.TryPickT0(out _, out var error))
            {
                _logger.Error(result.ToString());
            }
        }

        private void OnNormcoreCursorStateModelRemoved(StringKeyDictionary<CursorStateModel> dictionary, string userIdString, bool remote)
        {
            uint userId = uint.Parse(userIdString);

            // Key "42" becomes user id 42, and the cursor state is removed by that TangleUserId.
            bool success =  RemoveCursorState((TangleUserId) userId);
            if (!success)
            {
                _logger.Error("was not able to remove cursor state");
            }
        }



        private async UniTask AddLocalCursor(SessionContext context, CancellationToken cancellationToken)
        {
            uint userId = context.User.userId;
            string localIdString = userId.ToString();

            // The local key is the decimal user id, so an existing entry means this user is
            // already present in the room.
            if (_model.cursorStatesDictionary.ContainsKey(localIdString))
            {
                throw new ErrorCodeException(ErrorCode.UnhandledError, $"User ID: {userId} already exists in user panel states dictionary. You can't be logged in twice.");
            }

            // Starts hidden at the current mouse position in screen pixels, and is destroyed once
            // its owner leaves.
            var cursorState = new CursorStateModel
            {
                userID = userId,
                position = UnityEngine.Input.mousePosition,
                visibility = false,
                destroyWhenOwnerLeaves = true,
                destroyWhenLastClientLeaves = true,
                preventOwnershipTakeover = true,
            };

            // Three states: null while Insert is pending, then true or false from its completion
            // callback.
            bool? inserted = null;
            _model.cursorStatesDictionary.Insert(localIdString, cursorState, success => inserted = success);

            // Whether local data or remote data, ALWAYS wait until the model is inserted in our local scene so that everything is up to date.
            // only then can we get a correct / updated list of cursor states
            await UniTask.WaitUntil(() => inserted.HasValue, cancellationToken: cancellationToken);
            // Only an explicit false from the callback reaches this check, because null ended the
            // wait above.
            if (inserted == false) throw new ErrorCodeException(ErrorCode.RealtimeProvider_FailedToInsertData, $"User ID: {userId} cursor state could not be inserted.");

            //after we verified, that it is inserted we can set ownership
            cursorState.SetOwnership(_realtime.clientID, restrictToThisSession: false);
        }
    }
}
