/*
 * Runs realtime messaging over a Normcore room. PrepareInternal builds the message model, hooks
 * its insert event, creates a dedicated scene and Realtime object, and connects to the feature's
 * datastore for this server. SendMessageInternal serializes each message into a new model entry
 * under a fresh key, and OnMessageInserted turns remote inserts back into messages.
 * PrepareInternal must run before any send, because _model is created there. DisconnectInternal
 * undoes the preparation in reverse: it unhooks the model, disconnects and destroys the Realtime
 * object, unloads the load data, and finally unloads the scene.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Normal.Realtime;
using Normal.Realtime.Collections;
using OneOf.Types;
using Tangle.CommonRealtime;
using Tangle.Messaging;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Tangle.App.Messaging.Unity.Normcore
{
    /// <summary>
    /// Sends each message as its own entry in the server's messages room (a SessionIdModel whose
    /// serializedData is the message as JSON), which every other client gets as a remote insert.
    /// The sender removes the entry once the room has it, so clients joining later see no old
    /// messages.
    /// </summary>
    public class NormcoreMessageProvider : AbstractMessageProvider
    {
        private const string LoadDataName = "RealtimeLoadData_Messages";
        private const string FeatureName = "Realtime_Messages";

        private Scene _scene;
        private Realtime _realtime;
        private RealtimeLoadDataScriptableObject _loadDataAsset;
        private SessionIdModelDictionary _model;

        public NormcoreMessageProvider(ITangleLogger logger) : base(logger)
        {
        }

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            var uri = Context.TangleEnvironmentSettings.AbsurdServerUri;
            // The model lives on for other clients after this one leaves, and is dropped only when
            // the last client leaves.
            _model = new SessionIdModelDictionary { destroyWhenOwnerLeaves = false, destroyWhenLastClientLeaves = true };
            // Hooked on the same model that is handed to the connect options below, so inserts
            // from the room arrive through this handler.
            _model.sessionUserModels.didInsertModelForKey += OnMessageInserted;
            // The scene is named from the feature and the user id, so each user's messaging scene
            // is kept apart from other features' scenes.
            _scene = RealtimeConnectionUtils.CreateRealtimeScene(FeatureName, Context.User.userId.ToString());
            _realtime = RealtimeConnectionUtils.CreateRealtimeObject(LoadDataName, Context.ServerInfo.name, Context.ServerInfo.uuid, _scene, out _loadDataAsset);
            await _realtime.TryConnectRealtime(
                RealtimeConnectionUtils.CreateDatastoreName(uri, Context.ServerInfo, FeatureName),
                RealtimeConnectionUtils.CreateConnectOptions(uri, Context.User.authToken, _model),
                cancellationToken);
            return new Success();
        }

        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            await base.DisconnectInternal(reason);

            // Unhooked so that a model left over from an earlier session cannot deliver messages
            // to this provider again.
            if (_model != null) _model.sessionUserModels.didInsertModelForKey -= OnMessageInserted;
            if (_realtime != null)
            {
                RealtimeConnectionUtils.DisconnectRealtime(_realtime);
                Object.Destroy(_realtime.gameObject);
                // Cleared so that a repeated disconnect skips this block.
                _realtime = null;
            }

            if (_loadDataAsset != null) Resources.UnloadAsset(_loadDataAsset);
            // A default Scene is not valid, so nothing is unloaded when PrepareInternal never
            // created one.
            if (_scene.IsValid()) await SceneManager.UnloadSceneAsync(_scene).ToUniTask();
        }

        protected override void SendMessageInternal(RealtimeMessage message)
        {
            var messages = _model.sessionUserModels;
            // A new Guid per send means two messages sent in the same frame never share a key.
            var key = Guid.NewGuid().ToString();
            messages.Insert(key, new SessionIdModel { serializedData = JsonConvert.SerializeObject(message) }, inserted =>
            {
                // The entry is removed only after the insert is confirmed; a failed insert is
                // logged and not retried.
                if (inserted) messages.Remove(key, null);
                else _logger.Error($"Failed to send realtime message {message.payloadType}");
            });
        }

        /// <summary>
        /// The entry's serializedData is the JSON written by SendMessageInternal, so the send and
        /// receive sides must agree on the RealtimeMessage shape.
        /// </summary>
        private void OnMessageInserted(StringKeyDictionary<SessionIdModel> dictionary, string key, SessionIdModel entry, bool remote)
        {
            // The sender's own insert is not a received message.
            if (remote) ReceiveMessage(JsonConvert.DeserializeObject<RealtimeMessage>(entry.serializedData));
        }
    }
}
