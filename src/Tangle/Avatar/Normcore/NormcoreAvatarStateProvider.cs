/*
 * Connects to a Normcore realtime room for the session and publishes the local user's avatar state
 * into a shared dictionary keyed by user id string. It mirrors each dictionary entry into the base
 * provider's avatar states. PrepareInternal builds a dedicated scene and Realtime object,
 * connects, inserts and waits for the local model, takes ownership of it, replays the entries
 * already present, and only then subscribes to insert and remove events. DisconnectInternal undoes
 * this: it unsubscribes, disconnects and destroys the Realtime object, then unloads the load-data
 * asset and the scene. Remote entries become read-only NormcoreAvatarState objects, and the local
 * entry becomes a writable NormcoreLocalAvatarState.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Normal.Realtime;
using Normal.Realtime.Collections;
using OneOf;
using OneOf.Types;
using UnityEngine.SceneManagement;

namespace Tangle.Avatar.Normcore
{
    public class NormcoreAvatarStateProvider : AbstractAvatarStateProvider
    {
        private const string LoadDataName = "RealtimeLoadData_AvatarStates";
        private const string FeatureName = "Realtime_AvatarStates";

        private User _localUser;
        private Scene _scene;
        private Realtime _realtime;
        private string _datastoreName;
        private AvatarStatesDictionaryModel _dictionaryModel;
        private CommonRealtime.RealtimeLoadDataScriptableObject _loadDataAsset;

        public NormcoreAvatarStateProvider(ITangleLogger logger)
            : base(logger)
        {
        }

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            _localUser = Context.User;
            var localUserIdString = _localUser.userId.ToString();
            var absurdRoom = Context.ServerInfo;

            // The realtime objects live in a scene made for this feature and user, which
            // DisconnectInternal unloads at the end.
            _scene = CommonRealtime.RealtimeConnectionUtils.CreateRealtimeScene(FeatureName, _localUser.userId.ToString());

            _realtime = CommonRealtime.RealtimeConnectionUtils.CreateRealtimeObject(
                LoadDataName,
                absurdRoom.name,
                absurdRoom.uuid,
                _scene,
                out _loadDataAsset);

            _datastoreName = CommonRealtime.RealtimeConnectionUtils.CreateDatastoreName(
                Context.TangleEnvironmentSettings.AbsurdServerUri,
                absurdRoom,
                FeatureName);

            // The shared dictionary outlives the client that created it and goes away only when
            // the last client leaves the room.
            _dictionaryModel = new AvatarStatesDictionaryModel
            {
                destroyWhenOwnerLeaves = false,
                destroyWhenLastClientLeaves = true
            };

            // Subscribed before connecting, so a drop at any point after the room is joined
            // reaches OnNormcoreConnectionLost.
            _realtime.didDisconnectFromRoom += OnNormcoreConnectionLost;

            var connectOptions = CommonRealtime.RealtimeConnectionUtils.CreateConnectOptions(
                Context.TangleEnvironmentSettings.AbsurdServerUri,
                _localUser.authToken,
                _dictionaryModel);

            await CommonRealtime.RealtimeConnectionUtils.TryConnectRealtime(_realtime, _datastoreName, connectOptions, cancellationToken);

            // The local entry is destroyed when this client leaves, and no other client can take
            // ownership of it.
            var localAvatarStateModel = new AvatarStateModel
            {
                destroyWhenOwnerLeaves = true,
                destroyWhenLastClientLeaves = true,
                preventOwnershipTakeover = true
            };

            // A leftover entry for this user means the key is taken. The connection is dropped and
            // preparation fails.
            if (_dictionaryModel.dictionary.ContainsKey(localUserIdString))
            {
                _logger.Error("Your avatar state has already been added.");
                _realtime.Disconnect();
                return (ServiceConnectionError)new DuplicateIdError(_localUser.userId);
            }

            // Only the success branch of the insert callback sets this flag, so the wait below
            // resumes once the insert is confirmed.
            var finishedInsert = false;

            _dictionaryModel.dictionary.Insert(localUserIdString, localAvatarStateModel, success =>
            {
                if (!success)
                {
                    _logger.Error("Failed to insert local avatar state into realtime dictionary, someone else is modifying yours while the add was in-flight. Disconnecting.");
                    _realtime.Disconnect();
                    return;
                }

                finishedInsert = true;
            });

            await UniTask.WaitUntil(() => finishedInsert, cancellationToken: cancellationToken);

            // Ownership is claimed only after the insert is confirmed, so the model already sits
            // in the shared dictionary.
            localAvatarStateModel.SetOwnership(_realtime.clientID);

            // This replays the current entries, including the local one just inserted, which is
            // passed with remote false. The handlers are attached only after this loop, so it
            // alone adds the entries present at this point.
            foreach (var (userIdString, model) in _dictionaryModel.dictionary)
            {
                OnNormcoreAvatarStateModelAdded(
                    _dictionaryModel.dictionary,
                    userIdString,
                    model,
                    userIdString != localUserIdString);
            }

            _dictionaryModel.dictionary.didInsertModelForKey += OnNormcoreAvatarStateModelAdded;
            _dictionaryModel.dictionary.didRemoveModelForKey += OnNormcoreAvatarStateModelRemoved;

            return new Success();
        }

        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // The base class disconnects first; the Normcore objects are torn down afterwards, in
            // reverse order of creation.
            await base.DisconnectInternal(reason);

            if (_dictionaryModel != null)
            {
                _dictionaryModel.dictionary.didInsertModelForKey -= OnNormcoreAvatarStateModelAdded;
                _dictionaryModel.dictionary.didRemoveModelForKey -= OnNormcoreAvatarStateModelRemoved;
                _dictionaryModel = null;
            }

            if (_realtime != null)
            {
                _realtime.didDisconnectFromRoom -= OnNormcoreConnectionLost;
                CommonRealtime.RealtimeConnectionUtils.DisconnectRealtime(_realtime);

                if (_realtime != null)
                {
                    UnityEngine.Object.Destroy(_realtime.gameObject);
                }
            }

            if (_loadDataAsset != null)
            {
                UnityEngine.Resources.UnloadAsset(_loadDataAsset);
            }

            if (_scene.IsValid())
            {
                // The scene is unloaded last, after the Realtime object in it has been destroyed.
                await SceneManager.UnloadSceneAsync(_scene).ToUniTask();
            }
        }

        /// <summary>
        /// Exceptions are caught and logged because an async void handler has no caller to observe
        /// them.
        /// </summary>
        private async void OnNormcoreConnectionLost(Realtime realtime)
        {
            try
            {
                // This picks the first IPv4 address of this host, or null when there is none.
                var localIp = Dns.GetHostEntry(Dns.GetHostName())
                    .AddressList.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
                var connectionLostError = new ConnectionLostError($"\tRoom Name: {realtime.room.name}\n" +
                                                                  $"\tIP: {localIp}\n" +
                                                                  $"\tGMT: {DateTime.UtcNow:MM/dd/yy H:mm:ss zzz}");

                var result = await Disconnect(new ServiceConnectionError((ClientError)connectionLostError));
                // The first case is a successful disconnect and is ignored; the second means the
                // provider was already not connected.
                result.Switch(
                    _ => { },
                    _ => _logger.Warning("OnNormcoreConnectionLost but NormcoreAvatarStateProvider was not connected. Odd..."));
            }
            catch (Exception exception)
            {
                _logger.Exception(exception);
            }
        }

        /// <summary>
        /// The key is parsed back to a number: "42" gives user 42, while "abc" is logged and
        /// ignored.
        /// </summary>
        private void OnNormcoreAvatarStateModelAdded(
            StringKeyDictionary<AvatarStateModel> dictionary,
            string userIdString,
            AvatarStateModel model,
            bool remote)
        {
            if (!uint.TryParse(userIdString, out var userId))
            {
                _logger.Error($"Failed to add avatar state. Could not parse user id: {userIdString}");
                return;
            }

            // An entry for this user already exists, for example a placeholder from
            // GenerateDefaultAvatarState.
            if (ContainsKey(userId))
            {
                var localAvatarStateToUpdate = GetOrGenerateAvatarState(userId) as NormcoreAvatarState;
                // The local user's placeholder (asked for before prepare) gives way to the writable
                // local state; whoever holds the placeholder still follows the same model.
                if (!remote)
                {
                    RemoveAvatarState(userId);
                    AddAvatarState(userId, new NormcoreLocalAvatarState(model, _logger));
                }
                localAvatarStateToUpdate?.Bind(model);
                localAvatarStateToUpdate?.RaiseCurrentValues();

                return;
            }

            IAvatarState avatarState;

            // A remote state is bound here; a local state binds its model in its own constructor.
            if (remote)
            {
                var normcoreAvatarState = new NormcoreAvatarState(_logger);
                normcoreAvatarState.Bind(model);
                avatarState = normcoreAvatarState;
            }
            else
            {
                var normcoreLocalAvatarState = new NormcoreLocalAvatarState(model, _logger);
                avatarState = normcoreLocalAvatarState;
            }

            AddAvatarState(userId, avatarState);
        }

        private void OnNormcoreAvatarStateModelRemoved(
            StringKeyDictionary<AvatarStateModel> dictionary,
            string userIdString,
            bool remote)
        {
            if (!uint.TryParse(userIdString, out var userId))
            {
                _logger.Error($"Failed to remove avatar state. Could not parse user id: {userIdString}");
                return;
            }

            // The state is removed whether the entry was local or remote.
            RemoveAvatarState(userId);
        }

        /// <summary>
        /// Creates an unbound placeholder that a later insert binds. After prepare the local user
        /// never reaches here, because its state always comes from the inserted model; before it,
        /// the local user is not known yet and gets a placeholder like anyone else.
        /// </summary>
        protected override IAvatarState GenerateDefaultAvatarState(uint userId)
        {
            // Before prepare, _localUser is null, so the lifted comparison is false and every user
            // id, the local one included, gets a placeholder.
            if (userId == _localUser?.userId) throw new ArgumentException("trying to add a unbound default avatar state for the local avatar state, this should have a model already");

            var normcoreAvatarState = new NormcoreAvatarState(_logger);
            AddAvatarState(userId, normcoreAvatarState);
            return normcoreAvatarState;
        }
    }
}
