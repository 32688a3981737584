/*
 * Creates and destroys one SharedCursor for each cursor state reported by the provider, keyed by
 * session id. Start replays the states already present and then subscribes to additions and
 * removals. OnDestroy unsubscribes and tears down every cursor still held.
 */
using JalroLix.Core;
using System.Collections.Generic;
using TangleDarkRiftCommon;
using UnityEngine;
using Zenject;
// ReSharper disable ClassNeverInstantiated.Global

namespace Tangle.App.Unity
{
    public class SharedCursorSystem : MonoBehaviour
    {
        [SerializeField] private SharedCursor sharedCursorPrefab;
        private ICursorStatesProvider _cursorProvider;
        private PersistentDataStore _persistentDataStore;
        private ViewportSystem _viewportSystem;

        private Tangle.PersistentData.MemberProfileDirectory _memberProfiles;

        private readonly Dictionary<TangleSessionId, SharedCursor> _cursors = new Dictionary<TangleSessionId, SharedCursor>();
        private ITangleLogger _logger;

        [Inject]
        public void Construct(Tangle.PersistentData.MemberProfileDirectory memberProfiles, PersistentDataStore persistentDataStore,
            ICursorStatesProvider cursorsProvider, ViewportSystem viewportSystem, ITangleLogger logger)
        {
            _viewportSystem = viewportSystem;
            _persistentDataStore = persistentDataStore;
            _memberProfiles = memberProfiles;
            _cursorProvider = cursorsProvider;
            _logger = logger;
        }

        #region Unity

        private void Start()
        {
            // Replayed before subscribing, so states already present at Start still get a cursor.
            foreach (var (_, cursorState) in _cursorProvider.CursorStates) OnCursorAdded(_cursorProvider, cursorState);

            _cursorProvider.CursorStateAdded += OnCursorAdded;
            _cursorProvider.CursorStateRemoved += OnCursorRemoved;
        }

        public void OnDestroy()
        {
            _cursorProvider.CursorStateAdded -= OnCursorAdded;
            _cursorProvider.CursorStateRemoved -= OnCursorRemoved;
            foreach (var (_,cursor) in _cursors)
            {
                if (cursor != null) 
                    cursor.Teardown();
            }
        }

        #endregion

        public void OnCursorAdded(ICursorStatesProvider provider, ICursorState cursorState)
        {
            var sharedCursor = CreateSharedCursor(cursorState.TangleSessionId);
            // A cursor is local when its user id equals the connected user's, so every session of
            // that user is set up as local.
            var isLocalUserAvatar = (uint) cursorState.TangleUserId == provider.Context.User.userId;
            
            sharedCursor.Setup(cursorState, isLocalUserAvatar, _memberProfiles, _persistentDataStore, _viewportSystem.Viewport, _logger);
        }

        public void OnCursorRemoved(ICursorStatesProvider provider, ICursorState cursorState)
        {
            // Unknown session ids are ignored, so removing one twice does nothing.
            if (!_cursors.ContainsKey(cursorState.TangleSessionId)) return;
            
            // When the cursor has a CursorUI, its Teardown also destroys the cursor's GameObject.
            // The map entry is dropped after.
            _cursors[cursorState.TangleSessionId].Teardown();
            _cursors.Remove(cursorState.TangleSessionId);
        }

        private SharedCursor CreateSharedCursor(TangleSessionId tangleSessionId)
        {
            var sharedCursor = Instantiate(sharedCursorPrefab, transform, false);
            // Dictionary.Add throws on a duplicate session id, so each id can be added only once
            // until it is removed.
            _cursors.Add(tangleSessionId, sharedCursor);
            return sharedCursor;
        }
    }
}
