/*
 * Keeps a per-session registry of cursor states keyed by TangleUserId. The state whose id matches
 * the session user is also held as LocalCursorState. Subclasses call AddCursorState and
 * RemoveCursorState, and each one raises its matching event. Removal disposes any state that
 * implements IDisposable. Disconnecting clears both the registry and the local slot, but it raises
 * no removal events and disposes nothing.
 */
using System.Threading.Tasks;
using JalroLix.Core.Unity;
using OneOf;
using OneOf.Types;
using TangleDarkRiftCommon;

namespace Tangle
{
    public abstract class AbstractCursorStatesProvider : SessionService, ICursorStatesProvider
    {
        private readonly System.Collections.Generic.Dictionary<TangleUserId, ICursorState> _cursorStates;

        public event System.Action<ICursorStatesProvider, ICursorState> CursorStateAdded;
        public event System.Action<ICursorStatesProvider, ICursorState> CursorStateRemoved;
        public System.Collections.Generic.IReadOnlyDictionary<TangleUserId, ICursorState> CursorStates => _cursorStates;
        public ICursorState LocalCursorState { get; private set; }

        protected AbstractCursorStatesProvider(ITangleLogger logger) : base(logger)
        {
            _cursorStates = new System.Collections.Generic.Dictionary<TangleUserId, ICursorState>();
        }

        protected override Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            _cursorStates.Clear();
            LocalCursorState = null;
            return Task.CompletedTask;
        }

        protected OneOf<Success, DuplicateIdError, DuplicateLocalModelError> AddCursorState(ICursorState cursorState)
        {
            // The id is cast to uint so it can be compared with Context.User.userId. A match
            // claims the local slot, and a second local state is rejected before the dictionary is
            // touched.
            if ((uint)cursorState.TangleUserId == Context.User.userId)
            {
                if (LocalCursorState != null)
                    return new DuplicateLocalModelError();
                LocalCursorState = cursorState;
            }

            // TryAdd refuses an id that is already present. The method then returns
            // DuplicateIdError and raises no event.
            if (!_cursorStates.TryAdd(cursorState.TangleUserId, cursorState))
                return new DuplicateIdError((uint)cursorState.TangleUserId);
            CursorStateAdded?.SafeInvoke(this, cursorState, _logger.Exception);
            return new Success();
        }

        protected bool RemoveCursorState(TangleUserId tangleUserId)
        {
            if (!_cursorStates.Remove(tangleUserId, out ICursorState cursorState))
                return false;
            CursorStateRemoved?.SafeInvoke(this, cursorState, _logger.Exception);
            // Disposal comes after the removal event, so handlers still receive a state that has
            // not been disposed.
            if (cursorState is System.IDisposable d) d.Dispose();
            return true;
        }
    }
}
