/*
 * Keeps a per-session map from user id to panel state, which subclasses fill with
 * AddUserPanelState and empty with RemoveUserPanelState, raising the added and removed events on
 * each change. PrepareInternal gives each session a fresh map, and DisconnectInternal removes
 * every entry before clearing LocalUserPanel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.Core.Unity;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    public abstract class AbstractUserPanelStateProvider : SessionService, IUserPanelStateProvider
    {
        #region IUserPanelStateProvider

        public IReadOnlyDictionary<UInt32, IUserPanelState> UserPanelStates => _userPanelStates;
        public event Action<IUserPanelStateProvider, UInt32, IUserPanelState> UserPanelStateAdded;
        public event Action<IUserPanelStateProvider, UInt32, IUserPanelState> UserPanelStateRemoved;

        public ILocalUserPanelState LocalUserPanel { get; private set; }

        #endregion

        public AbstractUserPanelStateProvider(ITangleLogger logger) : base(logger)
        {
        }

#region Private 

        protected override Task<ServiceConnectionResult> PrepareInternal(SessionContext sessionContext, CancellationToken cancellationToken)
        {
            _userPanelStates = new Dictionary<UInt32, IUserPanelState>();

            return Task.FromResult<ServiceConnectionResult>(new Success());
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            // Keys are copied first because RemoveUserPanelState changes the dictionary, and
            // changing it while enumerating Keys would throw.
            foreach (var id in _userPanelStates.Keys.ToArray())
                RemoveUserPanelState(id);

            // Cleared only after the removals, so removed-event handlers still see the old local
            // panel.
            LocalUserPanel = null;

            return Task.CompletedTask;
        }

        #endregion

        #region Protected

        protected OneOf<Success, DuplicateIdError, DuplicateLocalModelError> AddUserPanelState(UInt32 userId, IUserPanelState userPanelState)
        {
            // On a repeated id the stored state is kept and no event is raised.
            if (!_userPanelStates.TryAdd(userId, userPanelState)) 
                return new DuplicateIdError(userId);

            // The entry is already stored when this check runs, so returning
            // DuplicateLocalModelError leaves the state in the map without raising the added
            // event.
            if (userPanelState is ILocalUserPanelState localUserPanelState)
            {
                if (LocalUserPanel != null)
                    return new DuplicateLocalModelError();
                LocalUserPanel = localUserPanelState;
            }

            UserPanelStateAdded?.Invoke(this, userId, userPanelState);

            return new Success();
        }

        protected OneOf<Success, NotFound> RemoveUserPanelState(UInt32 userId)
        {
            if (!_userPanelStates.Remove(userId, out var userPanel))
                return new NotFound();

            // Handlers run before disposal so they can still read the removed state.
            UserPanelStateRemoved?.SafeInvoke(this, userId, userPanel, _logger.Exception);

            if (userPanel is IDisposable disposable)
                disposable.Dispose();
            
            return new Success();
        }

        #endregion

        #region Private

        /// <summary>
        /// PrepareInternal replaces this instance at the start of each session.
        /// </summary>
        Dictionary<UInt32, IUserPanelState> _userPanelStates = new Dictionary<UInt32, IUserPanelState>();

        #endregion

    }
}
