/*
 * Keeps realtime position proxies in sync through a Normcore room, using one dictionary model
 * whose keys are bit IDs written as decimal strings. PrepareInternal must run first: it creates a
 * scene, a Realtime object and the dictionary model, hooks the insert and remove callbacks,
 * connects, and then registers the entries already in the room. GetOrCreatePositionProxy either
 * inserts a new model or waits for another client's insert to reach the add callback.
 * UnSyncPosition removes a key and marks it, so the echo of that removal does not drop the proxy
 * twice. A lost room connection triggers Disconnect, and DisconnectInternal unhooks the handlers
 * and releases the Realtime object, asset and scene.
 */
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using Normal.Realtime;
using Normal.Realtime.Collections;
using Normal.Realtime.Serialization;
using OneOf;
using OneOf.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Tangle.CommonRealtime;
using Tangle.RealtimeMovement;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Tangle.App.RealtimeMovement.Unity.Normcore
{
    public class NormcoreMovementProvider : AbstractMovementProvider
    {
        /// <summary>
        /// Used both in the scene name and in the datastore name built in PrepareInternal.
        /// </summary>
        private const string FeatureName = "Realtime_Movement";
        /// <summary>
        /// Resource name handed to CreateRealtimeObject, which also returns the loaded asset that
        /// DisconnectInternal unloads.
        /// </summary>
        private const string LoadDataName = "RealtimeLoadData_Movement";

        /// <summary>
        /// A list rather than a set, so a bit ID added twice needs two removals before it is
        /// cleared.
        /// </summary>
        private readonly List<uint> _locallyDeSyncedProxiesByBitId = new List<uint>();

        private RealtimeLoadDataScriptableObject _loadDataAsset;
        private Realtime _realtime;

        private Scene _scene;

        private Room.ConnectOptions _connectOptions;

        private string _datastoreName;
        /// <summary>
        /// Holds the room flags and the keyed collection. GetOrCreatePositionProxy and
        /// UnSyncPosition dereference it, so calling them before PrepareInternal fails.
        /// </summary>
        private NormcorePositionProxyDictionaryModel _normcorePositionProxiesByBitIDModel;

        public NormcoreMovementProvider(ITangleLogger logger) : base(logger) { }

        protected override async Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext,
            CancellationToken cancellationToken)
        {
            // Either the caller's token or the lifecycle token cancels the connect and the wait
            // below. The finally block disposes it on every exit path.
            CancellationTokenSource linkedCTS =
                cancellationToken.CreateLinkedCTS(LifecycleCancellationTokenSource.Token);
            try
            {
                ServiceConnectionResult result =
                    await base.PrepareInternal(sessionContext, cancellationToken);

                // Returns the base result unchanged when it is Cancelled. Any other base result
                // carries on with setup.
                if (result.TryPickT1(out Cancelled _, out OneOf<Success, ServiceConnectionError> error))
                    return result;

                (User user, Server serverInfo) = (Context.User, Context.ServerInfo);

                // The scene is named from the feature and the user's ID.
                _scene = RealtimeConnectionUtils.CreateRealtimeScene(FeatureName, user.userId.ToString());
                _realtime = RealtimeConnectionUtils.CreateRealtimeObject(
                    LoadDataName,
                    serverInfo.name, 
                    serverInfo.uuid,
                    _scene, out _loadDataAsset);

                _datastoreName = RealtimeConnectionUtils.CreateDatastoreName(Context.TangleEnvironmentSettings.AbsurdServerUri,
                    serverInfo, FeatureName);

                // Unsubscribed in DisconnectInternal before the Realtime object is torn down.
                _realtime.didDisconnectFromRoom += OnConnectionLost;

                // The model is kept when its owner leaves, destroyed when the last client leaves,
                // and its ownership can be taken over.
                _normcorePositionProxiesByBitIDModel = new NormcorePositionProxyDictionaryModel
                {
                    destroyWhenOwnerLeaves = false,
                    destroyWhenLastClientLeaves = true,
                    preventOwnershipTakeover = false
                };

                StringKeyDictionary<NormcorePositionProxyModel> syncedCollection =
                    _normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs;

                // Hooked before connecting, so changes that arrive once the room is joined are
                // routed to these handlers.
                syncedCollection.didInsertModelForKey += OnNormcorePositionProxyModelAdded;
                syncedCollection.didRemoveModelForKey += OnNormcorePositionProxyModelRemoved;

                _connectOptions = RealtimeConnectionUtils.CreateConnectOptions(
                    Context.TangleEnvironmentSettings.AbsurdServerUri,
                    user.authToken,
                    _normcorePositionProxiesByBitIDModel);

                await _realtime.TryConnectRealtime(_datastoreName,
                    _connectOptions,
                    linkedCTS.Token);

                // Entries already in the room are fed to the add handler with remote set to true,
                // because that handler ignores local inserts. The method then waits until the
                // proxy table matches: with 3 keys in the room, it resumes once 3 proxies are
                // registered.
                if (syncedCollection.Count > 0)
                {
                    foreach (KeyValuePair<string, NormcorePositionProxyModel> keyValue in syncedCollection)
                        OnNormcorePositionProxyModelAdded(syncedCollection, keyValue.Key, keyValue.Value, true);

                    // Polled on each Update until the counts match or the linked token cancels.
                    await UniTask.WaitUntil(() => ProxiesByBitID.Count == syncedCollection.Count,
                        PlayerLoopTiming.Update, linkedCTS.Token);
                }

                return new Success();
            }
            finally
            {
                linkedCTS.Dispose();
            }
        }

        protected override async Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // The base teardown runs before the Normcore objects are released.
            await base.DisconnectInternal(reason);

            if (_realtime != null)
            {
                _realtime.didDisconnectFromRoom -= OnConnectionLost;

                RealtimeConnectionUtils.DisconnectRealtime(_realtime);

                _realtime = null;
            }

            if (_loadDataAsset != null)
            {
                Resources.UnloadAsset(_loadDataAsset);

                _loadDataAsset = null;
            }

            // Only the handlers are detached here. The model reference itself is kept.
            if (_normcorePositionProxiesByBitIDModel != null)
            {
                _normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs.didInsertModelForKey -=
                    OnNormcorePositionProxyModelAdded;
                _normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs.didRemoveModelForKey -=
                    OnNormcorePositionProxyModelRemoved;
            }

            // A default Scene is not valid, so a disconnect that happens before PrepareInternal
            // skips the unload.
            if (_scene.IsValid()) await SceneManager.UnloadSceneAsync(_scene).ToUniTask();

            // Clears the pending local-removal markers so that stale entries cannot hide removals
            // in a later session.
            _locallyDeSyncedProxiesByBitId.Clear();
        }

        private void OnNormcorePositionProxyModelAdded(StringKeyDictionary<NormcorePositionProxyModel> normcoreDictionary, string bitIDAsString, NormcorePositionProxyModel normcorePositionProxyModel, bool remote)
        {
            // Local inserts are skipped because GetOrCreatePositionProxy registers its own proxy
            // once its insert succeeds.
            if (!remote) return;

            // The parse result is ignored. A key that is not a number leaves bitId at 0, so its
            // proxy is registered under 0.
            uint.TryParse(bitIDAsString, out uint bitId);

            var proxy = new RealtimePositionProxy(normcorePositionProxyModel);
            OneOf<Success, DuplicateIdError> addProxyResult = AddProxy(bitId, proxy);
            if (addProxyResult.TryPickT0(out Success _, out DuplicateIdError _) == false)
            {
                _logger.Error(addProxyResult.ToString());
            }
        }

        private void OnNormcorePositionProxyModelRemoved(StringKeyDictionary<NormcorePositionProxyModel> normcoreDictionary, string bitIDAsString, bool remote)
        {
            // As in the add handler, a key that fails to parse maps to 0.
            uint.TryParse(bitIDAsString, out uint bitId);

            // A key this client removes through UnSyncPosition is marked before the Remove, and its
            // callback takes the proxy out and disposes it, so the echo of that removal only clears
            // the marker, whichever comes first. Any other removal drops and disposes the proxy here.
            if (_locallyDeSyncedProxiesByBitId.Contains(bitId))
            {
                _locallyDeSyncedProxiesByBitId.Remove(bitId);
            }
            else if (ProxiesByBitID.TryGetValue(bitId, out IRealtimePositionProxy proxy) && RemoveProxy(bitId).IsT0)
            {
                proxy.Dispose();
            }
        }

        /// <summary>
        /// Nothing awaits this async void handler, so exceptions are caught and logged here instead
        /// of escaping.
        /// </summary>
        private async void OnConnectionLost(Realtime realtime)
        {
            try
            {
                // Takes the host's first IPv4 address. When there is none, localIP is null and the
                // formatted IP field is empty.
                IPAddress localIP = Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(f => f.AddressFamily == AddressFamily.InterNetwork);

                ConnectionLostError error = new ConnectionLostError(
                    "\tRoom Name: " + realtime.room.name
                    + "\n"
                    + string.Format("\tIP: {0}\n", localIP)
                    + string.Format("\tGMT: {0:MM/dd/yy H:mm:ss zzz}", DateTime.UtcNow)
                );

                // Disconnect gets the error as its reason. A NotConnected result is passed to the
                // overload that logs a warning.
                OneOf<Success, NotConnected> result = await Disconnect(new ServiceConnectionError(error));
                result.Switch(_ => { }, OnConnectionLost);
            }
            catch (Exception e)
            {
                _logger.Exception(e);
            }
        }

        private void OnConnectionLost(NotConnected f)
        {
            _logger.Warning("OnConnectionLost but NormcoreMovementProvider was not connected. Odd...");
        }

        public override async Task<IRealtimePositionProxy> GetOrCreatePositionProxy(Float3 referencePosition, uint bitId,
            CancellationToken cancellationToken)
        {
            // The 10-second timeout is linked with the lifecycle token and the caller's token.
            // Whichever fires first cancels the insert or the wait.
            using var asyncWorkScope = new TimeoutController();
            using var linkedCTS = CancellationTokenSource.CreateLinkedTokenSource(LifecycleCancellationTokenSource.Token,
                cancellationToken, asyncWorkScope.Timeout(TimeSpan.FromSeconds(10)));
            var linkedToken = linkedCTS.Token;

            NormcorePositionProxyModel normcorePositionProxyModel = null;
            bool isInserted = false;

            // Create normcore element to sync
            if (!_normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs.ContainsKey(bitId.ToString()))
            {
                normcorePositionProxyModel = CreateNormcorePositionProxy(bitId, referencePosition);

                // Insert async
                isInserted = await TryInsertNormcorePositionProxy
                    (bitId.ToString(), normcorePositionProxyModel, linkedToken);
                asyncWorkScope.Reset();

                // The add handler ignores local inserts, so the proxy for a successful insert is
                // created and registered here. A duplicate is logged, but the new proxy is still
                // returned.
                if (isInserted)
                {
                    var proxy = new RealtimePositionProxy(normcorePositionProxyModel);
                    OneOf<Success, DuplicateIdError> addProxyResult = AddProxy(bitId, proxy);
                    if (addProxyResult.TryPickT0(out Success _, out DuplicateIdError _) == false)
                    {
                        _logger.Error(addProxyResult.ToString());
                    }
                    return proxy;
                }

                // If the insert failed but the key now exists, another client won the race, and
                // control falls through to wait for its entry.
                if (!_normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs.ContainsKey(bitId.ToString()))
                    throw new ApplicationException("Can't insert this position proxy, for unknown reasons");
            }

            // Wait for insert from another provider (reference)
            await UniTask.WaitUntil(() => ProxiesByBitID.ContainsKey(bitId), PlayerLoopTiming.Update,
                linkedToken);
            // By this point the remote add callback has registered the proxy for this bit ID.
            return ProxiesByBitID[bitId];
        }

        public override void UnSyncPosition(IRealtimePositionProxy realtimePositionProxy)
        {
            uint bitId = realtimePositionProxy.BitID;
            var stringKeyBitID = bitId.ToString();

            if (_normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs.ContainsKey(stringKeyBitID))
            {
                // RealtimePositionProxy is going to be UnSync, internally will destroy the proxy
                _locallyDeSyncedProxiesByBitId.Add(bitId);
                // The marker is added before Remove so that the removal callback only clears it.
                // On failure the marker is withdrawn and the proxy stays registered. On success
                // the proxy is disposed only if RemoveProxy also succeeds.
                _normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs.Remove(stringKeyBitID, success =>
                {
                    if (!success)
                    {
                        _logger.Error("Failed to remove position proxy with bit ID " + stringKeyBitID);
                        _locallyDeSyncedProxiesByBitId.Remove(bitId);
                    }
                    else
                    {
                        OneOf<Success, NotFound> removeProxyResult = RemoveProxy(realtimePositionProxy.BitID);
                        if (removeProxyResult.TryPickT0(out Success _, out NotFound _) == false)
                        {
                            _logger.Error(removeProxyResult.ToString());
                        }
                        else
                        {
                            realtimePositionProxy.Dispose();
                        }
                    }
                });
            }
            else
            {
                // Nothing is removed in this case: the proxy stays in the table and no marker is
                // added.
                Debug.Log("NormcoreMovementProvider: RealtimePositionProxy " + stringKeyBitID +
                          " is not in the synced normcore collection and cannot be removed");
            }
        }

        private NormcorePositionProxyModel CreateNormcorePositionProxy(uint bitID, Float3 referencePosition)
        {
            // Uses the same flags as the dictionary model and seeds the synced position from the
            // reference position.
            return new NormcorePositionProxyModel
            {
                destroyWhenOwnerLeaves = false,
                destroyWhenLastClientLeaves = true,
                preventOwnershipTakeover = false,

                bitId = bitID, position = referencePosition.AsVector3()
            };
        }

        /// <summary>
        /// Turns the callback-based Insert into an awaitable that resolves to the value reported by
        /// the insert callback.
        /// </summary>
        private async UniTask<bool> TryInsertNormcorePositionProxy
            (string bitIDString, NormcorePositionProxyModel normcorePositionProxyModel, CancellationToken cancellationToken)
        {
            UniTaskCompletionSource<bool> asyncInsertCompletionCallback = new UniTaskCompletionSource<bool>();
            // Cancelling the token makes the await throw OperationCanceledException. The
            // registration is disposed when the method exits.
            await using CancellationTokenRegistration registration = cancellationToken.Register(() =>
            {
                asyncInsertCompletionCallback.TrySetCanceled();
            });
            try
            {
                // The callback can fire later; TrySet keeps a late result from conflicting with a
                // cancellation that already happened.
                _normcorePositionProxiesByBitIDModel.positionProxiesByBitIDs.Insert(bitIDString,
                    normcorePositionProxyModel, isInserted => asyncInsertCompletionCallback.TrySetResult(isInserted));
            }
            catch (Exception e)
            {
                // A synchronous throw from Insert is turned into a faulted task, so the caller
                // sees it when it awaits.
                asyncInsertCompletionCallback.TrySetException(e);
            }

            return await asyncInsertCompletionCallback.Task;
        }
    }
}
