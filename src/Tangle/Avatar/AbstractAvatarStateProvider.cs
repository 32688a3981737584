/*
 * Keeps a per-session map from user ID to avatar state, which subclasses fill and empty through
 * AddAvatarState and RemoveAvatarState. Each successful add or removal raises the matching event,
 * and the one state that implements ILocalAvatarState is also kept in LocalAvatarState.
 * GetOrGenerateAvatarState falls back to a default made by the subclass when the ID is unknown. On
 * disconnect the map and the local state are cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JalroLix.Core.Unity;

namespace Tangle.Avatar
{
    public abstract class AbstractAvatarStateProvider : SessionService, IAvatarStateProvider
    {
        public IReadOnlyDictionary<uint, IAvatarState> AvatarStates => _avatarStates;
        public ILocalAvatarState LocalAvatarState { get; private set; }
        
        private Dictionary<uint, IAvatarState> _avatarStates;

        public event Action<IAvatarStateProvider, uint, IAvatarState> AvatarStateAdded;
        public event Action<IAvatarStateProvider, uint, IAvatarState> AvatarStateRemoved;

        /// <summary>
        /// The result is not stored by GetOrGenerateAvatarState, so each lookup of an unknown user
        /// builds a new default state.
        /// </summary>
        protected abstract IAvatarState GenerateDefaultAvatarState(uint userId);

        protected AbstractAvatarStateProvider(ITangleLogger logger) : base(logger)
        {
            _avatarStates = new Dictionary<uint, IAvatarState>();
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Clearing here raises no AvatarStateRemoved event and disposes none of the states,
            // unlike RemoveAvatarState.
            _avatarStates.Clear();
            LocalAvatarState = null;
            return Task.CompletedTask;
        }

        public IAvatarState GetOrGenerateAvatarState(uint userId)
        {
            return _avatarStates.ContainsKey(userId) ? _avatarStates[userId] : GenerateDefaultAvatarState(userId);
        }
        
        protected void AddAvatarState(uint userId, IAvatarState avatarState)
        {
            if (avatarState is ILocalAvatarState localAvatarState)
            {
                // LocalAvatarState is assigned before TryAdd, so a local state passed with a
                // duplicate user ID still replaces the current local state.
                if (LocalAvatarState != null) _logger.Error("Local avatar state was already assigned.");
                LocalAvatarState = localAvatarState;
            }
            
            // On a duplicate user ID the existing entry is kept and no added event is raised.
            if(!_avatarStates.TryAdd(userId, avatarState)) _logger.Error($"Try add failed, duplicate key for user id {userId}");
            else AvatarStateAdded?.SafeInvoke(this, userId, avatarState, _logger.Error);
        }

        protected void RemoveAvatarState(uint userId)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown user ID, so
            // callers check ContainsKey first.
            var avatarState = _avatarStates[userId];
            _avatarStates.Remove(userId);
            AvatarStateRemoved?.SafeInvoke(this, userId, avatarState, _logger.Error);
            // Disposal comes after the event so handlers still receive a usable state.
            if (avatarState is IDisposable disposable) disposable.Dispose();
        }

        protected bool ContainsKey(uint userId)
        {
            return _avatarStates.ContainsKey(userId);
        }
    }
}
