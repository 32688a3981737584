/*
 * Wraps a local positionable with a networked position proxy. Initialize must be awaited first to
 * get the proxy for the bit id; it then starts a background loop that copies the proxy position
 * into the local positionable each frame. The loop stops on disposal or when the proxy's own token
 * cancels. Writes reach the proxy only while it is owned locally, and reads always come from the
 * local positionable. Ownership requests and UnSync go through the proxy and the movement
 * provider.
 */
using System;
using System.Threading;
using Tangle.RealtimeMovement;
using Tangle.Unity;
using UnityEngine;
using Cysharp.Threading.Tasks;
using JalroLix.Core;

namespace Tangle.App.Unity.Entities
{
    public class RealtimePosition : IPositionable, IDisposable
    {
        private IPositionable _positionable;
        private IRealtimePositionProxy _positionProxy;
        private IMovementProvider _movementProvider;

        private readonly uint _bitID;
        private CancellationTokenSource _disposeCancellation;

        public RealtimePosition(IPositionable localPositionable, IMovementProvider movementProvider, uint bitID)
        {
            _bitID = bitID;
            _positionable = localPositionable;
            _disposeCancellation = new CancellationTokenSource();
            _movementProvider = movementProvider;
        }

        public async UniTask Initialize(CancellationToken cancellationToken)
        {
            await SyncPosition(_bitID, cancellationToken);
            // Runs on the dispose token rather than the caller's, so the loop outlives the
            // initialization call and stops only through Dispose or the proxy.
            UpdateRealtimePositionAsync(_disposeCancellation.Token).Forget();
        }

        public event Action<Vector3> UpdateBitPositionRequested;

        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _disposeCancellation);

            _positionable = null;
            _positionProxy = null;
        }

        public void UnSync()
        {
            if (_positionProxy != null)
                _movementProvider?.UnSyncPosition(_positionProxy);
        }

        public Vector3 Get()
        {
            return _positionable.Get();
        }

        public Vector3 Set(Vector3 position, bool updateBitPosition)
        {
            if (_positionProxy is {IsOwnedLocally: true})
            {
                _positionProxy.SetRealtimePosition(position.AsFloat3());

                if (updateBitPosition) UpdateBitPositionRequested?.Invoke(position);
            }

            // The local positionable is not written here; it changes only when the sync loop
            // copies the proxy position, so the returned value may still be the old one.
            return _positionable.Get();
        }

        private async UniTask SyncPosition(uint bitID, CancellationToken cancellationToken)
        {
            // Keeps an existing proxy, so calling Initialize again requests no second proxy.
            if (_positionProxy != null) return;
            _positionProxy =
                await _movementProvider.GetOrCreatePositionProxy(_positionable.Get().AsFloat3(), bitID,
                    cancellationToken);
        }

        private async UniTaskVoid UpdateRealtimePositionAsync(CancellationToken cancellationToken)
        {
            await UniTask.WaitUntil(() => _positionProxy is {IsReady: true}, cancellationToken: cancellationToken);

            // Link the dispose token with the proxy's token so the loop also stops if the position on the network is destroyed.
            using var linkedTokenSource =
                CancellationTokenSource.CreateLinkedTokenSource(cancellationToken,
                    _positionProxy.DisposeCancellationToken);

            while (!linkedTokenSource.IsCancellationRequested && _positionProxy.IsReady)
            {
                // Passes false so positions copied from the network never ask for a bit update.
                _positionable.Set(_positionProxy.Position.AsVector3(), false);
                await UniTask.Yield(linkedTokenSource.Token);
            }
        }

        public bool TryRequestOwnership()
        {
            // Returns false before Initialize has produced a proxy.
            return _positionProxy != null && _positionProxy.TryRequestOwnership();
        }

        public bool TryClearOwnership()
        {
            return _positionProxy.TryClearOwnership();
        }
    }
}
