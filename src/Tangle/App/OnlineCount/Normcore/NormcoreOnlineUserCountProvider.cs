/*
 * Keeps live online-user counts for a set of servers by opening one Normcore realtime connection
 * per server inside a dedicated scene created at construction. ConnectAllServers starts a
 * ConnectTo for each server under a shared token that ends on caller cancellation, disposal or a
 * 20-second timeout. Each ConnectTo registers its realtime and its session dictionary model,
 * connects, then binds a NormcoreServerOnlineCount to that model and publishes it in
 * OnlineCountsByServer. Dispose unbinds those counts, detaches and destroys every realtime, and
 * unloads the load data and the scene.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Normal.Realtime;
using Tangle.CommonRealtime;
using UnityEngine.SceneManagement;

namespace Tangle.App.OnlineCount.Normcore
{
    public class NormcoreOnlineUserCountProvider : IOnlineCountProvider, IDisposable
    {
        private const string LoadDataName = "RealtimeLoadData_OnlineUserCount";
        public const string FeatureName = "RealtimeOnlineUsers";
        /// <summary>
        /// Overwritten by each ConnectTo, so after several connections it holds the name of the
        /// most recent one.
        /// </summary>
        private string _currentDatastoreName = null;

        private Normal.Realtime.Room.ConnectOptions _connectOptions;
        /// <summary>
        /// Receives the out value of each CreateRealtimeObject call, so it holds only the latest
        /// load data.
        /// </summary>
        private RealtimeLoadDataScriptableObject _loadData;
        private readonly Dictionary<Server, SessionIdModelDictionary> _serverModelPairs;
        private Scene _scene;
        private List<Normal.Realtime.Realtime> _realtimes;

        private readonly ClientContext _context;
        private readonly ITangleLogger _logger;
        private CancellationTokenSource _disposeCancellationTokenSource;

        private Dictionary<Server, IServerOnlineCount> _onlineCountsByServer = new();
        public Dictionary<Server, IServerOnlineCount> OnlineCountsByServer => _onlineCountsByServer;

        public NormcoreOnlineUserCountProvider(ClientContext context, ITangleLogger logger)
        {
            _context = context;
            _logger = logger;

            _disposeCancellationTokenSource = new CancellationTokenSource();
            _serverModelPairs = new Dictionary<Server, SessionIdModelDictionary>();
            _realtimes = new List<Normal.Realtime.Realtime>();

            _scene = RealtimeConnectionUtils.CreateRealtimeScene("Realtime_OnlineUserCount", _context.User.userId.ToString());
        }

        public async Task ConnectAllServers(List<Server> servers, CancellationToken cancellationToken)
        {
            // Linking with the dispose token lets Dispose abort connections still in progress.
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposeCancellationTokenSource.Token);
            linkedCts.CancelAfter(TimeSpan.FromSeconds(20));

            // Task.WhenAll enumerates this lazily, so each ConnectTo runs its setup up to its
            // first await before the next one starts; the connections themselves then proceed
            // together.
            var tasks = servers.Select((server) => ConnectTo(server, linkedCts.Token));
            await Task.WhenAll(tasks);
        }

        private async Task ConnectTo(Server server, CancellationToken cancellationToken)
        {
            // The model outlives the client that created it and goes away only when the last
            // client leaves the room.
            var currentDictionaryModel = new SessionIdModelDictionary
            {
                destroyWhenOwnerLeaves = false,
                destroyWhenLastClientLeaves = true,
            };

            var realtime = RealtimeConnectionUtils.CreateRealtimeObject(LoadDataName, "online users", "", _scene, out _loadData);
            _connectOptions = RealtimeConnectionUtils.CreateConnectOptions(_context.TangleEnvironmentSettings.AbsurdServerUri, _context.User.authToken, currentDictionaryModel);

            _currentDatastoreName = RealtimeConnectionUtils.CreateDatastoreName(_context.TangleEnvironmentSettings.AbsurdServerUri, server, FeatureName);
            
            // Registered before connecting, so Dispose still cleans up this realtime if the
            // connect is cancelled. A server listed twice makes Add throw here.
            _realtimes.Add(realtime);
            _serverModelPairs.Add(server, currentDictionaryModel);
            
            realtime.didDisconnectFromRoom += OnNormcoreConnectionLost;
            
            await RealtimeConnectionUtils.TryConnectRealtime(realtime, _currentDatastoreName, _connectOptions, cancellationToken);

            // Reached only after the connect call returns; a server whose connection is cancelled
            // gets no entry in OnlineCountsByServer.
            var onlineCount = new NormcoreServerOnlineCount(_logger);
            onlineCount.Bind(server, currentDictionaryModel);
            _onlineCountsByServer.Add(server, onlineCount);
        }

        private void OnNormcoreConnectionLost(Normal.Realtime.Realtime realtime)
        {
            // Suppresses the warning once disposal has begun.
            if (_disposeCancellationTokenSource.IsCancellationRequested)
            {
                return;
            }

            _logger.Warning($"Connection lost for realtime {realtime.room.name}");
        }

        public void Dispose()
        {
            // Unbinding first stops count events before the models' connections are torn down.
            foreach ((var _, IServerOnlineCount onlineCount) in _onlineCountsByServer)
            {
                if (onlineCount is NormcoreServerOnlineCount normcoreServerOnlineCount)
                {
                    normcoreServerOnlineCount.Unbind();
                }
            }
            
            CancellationTokenSourceUtility.Release(ref _disposeCancellationTokenSource);
            
            foreach (Normal.Realtime.Realtime realtime in _realtimes.Where(realtime => realtime != null))
            {
                // The handler is detached before disconnecting, so the deliberate disconnect logs
                // no warning.
                realtime.didDisconnectFromRoom -= OnNormcoreConnectionLost;
                RealtimeConnectionUtils.DisconnectRealtime(realtime);
                UnityEngine.Object.Destroy(realtime.gameObject);
            }

            if (_loadData != null)
            {
                UnityEngine.Resources.UnloadAsset(_loadData);
            }

            if (_scene.IsValid())
            {
                SceneManager.UnloadSceneAsync(_scene);
            }
        }
    }
}
