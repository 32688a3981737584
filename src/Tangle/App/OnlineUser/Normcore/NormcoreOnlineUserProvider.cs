/*
 * Registers this session as online in the room that the online count reads. PrepareInternal
 * creates a scene and Realtime object, connects to the datastore named with
 * NormcoreOnlineUserCountProvider.FeatureName, and then inserts one entry keyed by the session id.
 * It waits for the insert result before claiming ownership of the entry. DisconnectInternal tears
 * down the connection, the load data and the scene, and the entry disappears along with the
 * connection.
 */
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Normal.Realtime;
using OneOf.Types;
using Tangle.App.OnlineCount.Normcore;
using Tangle.CommonRealtime;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Tangle.App.OnlineUser.Normcore
{
    /// <summary>
    /// Counts this session in the server's online users room, the one NormcoreOnlineUserCountProvider
    /// reads on the server select screen: one SessionIdModel keyed by the session id, holding the user
    /// id. The entry is owned by this client and leaves the room with its connection.
    /// </summary>
    public class NormcoreOnlineUserProvider : SessionService
    {
        private const string LoadDataName = "RealtimeLoadData_OnlineUserCount";
        private const string SceneName = "Realtime_OnlineUser";

        private Scene _scene;
        private Realtime _realtime;
        private RealtimeLoadDataScriptableObject _loadDataAsset;

        public NormcoreOnlineUserProvider(ITangleLogger logger) : base(logger)
        {
        }

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            var uri = Context.TangleEnvironmentSettings.AbsurdServerUri;
            // This room-level model survives its owner leaving; only the entries inserted below
            // are tied to their owner.
            var model = new SessionIdModelDictionary { destroyWhenOwnerLeaves = false, destroyWhenLastClientLeaves = true };
            _scene = RealtimeConnectionUtils.CreateRealtimeScene(SceneName, Context.User.userId.ToString());
            _realtime = RealtimeConnectionUtils.CreateRealtimeObject(LoadDataName, Context.ServerInfo.name, Context.ServerInfo.uuid, _scene, out _loadDataAsset);
            // The datastore uses the count provider's feature name rather than SceneName, which is
            // what puts this entry in the room the count reads.
            await _realtime.TryConnectRealtime(
                RealtimeConnectionUtils.CreateDatastoreName(uri, Context.ServerInfo, NormcoreOnlineUserCountProvider.FeatureName),
                RealtimeConnectionUtils.CreateConnectOptions(uri, Context.User.authToken, model),
                cancellationToken);

            // When the owner's connection leaves, the entry is destroyed, and
            // preventOwnershipTakeover stops another client from claiming it and keeping it alive.
            var entry = new SessionIdModel
            {
                serializedData = Context.User.userId.ToString(),
                destroyWhenOwnerLeaves = true,
                destroyWhenLastClientLeaves = true,
                preventOwnershipTakeover = true,
            };
            // Stays null until the insert callback runs, so the wait below can tell "not yet"
            // apart from "failed".
            bool? inserted = null;
            model.sessionUserModels.Insert(Context.SessionId.ToString(), entry, success => inserted = success);
            // Checked every frame; if the token is cancelled, the wait throws
            // OperationCanceledException instead of returning.
            await UniTask.WaitUntil(() => inserted.HasValue, cancellationToken: cancellationToken);
            if (inserted == false)
                return (ServiceConnectionError)new InsertionFailureError();

            // Keys are session ids, so one user with two sessions open adds two entries that both
            // hold the same user id, and is counted twice.
            entry.SetOwnership(_realtime.clientID);
            return new Success();
        }

        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            await base.DisconnectInternal(reason);

            if (_realtime != null)
            {
                RealtimeConnectionUtils.DisconnectRealtime(_realtime);
                Object.Destroy(_realtime.gameObject);
                _realtime = null;
            }

            if (_loadDataAsset != null) Resources.UnloadAsset(_loadDataAsset);
            if (_scene.IsValid()) await SceneManager.UnloadSceneAsync(_scene).ToUniTask();
        }
    }
}
