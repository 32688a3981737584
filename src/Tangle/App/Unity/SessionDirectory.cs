/*
 * Builds the directory once in Start: a row for each cached room and a row for each known user,
 * created or refreshed through the spawner. It then listens for panel, room-move and bit-cache
 * changes. Every change is applied to RoomUIs and UserUIs and followed by RaiseChanged, so
 * listeners can redraw for the current Category. A user row's room type comes from RoomTypeOf, so
 * room changes in the cache also refresh every user row. Construct must run before Start, because
 * Start reads the injected services.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.AbsurdServer;
using Tangle.PersistentData;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// Keeps one directory row per user in the session and one per room, through the spawner, and
    /// raises SessionDirectoryChanged with the category shown after every change. A user's row
    /// sits under the type of the room the user is in; clicking it focuses the view on that room.
    /// </summary>
    public class SessionDirectory : MonoBehaviour
    {
        [SerializeField] private SessionDirectoryUISpawner spawner;

        /// <summary>
        /// Keyed by the room's bit id.
        /// </summary>
        public Dictionary<uint, SessionDirectoryRoomUI> RoomUIs { get; } = new Dictionary<uint, SessionDirectoryRoomUI>();
        /// <summary>
        /// Keyed by the panel state object, so a user's row is found again when that state reports
        /// a room move.
        /// </summary>
        public Dictionary<IUserPanelState, SessionDirectoryUserUI> UserUIs { get; } = new Dictionary<IUserPanelState, SessionDirectoryUserUI>();
        public SessionDirectoryCategory.Category Category { get; private set; }

        public event Action<SessionDirectoryCategory.Category> SessionDirectoryChanged;

        private IUserPanelStateProvider _userPanels;
        private MemberProfileDirectory _memberProfiles;
        private BitCache _bitCache;
        private IAvatarIcons _avatarIcons;
        private Focus _focus;
        private ITangleLogger _logger;

        [Inject]
        public void Construct(IUserPanelStateProvider userPanels, MemberProfileDirectory memberProfiles, PersistentDataStore persistentDataStore,
                              IAvatarIcons avatarIcons, Focus focus, ITangleLogger logger)
        {
            _userPanels = userPanels;
            _memberProfiles = memberProfiles;
            _bitCache = persistentDataStore.BitCache;
            _avatarIcons = avatarIcons;
            _focus = focus;
            _logger = logger;
        }

        private void Start()
        {
            // Rows are built before the handlers are attached, and the event is raised once at the
            // end, not once per row.
            foreach (var room in _bitCache.GetBits<RoomBitModel>())
                RoomUIs[room.bitId] = spawner.CreateOrUpdateRoomUI(room);
            foreach (var (userId, state) in _userPanels.UserPanelStates)
                AddUser(userId, state);

            _userPanels.UserPanelStateAdded += OnUserPanelStateAdded;
            _userPanels.UserPanelStateRemoved += OnUserPanelStateRemoved;
            _bitCache.CollectionChanged += OnBitsChanged;
            RaiseChanged();
        }

        private void OnDestroy()
        {
            // Construct may never have run; then nothing was attached.
            if (_userPanels == null) return;
            _userPanels.UserPanelStateAdded -= OnUserPanelStateAdded;
            _userPanels.UserPanelStateRemoved -= OnUserPanelStateRemoved;
            _bitCache.CollectionChanged -= OnBitsChanged;
            foreach (var state in UserUIs.Keys)
                state.CurrentRoomIdChanged -= OnCurrentRoomIdChanged;
        }

        public void Show(SessionDirectoryCategory.Category category)
        {
            Category = category;
            RaiseChanged();
        }

        private void RaiseChanged() => SessionDirectoryChanged?.Invoke(Category);

        private void OnUserPanelStateAdded(IUserPanelStateProvider provider, uint userId, IUserPanelState state)
        {
            AddUser(userId, state);
            RaiseChanged();
        }

        private void OnUserPanelStateRemoved(IUserPanelStateProvider provider, uint userId, IUserPanelState state)
        {
            // The room handler is removed even when the user has no row. Without a row, nothing
            // changes and no event is raised.
            state.CurrentRoomIdChanged -= OnCurrentRoomIdChanged;
            if (!UserUIs.Remove(state, out var userUI)) return;
            spawner.RemoveUserUI(userUI);
            RaiseChanged();
        }

        private void OnCurrentRoomIdChanged(IUserPanelState state, uint previousRoomId, uint roomId)
        {
            // The handler is attached only after UpdateUser created the entry, and entries are
            // never removed while it is attached, so the indexer finds the state.
            UpdateUser(UserUIs[state].UserId, state);
            RaiseChanged();
        }

        private void AddUser(uint userId, IUserPanelState state)
        {
            // When no profile is available the user gets no row and no handlers. Later bit changes
            // do not retry, because they only refresh users already in UserUIs.
            if (!UpdateUser(userId, state)) return;
            // Clicked is hooked only here, on the row returned by the first UpdateUser. Later
            // refreshes reuse the spawner's CreateOrUpdateUserUI.
            UserUIs[state].Clicked += FocusRoom;
            state.CurrentRoomIdChanged += OnCurrentRoomIdChanged;
        }

        private bool UpdateUser(uint userId, IUserPanelState state)
        {
            // TryPickT0 succeeds only when the result holds a profile. Any other result is logged
            // and the row is skipped.
            if (!_memberProfiles.GetOrGenerateProfileForUserId(userId, out _).TryPickT0(out var profile, out _))
            {
                _logger.Warning("MemberProfileDirectory is not connected");
                return false;
            }

            // Null when no avatar icon is available for the user.
            var avatarIcon = _avatarIcons.GetAvatarIcon(userId).TryPickT0(out var icon, out _) ? icon : null;
            UserUIs[state] = spawner.CreateOrUpdateUserUI(userId, state, profile.data, RoomTypeOf(state.CurrentRoomId), avatarIcon);
            return true;
        }

        /// <summary>
        /// A user outside any known room is listed with the lobby.
        /// </summary>
        private RoomBitModel.RoomType RoomTypeOf(uint roomId) =>
            _bitCache.GetAllBits().TryGetValue(roomId, out var bit) && bit is Bit<RoomBitModel> room ? room.data.Type : RoomBitModel.RoomType.Lobby;

        private void OnBitsChanged(BitCache cache, BitsChangedEventArgs e)
        {
            // Null arrays count as empty. Created and updated room bits are both upserted.
            // Removals are limited to ids that have a row, which leaves out bits that are not
            // rooms.
            var rooms = (e.createdBits ?? Array.Empty<AbstractBit>()).Concat(e.updatedBits ?? Array.Empty<AbstractBit>()).OfType<Bit<RoomBitModel>>().ToArray();
            var removed = (e.removedBits ?? Array.Empty<AbstractBit>()).Where(bit => RoomUIs.ContainsKey(bit.bitId)).ToArray();
            // Changes that touch no room return early, skipping the refresh of every user and the
            // event.
            if (rooms.Length == 0 && removed.Length == 0) return;

            foreach (var room in rooms)
                RoomUIs[room.bitId] = spawner.CreateOrUpdateRoomUI(room);
            foreach (var bit in removed)
            {
                // The row is handed back to the spawner before its entry is dropped from the
                // dictionary.
                spawner.RemoveRoomUI(RoomUIs[bit.bitId]);
                RoomUIs.Remove(bit.bitId);
            }

            // A room's type decides where its occupants are listed.
            foreach (var userUI in UserUIs.ToArray())
                UpdateUser(userUI.Value.UserId, userUI.Key);
            RaiseChanged();
        }

        private void FocusRoom(uint roomId) => _focus.FocusBit(roomId, 0.3f);
    }
}
