/*
 * Manages rooms kept as room bits in the persistent store's cache. Cache change events become
 * RoomAdded, RoomStateChanged and RoomRemoved events. InitializeInternal subscribes to those
 * events and seeds the last-seen room states, and DisconnectInternal unsubscribes. Moving the
 * local user means setting CurrentRoomId on the local user panel, after checking whether the user
 * is already there and whether the room is open, vacant or the user's own home room. A closed room
 * that has occupants falls back to a knock request through the knock service.
 * SessionServiceDisconnect pairs a disconnect reason with the service it came from.
 */
using System.Diagnostics;
using System.Linq;
using JalroLix.Core.Unity;
using OneOf;
using OneOf.Types;

namespace Tangle
{
    /// <summary>
    /// Holds a disconnect reason together with the service it came from. The implicit conversion
    /// lets an instance be passed where a ServiceDisconnectReason is expected, which drops the
    /// service.
    /// </summary>
    public class SessionServiceDisconnect
    {
        public readonly SessionService Service;
        public readonly ServiceDisconnectReason Reason;

        public SessionServiceDisconnect(SessionService service, ServiceDisconnectReason reason)
        {
            Service = service;
            Reason = reason;
        }

        public static implicit operator ServiceDisconnectReason(SessionServiceDisconnect value) => value.Reason;
        public string ToMessageString() => $"{Service} disconnected due to {Reason}";
    }

    public class RoomOperations : SessionService
    {
        /// <summary>
        /// Raised with the bit and its new state, only for a room whose earlier state was recorded
        /// in _roomStates and differs from the updated one.
        /// </summary>
        public event System.Action<JalroLix.AbsurdServer.Bit<RoomBitModel>, RoomBitModel.RoomState> RoomStateChanged;

        public event System.Action<JalroLix.AbsurdServer.Bit<RoomBitModel>> RoomAdded;

        public event System.Action<JalroLix.AbsurdServer.Bit<RoomBitModel>> RoomRemoved;

        private readonly PersistentDataStore _persistentDataStore;
        private readonly IUserPanelStateProvider _userPanelStateProvider;
        private readonly IKnockService _knockService;
        // Each cached room's last seen state, so an update from any client raises RoomStateChanged once.
        private readonly System.Collections.Generic.Dictionary<uint, RoomBitModel.RoomState> _roomStates = new System.Collections.Generic.Dictionary<uint, RoomBitModel.RoomState>();

        /// <summary>
        /// Carries a join outcome and, only for KnockRequestBegan, the knock process that the
        /// caller owns. Because this is a struct, copies share that process: disposing one copy
        /// disposes the process but leaves the field set in the other copies.
        /// </summary>
        public struct TryJoinRoomResult : System.IDisposable
        {
            public enum ResultCode
            {
                Success,
                Failure,
                UnrecognizedRoomId,
                TargetIdIsNotARoom,
                AlreadyOccupyRoom,
                KnockRequestBegan,
                KnockRequestAlreadyInProgress
            }

            public ResultCode resultCode;

            public KnockRequestProcess knockRequestProcess;

            public void Dispose()
            {
                if (knockRequestProcess != null)
                {
                    knockRequestProcess.Dispose();
                    knockRequestProcess = null;
                }
            }
        }

        /// <summary>
        /// Cancelled covers both a service that is not connected and a cancelled update.
        /// </summary>
        public enum RoomStateChangeResult
        {
            Success,
            Failure,
            UnrecognizedRoomId,
            CannotChangeLobbyState,
            Cancelled
        }

        public RoomOperations(PersistentDataStore persistentDataStore,
            IUserPanelStateProvider userPanelStateProvider,
            IKnockService knockService,
            ITangleLogger logger)
            : base(logger)
        {
            _persistentDataStore = persistentDataStore;
            _userPanelStateProvider = userPanelStateProvider;
            _knockService = knockService;
        }

        /// <summary>
        /// Records every cached room's current state, so the first update to an already cached room
        /// has a baseline to compare against. It completes synchronously with Success.
        /// </summary>
        protected override System.Threading.Tasks.Task<ServiceConnectionResult>
            InitializeInternal(System.Threading.CancellationToken cancellationToken)
        {
            _persistentDataStore.BitCache.CollectionChanged += BitCacheOnCollectionChanged;
            foreach (var room in _persistentDataStore.BitCache.GetBits<RoomBitModel>()) _roomStates[room.bitId] = room.data.State;
            return System.Threading.Tasks.Task.FromResult<ServiceConnectionResult>(new Success());
        }


        /// <summary>
        /// _roomStates keeps its entries; a later InitializeInternal overwrites them for rooms that
        /// are still cached.
        /// </summary>
        protected override System.Threading.Tasks.Task DisconnectInternal(ServiceDisconnectReason reason)
        {
            Debug.WriteLine("DisconnectInternal");
            _persistentDataStore.BitCache.CollectionChanged -= BitCacheOnCollectionChanged;
            return System.Threading.Tasks.Task.CompletedTask;
        }

        /// <summary>
        /// Works in a fixed order: created rooms raise RoomAdded, updated rooms are compared with
        /// _roomStates, the whole cache is snapshotted, then removed rooms raise RoomRemoved.
        /// Example: room 7 is recorded as Open and an update brings Closed, so RoomStateChanged
        /// fires with Closed; the snapshot then stores Closed, and a repeat update with Closed
        /// raises nothing.
        /// </summary>
        private void BitCacheOnCollectionChanged(BitCache bitCache, BitsChangedEventArgs args)
        {
            Debug.WriteLine("BitCacheOnCollectionChanged");

            if (args == null) return;

            if (args.createdBits != null)
            {
                // Bits that are not rooms are skipped.
                foreach (var room in args.createdBits.Where(b => b is JalroLix.AbsurdServer.Bit<RoomBitModel>))
                {
                    RoomAdded?.SafeInvoke((JalroLix.AbsurdServer.Bit<Tangle.RoomBitModel>)room,
                        _logger.Exception);
                }
            }

            // A null updatedBits list is treated as empty.
            foreach (var room in (args.updatedBits ?? new JalroLix.AbsurdServer.AbstractBit[0]).OfType<JalroLix.AbsurdServer.Bit<RoomBitModel>>())
            {
                // A room created in this same change has no recorded state yet, so it raises no
                // state change here.
                if (_roomStates.TryGetValue(room.bitId, out var state) && state != room.data.State)
                    RoomStateChanged?.SafeInvoke(room, room.data.State, _logger.Exception);
            }
            // The snapshot is rebuilt from the whole cache rather than only updatedBits, which
            // gives rooms created in this change a baseline for their next update.
            foreach (var room in bitCache.GetBits<RoomBitModel>()) _roomStates[room.bitId] = room.data.State;

            if (args.removedBits != null)
            {
                foreach (var room in args.removedBits.Where(b => b is JalroLix.AbsurdServer.Bit<RoomBitModel>))
                {
                    RoomRemoved?.SafeInvoke((JalroLix.AbsurdServer.Bit<Tangle.RoomBitModel>)room,
                        _logger.Exception);
                }
            }
        }

        /// <summary>
        /// Returns NotFound when there is no local panel, when its CurrentRoomId is not in the
        /// cache, or when that bit is not a room.
        /// </summary>
        public OneOf<JalroLix.AbsurdServer.Bit<RoomBitModel>, NotFound> GetLocalUserCurrentRoom()
        {
            Debug.WriteLine("GetLocalUserCurrentRoom");

            if (_userPanelStateProvider.LocalUserPanel == null) return new NotFound();
            var bitId = _userPanelStateProvider.LocalUserPanel.CurrentRoomId;
            var queryResult = _persistentDataStore.BitCache.GetBitsByIds(new[] { bitId });

            if (!queryResult.TryGetValue(bitId, out var roomBit)) return new NotFound();

            if (roomBit is not JalroLix.AbsurdServer.Bit<RoomBitModel> specificRoom) return new NotFound();

            return specificRoom;
        }

        /// <summary>
        /// Tries candidates in order: the local user's own Home room, then the first Lobby in the
        /// cache, then a newly created Open Lobby at the origin. The second creation block runs
        /// only when the first creation yielded null; it makes one identical attempt, and if that
        /// also yields null, null is returned.
        /// </summary>
        public async System.Threading.Tasks.Task<JalroLix.AbsurdServer.Bit<RoomBitModel>> GetOrCreateInitialRoom(
            System.Threading.CancellationToken cancellationToken)
        {
            Debug.WriteLine("GetOrCreateInitialRoom");

            var initialRoom = _persistentDataStore.BitCache.GetBits<RoomBitModel>()
                .Where(r => r.userId == Context.User.userId).FirstOrDefault(r => r.data.Type == RoomBitModel.RoomType.Home);

            if (initialRoom == null)
            {
                initialRoom = _persistentDataStore.BitCache.GetBits<RoomBitModel>()
                    .FirstOrDefault(r => r.data.Type == RoomBitModel.RoomType.Lobby);
            }

            if (initialRoom == null)
            {
                var lobbyColor = new Float4(0.4765625f, 0.6484375f, 0.890625f, 1f);
                var lobbyPosition = new Float3(0f, 0f, 0f);

                var lobbyPrototype = RoomBitModel.CreateProtoRoomBit(
                    Context.ServerInfo.serverId, "Lobby", lobbyColor, lobbyPosition,
                    RoomBitModel.RoomType.Lobby, RoomBitModel.RoomState.Open);

                initialRoom = await
                    _persistentDataStore.CreateBit<RoomBitModel>(lobbyPrototype, cancellationToken);
            }

            if (initialRoom == null)
            {
                var lobbyColor = new Float4(0.4765625f, 0.6484375f, 0.890625f, 1f);
                var lobbyPosition = new Float3(0f, 0f, 0f);

                var lobbyPrototype = RoomBitModel.CreateProtoRoomBit(
                    Context.ServerInfo.serverId, "Lobby", lobbyColor, lobbyPosition,
                    RoomBitModel.RoomType.Lobby, RoomBitModel.RoomState.Open);

                initialRoom = await
                    _persistentDataStore.CreateBit<RoomBitModel>(lobbyPrototype, cancellationToken);
            }
            
            Debug.Write("initialRoom==========" + initialRoom);
            

            return initialRoom;
        }

        /// <summary>
        /// New rooms always start Open; the store returns the created bit.
        /// </summary>
        public async System.Threading.Tasks.Task<JalroLix.AbsurdServer.Bit<RoomBitModel>> CreateRoom(
            RoomBitModel.RoomType roomType, string roomName, Float3 position, Float4 color,
            System.Threading.CancellationToken cancellationToken)
        {
            Debug.WriteLine("CreateRoom");
            var protoRoomBit = RoomBitModel.CreateProtoRoomBit(Context.ServerInfo.serverId, roomName, color, position, roomType,
                RoomBitModel.RoomState.Open);
            return await _persistentDataStore.CreateBit<RoomBitModel>(protoRoomBit, cancellationToken);
        }

        /// <summary>
        /// Passes the store's error codes through unchanged. Unlike TryChangeRoomState, it does not
        /// check IsConnected first.
        /// </summary>
        public async System.Threading.Tasks.Task<JalroLix.AbsurdServer.ErrorCode[]> TryDeleteRooms(uint[] roomIds,
            System.Threading.CancellationToken cancellationToken)
        {
            return await _persistentDataStore.DeleteBits(roomIds, cancellationToken);
        }

        /// <summary>
        /// Both a missing id and a bit that is not a room give UnrecognizedRoomId. Cancelled is
        /// returned before any lookup when the service is not connected.
        /// </summary>
        public async System.Threading.Tasks.Task<RoomStateChangeResult> TryChangeRoomState(uint roomBitId,
            RoomBitModel.RoomState targetState, System.Threading.CancellationToken cancellationToken)
        {
            Debug.WriteLine("TryChangeRoomState");
            if (!IsConnected)
            {
                return RoomStateChangeResult.Cancelled;
            }

            var queryResult = _persistentDataStore.BitCache.GetBitsByIds(new[] { roomBitId });

            if (!queryResult.TryGetValue(roomBitId, out var possibleRoomBit)) return RoomStateChangeResult.UnrecognizedRoomId;

            if (possibleRoomBit is not JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit) return RoomStateChangeResult.UnrecognizedRoomId;

            return await TryChangeRoomState(roomBit, targetState, cancellationToken);
        }

        /// <summary>
        /// This overload does not check IsConnected. Lobby rooms are rejected whatever targetState
        /// is. Only OperationCanceledException is mapped (to Cancelled); any other exception from
        /// the update propagates.
        /// </summary>
        public async System.Threading.Tasks.Task<RoomStateChangeResult> TryChangeRoomState(
            JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit, RoomBitModel.RoomState targetState,
            System.Threading.CancellationToken cancellationToken)
        {
            Debug.WriteLine("TryChangeRoomState 190");
            if (roomBit.data.Type == RoomBitModel.RoomType.Lobby) return RoomStateChangeResult.CannotChangeLobbyState;

            // Only the clone is edited, so the cached bit keeps its old state unless the store
            // writes the change back.
            var cloneBit = roomBit.Clone();
            cloneBit.data.State = targetState;

            try
            {
                await _persistentDataStore.UpdateBits(new[] { cloneBit }, cancellationToken);

                // Success is judged by the cached bit after the update (whose cache change raised
                // RoomStateChanged); if the store did not write the new state back into it, the
                // result is Failure.
                if (roomBit.data.State == targetState)
                {
                    return RoomStateChangeResult.Success;
                }

                return RoomStateChangeResult.Failure;
            }
            catch (System.OperationCanceledException)
            {
                return RoomStateChangeResult.Cancelled;
            }
        }

        /// <summary>
        /// Resolves the id from the cache and reports ids that are missing or not rooms. The join
        /// rules themselves are in the bit overload.
        /// </summary>
        public TryJoinRoomResult TryJoinRoom(uint targetRoomId, System.Threading.CancellationToken cancellationToken)
        {
            Debug.WriteLine("TryJoinRoom 246");
            var queryResult = _persistentDataStore.BitCache.GetBitsByIds(new[] { targetRoomId });

            if (!queryResult.TryGetValue(targetRoomId, out var bit))
            {
                _logger.Error($"Unrecognized roomId: ${targetRoomId}");
                return new TryJoinRoomResult() { resultCode = TryJoinRoomResult.ResultCode.UnrecognizedRoomId };
            }

            if (bit is not JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit)
            {
                _logger.Error($"BitId is not a room");
                return new TryJoinRoomResult() { resultCode = TryJoinRoomResult.ResultCode.TargetIdIsNotARoom };
            }
            Debug.Write(roomBit);

            return TryJoinRoom(roomBit, cancellationToken);
        }

        /// <summary>
        /// Checks in order: already there gives AlreadyOccupyRoom; joinable gives Success and moves
        /// the panel; Closed with occupants gives a knock; anything else gives Failure. Example:
        /// another user's Home room that is Closed and empty is not open, not a vacant public room
        /// and not the local home, and with zero occupants it skips knocking, so the result is
        /// Failure.
        /// </summary>
        public TryJoinRoomResult TryJoinRoom(JalroLix.AbsurdServer.Bit<RoomBitModel> targetRoomBit,
            System.Threading.CancellationToken cancellationToken)
        {
            Debug.WriteLine("TryJoinRoom 266");
            if (IsLocalUserInRoom(targetRoomBit.bitId))
            {
                _logger.Warning("You cannot join a room you already occupy.");
                return new TryJoinRoomResult()
                    { resultCode = TryJoinRoomResult.ResultCode.AlreadyOccupyRoom };
            }

            if (CanLocalUserJoinRoom(targetRoomBit))
            {
                _userPanelStateProvider.LocalUserPanel.SetCurrentRoomIdTo(targetRoomBit.bitId);
                return new TryJoinRoomResult() { resultCode = TryJoinRoomResult.ResultCode.Success };
            }

            var occupants = GetUserPanelsInRoom(targetRoomBit.bitId);

            if (targetRoomBit.data.State == RoomBitModel.RoomState.Closed && occupants.Length > 0)
            {
                var pendingKnockRequestProcesses = _knockService.PendingKnockRequestProcesses;

                // A pending knock by the local user on any room, not just this one, blocks a new
                // knock.
                if (pendingKnockRequestProcesses.Any(process =>
                        process.KnockRequest.knockingUserId == Context.User.userId))
                {
                    return new TryJoinRoomResult()
                    {
                        resultCode = TryJoinRoomResult.ResultCode.KnockRequestAlreadyInProgress
                    };
                }

                // The returned process belongs to the caller, who releases it by disposing the
                // result.
                var knockRequestProcess = _knockService.KnockOnRoom(targetRoomBit.bitId, cancellationToken);
                return new TryJoinRoomResult()
                {
                    resultCode = TryJoinRoomResult.ResultCode.KnockRequestBegan,
                    knockRequestProcess = knockRequestProcess
                };
            }

            return new TryJoinRoomResult() { resultCode = TryJoinRoomResult.ResultCode.Failure };
        }

        /// <summary>
        /// Returns false when the user is already in the room. Otherwise it is true for an Open
        /// room, for a vacant room that is not a Home room, or for the user's own Home room
        /// whatever its state. Example: a Closed non-Home room with 0 occupants is joinable; with 2
        /// occupants it is not.
        /// </summary>
        public bool CanLocalUserJoinRoom(JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit)
        {
            Debug.WriteLine("CanLocalUserJoinRoom 318");
            var bitId = roomBit.bitId;
            var roomState = roomBit.data.State;
            var roomType = roomBit.data.Type;
            var occupantCount = GetUserPanelsInRoom(bitId).Length;
            var isInRoom = IsLocalUserInRoom(roomBit.bitId);

            var isOpen = roomState == RoomBitModel.RoomState.Open;
            var isVacantPublicRoom = roomType != RoomBitModel.RoomType.Home && occupantCount == 0;
            var isLocalUsersHomeroom = IsLocalUsersHomeroom(roomBit);

            if (isInRoom) return false;

            return isOpen || isVacantPublicRoom || isLocalUsersHomeroom;
        }

        /// <summary>
        /// Sets the current room id with no occupancy, state or room-type checks, and without
        /// confirming that the id is a room.
        /// </summary>
        public void SudoJoinRoom(uint roomBitId)
        {
            Debug.WriteLine("SudoJoinRoom");
            _userPanelStateProvider.LocalUserPanel.SetCurrentRoomIdTo(roomBitId);
        }

        /// <summary>
        /// Same rules as the bit overload; ids that are missing or not rooms give false.
        /// </summary>
        public bool CanLocalUserJoinRoom(uint roomBitId)
        {
            Debug.WriteLine("CanLocalUserJoinRoom 350");
            var queryResult = _persistentDataStore.BitCache.GetBitsByIds(new[] { roomBitId });

            if (!queryResult.TryGetValue(roomBitId, out var bit))
            {
                _logger.Error("Unrecognized $roomBitId");
                return false;
            }

            if (bit is not JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit)
            {
                _logger.Error("bitId is not a Room");
                return false;
            }

            return CanLocalUserJoinRoom(roomBit);
        }

        /// <summary>
        /// True only when the local user's current room bit's data compares equal to bitModel under
        /// ==; no current room gives false.
        /// </summary>
        public bool IsLocalUserInRoom(RoomBitModel bitModel)
        {
            Debug.WriteLine("IsLocalUserInRoom 369");
            return GetLocalUserCurrentRoom().Match(
                localRoomBit => localRoomBit.data == bitModel,
                notFound => false);
        }

        public bool IsLocalUserInRoom(uint roomId)
        {
            return IsLocalUserInRoom(roomId, _userPanelStateProvider);
        }

        /// <summary>
        /// Static so callers can check any panel provider; no local panel gives false.
        /// </summary>
        public static bool IsLocalUserInRoom(uint roomId, IUserPanelStateProvider userPanelStateProvider)
        {
            if (userPanelStateProvider.LocalUserPanel == null) return false;
            return userPanelStateProvider.LocalUserPanel.CurrentRoomId == roomId;
        }
        

        /// <summary>
        /// Includes the local user's own panel when it is in the room; a null state collection
        /// gives an empty array.
        /// </summary>
        public IUserPanelState[] GetUserPanelsInRoom(uint roomId)
        {
            Debug.WriteLine("GetUserPanelsInRoom 392");
            if (_userPanelStateProvider.UserPanelStates == null)
            {
                return System.Array.Empty<IUserPanelState>();
            }

            return _userPanelStateProvider.UserPanelStates.Where(userPanels => userPanels.Value.CurrentRoomId == roomId)
                .Select(userPanels => userPanels.Value).ToArray();
        }

        /// <summary>
        /// Requires both ownership by the current user and the Home type; another user's Home room
        /// gives false.
        /// </summary>
        public bool IsLocalUsersHomeroom(JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit)
        {
            return roomBit.userId == Context.User.userId && roomBit.data.Type == RoomBitModel.RoomType.Home;
        }

        public bool IsLocalUsersHomeroom(uint roomBitId)
        {
            Debug.WriteLine("IsLocalUsersHomeroom 411");
            var queryResult = _persistentDataStore.BitCache.GetBitsByIds(new[] { roomBitId });

            if (!queryResult.TryGetValue(roomBitId, out var bit))
            {
                _logger.Error("Unrecognized roomBitId");
                return false;
            }

            if (bit is not JalroLix.AbsurdServer.Bit<RoomBitModel> roomBit)
            {
                _logger.Error("BitId is not a RoomBit");
                return false;
            }

            return IsLocalUsersHomeroom(roomBit);
        }
        

        /// <summary>
        /// Returns the first Home room owned by id, or null when the user has none.
        /// </summary>
        public JalroLix.AbsurdServer.Bit<RoomBitModel> GetHomeroomOrDefaultForUser(uint id)
        {
            Debug.WriteLine("GetHomeroomOrDefaultForUser 430");
            return _persistentDataStore.BitCache.GetBits<RoomBitModel>().FirstOrDefault(roomBit =>
                roomBit.userId == id && roomBit.data.Type == RoomBitModel.RoomType.Home);
        }

        public JalroLix.AbsurdServer.Bit<RoomBitModel> GetLocalUserHomeroomOrDefault()
        {
            return GetHomeroomOrDefaultForUser(Context.User.userId);
        }

        /// <summary>
        /// Scans only room bits, so an id belonging to a bit that is not a room also gives null.
        /// </summary>
        public JalroLix.AbsurdServer.Bit<RoomBitModel> GetRoomByIDOrDefault(uint id)
        {
            Debug.WriteLine("GetRoomByIDOrDefault 444");
            return _persistentDataStore.BitCache.GetBits<RoomBitModel>().FirstOrDefault(roomBit =>
                roomBit.bitId == id);
        }
        
        /// <summary>
        /// Falls back from the local home room to the first Lobby, and to null when neither exists.
        /// </summary>
        public JalroLix.AbsurdServer.Bit<RoomBitModel> GetLocalUserHomeroomOrLobby()
        {
            Debug.WriteLine("GetLocalUserHomeroomOrLobby 452");
            var homeroomBit = GetLocalUserHomeroomOrDefault();

            if (homeroomBit != null) return homeroomBit;
            Debug.WriteLine(homeroomBit);

            return _persistentDataStore.BitCache.GetBits<RoomBitModel>()
                .FirstOrDefault(roomBit => roomBit.data.Type == RoomBitModel.RoomType.Lobby);
        }

        public bool LocalUserHasHomeRoom()
        {
            return GetLocalUserHomeroomOrDefault() != null;
        }
    
        public void ReturnLocalUserHome()
        {
            var roomBit = GetLocalUserHomeroomOrLobby();
            var userPanel = _userPanelStateProvider.LocalUserPanel;
            // Skips the set when already there, so no change is raised needlessly; with neither a
            // home room nor a lobby there is nowhere to go.
            if (roomBit != null && userPanel.CurrentRoomId != roomBit.bitId)
            {
                userPanel.SetCurrentRoomIdTo(roomBit.bitId);
            }
        }
    }
}
