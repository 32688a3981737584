/*
 * Builds and connects Normcore Realtime instances for one feature. A named scene is created, and a
 * Realtime prefab taken from a Resources asset is instantiated into it. A room name is derived
 * from the server UUID, the feature name and the app's major version. Connect options can carry a
 * serialized auth token for webhook authentication. TryConnectRealtime needs the room name from
 * CreateDatastoreName and the options from CreateConnectOptions. The static
 * CommonRealtimeSettings.UseAuthenticationWebHook flag is read each time options are built.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Normal;
using Normal.Realtime;
using Tangle;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// <summary>
/// A Settings class for the Common Realtime Package
/// </summary>
public static class CommonRealtimeSettings
{
    /// <summary>
    /// Toggle for whether webhook authentication is enabled.
    ///
    /// Normcore needs a Webhook setup for authentication and salt. Set UseAuthenticationWebHook to true to enable.
    /// </summary>
    public static bool UseAuthenticationWebHook = true;
}

namespace Tangle.CommonRealtime
{
    public static class RealtimeConnectionUtils
    {
        /// <summary>
        /// The scene name is the feature name, plus "_ID_" and uniqueId when uniqueId is not empty.
        /// For example, "Chat" with "7" gives "Chat_ID_7", and "Chat" with null gives plain "Chat".
        /// </summary>
        public static Scene CreateRealtimeScene(string featureName, string uniqueId)
        {
            var sceneName = featureName;
            if (!string.IsNullOrEmpty(uniqueId))
                sceneName += $"_ID_{uniqueId}";

            var scene = SceneManager.CreateScene(sceneName);
            return scene;
        }

        /// <summary>
        /// Instantiates the appropriate prefab for the Realtime gameObject, moves the GameObject to the loaded feature scene, and returns a Realtime instance
        /// </summary>
        public static Realtime CreateRealtimeObject(string loadDataName,
            string serverName,
            string serverUuid,
            Scene scene,
            out RealtimeLoadDataScriptableObject loadData)
        {
            // loadDataName is a path relative to a Resources folder. If no asset of this type is
            // found, Load returns null and the next line throws a NullReferenceException.
            loadData = Resources.Load<RealtimeLoadDataScriptableObject>(loadDataName);

            var realtime = Object.Instantiate(loadData.realtimeRootPrefab);
            // Moving the instance into the feature scene ties its lifetime to that scene, so
            // unloading the scene destroys it.
            SceneManager.MoveGameObjectToScene(realtime.gameObject, scene);

            // Differentiate the realtime in the heirarchy
            realtime.gameObject.name = $"{loadData.realtimeRootPrefab.name}:_{serverName}({serverUuid})";

            // Set the normcoreAppSettings in the realtime
            realtime.normcoreAppSettings = loadData.normalAppSettings as NormcoreAppSettings;

            return realtime;
        }

        public static string CreateDatastoreName(
            Uri uri,
            Server serverInfo,
            string featureName)
        {
            // Only the text before the first dot of the app version is kept. For example, "2.4.1"
            // gives "2", and "3" (no dot) stays "3". Builds that share a major version therefore
            // share a room.
            var dotIndex = Application.version.IndexOf(".");
            var realTimeAppVersion = dotIndex < 0
                ? Application.version
                : Application.version.Substring(0, dotIndex);

            // Normcore's webhook authenticates by room name, so a server uuid that does not parse
            // as a GUID is rejected here, before any name is built.
            if (!Guid.TryParse(serverInfo.uuid, out var _))
            {
                throw new ArgumentException(
                    $"Normcore room {serverInfo.uuid} is not a valid UUID. " +
                    $"Normcore webhook will be unable to authenticate.");
            }

            // For example, server uuid U, feature "Chat" and version "2.4.1" give "U_Chat_2".
            var dataStoreName = $"{serverInfo.uuid}_{featureName}_{realTimeAppVersion}";
            // Against the local server, the device identifier is appended so that each device gets
            // its own room.
            if (uri == AbsurdServerUris.Local)
                dataStoreName += SystemInfo.deviceUniqueIdentifier;

            return dataStoreName;
        }

        /// <summary>
        /// This overload builds the same options as the non-generic one, then sets the room model
        /// so that the given model is used for the room.
        /// </summary>
        public static Room.ConnectOptions CreateConnectOptions<T>(Uri uri, string authToken, T model)
            where T : RealtimeModel
        {
            var connectOptions = CreateConnectOptions(uri, authToken);
            connectOptions.roomModel = model;
            return connectOptions;
        }

        public static Room.ConnectOptions CreateConnectOptions(Uri uri, string authToken)
        {
            var connectOptions = new Room.ConnectOptions();

            // The auth token is attached only when the flag is on and the target is the production
            // server. For every other URI, the options carry no webhook context.
            if (CommonRealtimeSettings.UseAuthenticationWebHook && uri == AbsurdServerUris.Production)
            {
                var context = new RealtimeWebhookContext<string>(authToken);
                var serializedJson = JsonConvert.SerializeObject(context);
                connectOptions.webhookContext = serializedJson;
            }

            return connectOptions;
        }

        public static async UniTask TryConnectRealtime(
            this Realtime realtime,
            string dataStoreName,
            Room.ConnectOptions connectOptions,
            CancellationToken cancellationToken)
        {
            // Calling Connect while already connected or connecting is refused with an error,
            // rather than being allowed to restart the connection.
            if (realtime.connected || realtime.connecting)
            {
                throw new ErrorCodeException(
                    ErrorCodeSatellite.ConnectingInProgress,
                    $"Trying to connect when a connection event is already in progress: {dataStoreName}");
            }

            realtime.Connect(dataStoreName, connectOptions);
            // Polls once per frame until Normcore leaves the connecting state or cancellation is
            // requested. Cancelling the token does not abort Connect itself.
            while (realtime.connecting && !cancellationToken.IsCancellationRequested)
                await UniTask.Yield();

            // On cancellation, the half-open connection is torn down before the
            // OperationCanceledException is thrown, so the Realtime is not left connecting.
            if (cancellationToken.IsCancellationRequested)
            {
                DisconnectRealtime(realtime);
                cancellationToken.ThrowIfCancellationRequested();
            }

            // Once connecting ends, only the Error state is treated as failure. Any other state
            // returns normally.
            if (realtime.room.connectionState == Room.ConnectionState.Error)
            {
                DisconnectRealtime(realtime);

                throw new ErrorCodeException(
                    ErrorCodeSatellite.ConnectingInProgress,
                    $"Normcore failed to connect: {dataStoreName}");
            }
        }

        public static async UniTask TryDisconnectRealtimeAsync(
            Realtime realtime,
            CancellationToken cancellationToken)
        {
            // If the object is not connected (for example prefab was deleted because Normcore couldn't connect)
            // then the wait will never end.
            if (realtime.connected || realtime.connecting)
            {
                realtime.Disconnect();
                await UniTask.WaitUntil(() => realtime.disconnected, cancellationToken: cancellationToken);
            }
        }

        /// <summary>
        /// Requests a disconnect and returns at once, without waiting for the disconnected state.
        /// </summary>
        public static void DisconnectRealtime(Realtime realtime)
        {
            realtime.Disconnect();
        }
    }
}
