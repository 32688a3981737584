using System;
using System.Collections.Generic;
using System.Threading;
using JalroLix.Core;
using Normal.Realtime.Serialization;
using Tangle.RealtimeMovement;
using Tangle.Unity;
using UnityEngine;

namespace Tangle.App.RealtimeMovement.Unity.Normcore {
    public class RealtimePositionProxy : IRealtimePositionProxy {
        private NormcorePositionProxyModel _positionProxyModel;
        private Vector3 _initialPosition;
        private readonly double _interpolationDelay;
        private List<MovementSnapshot> _positionsBufferQueue;
        private CancellationTokenSource _disposeCancellationTokenSource;
        /// <summary>
        /// Room time is converted to milliseconds, so timestamps, _interpolationDelay and
        /// datastoreFrameDuration offsets are all compared in the same unit.
        /// </summary>
        private double normcoreRoomTime => _positionProxyModel.room.time * 1000f;
        public bool IsReady => _positionProxyModel != null && _positionProxyModel.room != null;
        public bool IsOwnedLocally => _positionProxyModel.isOwnedLocallySelf;
        public bool IsOwnedRemotely => _positionProxyModel.isOwnedRemotelySelf;
        public bool IsUnOwned => _positionProxyModel.isUnownedSelf;
        public Float3 Position => SmoothedPosition().AsFloat3();
        public uint BitID => _positionProxyModel.bitId;
        public CancellationToken DisposeCancellationToken => _disposeCancellationTokenSource.Token;

        public RealtimePositionProxy(NormcorePositionProxyModel normcorePositionProxyModel) {
            _positionProxyModel = normcorePositionProxyModel;
            _disposeCancellationTokenSource = new CancellationTokenSource();
            _positionProxyModel.positionDidChange += PositionProxyModelOnPositionDidChange;
            _initialPosition = normcorePositionProxyModel.position;
            _interpolationDelay = 100.0f;
            _positionsBufferQueue = new List<MovementSnapshot>();
        }

        public void Dispose() {
            // The token is released first so anything awaiting DisposeCancellationToken stops
            // before the model reference is dropped.
            CancellationTokenSourceUtility.Release(ref _disposeCancellationTokenSource);
            _positionsBufferQueue.Clear();
            // The handler is detached so the model no longer calls into this disposed proxy;
            // IsReady becomes false afterwards.
            if (_positionProxyModel != null) {
                _positionProxyModel.positionDidChange -= PositionProxyModelOnPositionDidChange;
                _positionProxyModel = null;
            }
        }

        private void PositionProxyModelOnPositionDidChange(NormcorePositionProxyModel normcorePositionProxyModel, Vector3 currentPositionAsVector3) {
            //Current position of the positionProxy. 
            //If the realtime position is not remotely owned, we do not need to interpolate. 
            if (IsUnOwned) {
                return;
            }

            var now = normcoreRoomTime;

            //If this is our first addition to the queue, add an initial fudged entry to allow for interpolation immediately.
            if (_positionsBufferQueue.Count == 0) {
                // The seeded entry is back-dated by one datastore frame so the first real update
                // already has an earlier state to blend from, starting at _initialPosition.
                var datastoreFrameDuration = normcorePositionProxyModel.room.datastoreFrameDuration;
                var backInTimeSnapshot = new MovementSnapshot(now - datastoreFrameDuration, _initialPosition);
                _positionsBufferQueue.Add(backInTimeSnapshot);
            }

            var movementSnapshot = new MovementSnapshot(now, currentPositionAsVector3);

            //Add to the interpolation queue/StateBuffer.
            //This queue should hold only 2 states at a time, the previous and the target state. 
            _positionsBufferQueue.Add(movementSnapshot);

            //For a player given Ownership (Since it is a Message from another player),
            //they should always be an second state to interpolate to,snap forward or backwards in time if this is not true.
            //But we need to be cautious in case that it takes more than Update Time to update the network state.
            //This also allows us to be extra cautious that we never interpolate a "value" from a
            //future state that was meant for past interpolation.
            //Interpolation will switch to extrapolation given this situation, which will further smooth the interpolation.  
            if (_positionsBufferQueue.Count > 1) {
                CheckForStaleSnapshotsAndManageQueue();
            }
        }

        private Vector3 SmoothedPosition() {
            // The owner reads its own model value directly; the buffer is cleared so stale remote
            // snapshots are not blended in if ownership is later lost.
            if (IsOwnedLocally) {
                // Remembering the owner's last value gives a sensible fallback if another player
                // takes over before their first update arrives.
                _initialPosition = _positionProxyModel.position;
                //Just in case there is a state becomes ownerIsSelf=false
                _positionsBufferQueue.Clear();
                return _initialPosition;
            }

            //In the case that we lose ownership for a frame or 2, clear the queue. 
            CheckForStaleSnapshotsAndManageQueue();

            if (_positionsBufferQueue.Count == 0) {
                //This client does not have ownership and there are no incoming messages from remote owner yet,
                //just return the default initial position.
                //Should only really get hit in the loading stages of a shared position object.
                return _initialPosition;
            }

            // With one snapshot there is no pair to blend, so the last received position is held.
            if (_positionsBufferQueue.Count < 2) {
                //If we are out of synch, or the network is faltering/packet loss etc,
                //just somewhat extrapolate to allow gameplay to continue and do not interpolate. 
                //Just stay at the same position until we receive a new position by returning the last known position.
                return _positionsBufferQueue[0].position;
            }

            //We have succesfully exited the loading state of the position sharing and have ownership and
            // at least 1 network position to interpolate. 

            //Interpolate between the explicit states when possible
            var currentRealtimeRoomTime = normcoreRoomTime;
            var interpolationTime = currentRealtimeRoomTime - _interpolationDelay;

            //Init with default/last state if possible to do early loop detection.
            var previousState = _positionsBufferQueue[0];
            var targetState = _positionsBufferQueue[1];

            // Rendering runs _interpolationDelay behind room time; if even the oldest snapshot is
            // newer than that moment, there is nothing to blend from yet.
            if (previousState.timeStamp > interpolationTime) {
                //No value is any good here, but this position should start being used once a value matches the state.
                return _initialPosition;
            }

            // The render time has passed the target, so the code steps one pair forward when a
            // newer snapshot exists, otherwise holds the target position.
            if (targetState.timeStamp < interpolationTime) {
                //Some packets arrived behind in time, leaving us interpolation for user.
                //Lets stop and catch up so that it looks a bit better for the user.
                if (_positionsBufferQueue.Count > 2) {
                    previousState = _positionsBufferQueue[1];
                    targetState = _positionsBufferQueue[2];
                    //Hold until we catch up in time.
                } else {
                    //If there is no state greater the the target that we are trying to catch up too, just hold the latestState
                    return targetState.position;
                }
            }

            //If we are interpolating between two snapshots, find how long between them, 
            //and then find how far to interpolate from previousState. 

            //we now know "target" is our latest position at this time.
            var timeSpanBetweenStates = targetState.timeStamp - previousState.timeStamp;
            // Worked example: previous at 1000, target at 1050, interpolationTime 1020; span 50,
            // timeIntoStateLerp = 50 - 30 = 20, so the blend factor is 0.4.
            var timeIntoStateLerp = timeSpanBetweenStates - (targetState.timeStamp - interpolationTime);
            var positionInterpolationResult = Vector3.Lerp(previousState.position, targetState.position,
                (float) (timeIntoStateLerp / timeSpanBetweenStates));

            return positionInterpolationResult;
        }

        /// <summary>
        /// Check for stale snapshots and manage Queue so we can enforce 2 state buffering.
        /// When smoothing the position.
        /// </summary>
        private void CheckForStaleSnapshotsAndManageQueue() {
            // A head snapshot is dropped only once the one after it is older than the render time,
            // so the pair at the front always brackets or precedes interpolationTime and at least
            // one entry survives.
            var cleanupTime = normcoreRoomTime - _interpolationDelay;
            //In the normal case where we do not take longer than a Update Time to update the datastore,
            //At this time we will have exactly, at minimum, 2 states, one earlier in time and one we should be
            //interpolating to captured above. Casually remove the first state the state as it is out dated,
            //and will not assist in interpolation.
            while (_positionsBufferQueue.Count >= 2 && _positionsBufferQueue[1].timeStamp < cleanupTime) {
                _positionsBufferQueue.RemoveAt(0);
            }
        }

        public void SetRealtimePosition(Float3 position) {
            // Only the local owner may write; Normcore would not accept changes from other
            // clients, so this fails fast with an exception.
            if (!_positionProxyModel.isOwnedLocallySelf) {
                throw new ArgumentException("RealtimePositionProxy: Please request ownership before setting this position.");
            }

            _positionProxyModel.position = position.AsVector3();
        }

        public bool TryRequestOwnership() {
            // Re-requesting while already owned still returns true; a request is sent but
            // ownership is only confirmed later by the server.
            if (_positionProxyModel.isUnownedSelf || _positionProxyModel.isOwnedLocallySelf) {
                _positionProxyModel.RequestOwnership(false);
                return true;
            }

            return false;
        }

        public bool TryClearOwnership() {
            // Clearing is refused unless this client owns the object, so one player cannot release
            // another's ownership.
            if (!_positionProxyModel.isOwnedLocallySelf) {
                return false;
            }

            _positionProxyModel.ClearOwnership(false);
            return true;
        }
    }
}
