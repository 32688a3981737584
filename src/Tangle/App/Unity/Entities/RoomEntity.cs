/*
 * Turns a room bit into a scene entity. Construct builds position, move, select and delete
 * behaviours from base-class factories, mirrors the room's color onto images and style, and picks
 * frame objects by room type. Selection follows the room editor: starting an edit selects the
 * room, which takes input focus, and ending it deselects. Lobby rooms also hide or show their door
 * as the local user enters or leaves. The position is created uninitialized, so Initialize must be
 * awaited, and OnDisposed undoes the subscriptions made in Construct.
 */
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using JalroLix.Style;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using Tangle.App.Input;
using Tangle.App.Telemetry;
using Tangle.Unity;
using Tangle.UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using ITangleLogger = Tangle.ITangleLogger;

namespace Tangle.App.Unity.Entities
{
	public class RoomEntity : BitEntity<RoomBitModel>, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private RoomEdit roomEdit;
		[SerializeField] private RoomDoorUI roomDoorUI;
		[SerializeField] private GameObject[] selectTargets;
		[SerializeField] private Image[] colorTargets;
		[SerializeField] private StyleComponent styleComponent;
		/// <summary>
		/// Read from the bit on each access, so they always match the current data.
		/// </summary>
		private RoomBitModel.RoomState RoomState => Bit.data.State;
		private RoomBitModel.RoomType RoomType => Bit.data.Type;

		[Header("Hover Outline")] 
		[SerializeField] private GameObject lobbyHoverOutline = default;
		[SerializeField] private GameObject roomHoverOutline = default;
		[SerializeField] private GameObject hoverOutlineParent = default;
		
		[Header("Room Frames")] 
		[SerializeField] private GameObject publicRoomOpenFrame = default;
		[SerializeField] private GameObject publicRoomClosedFrame = default;
		[SerializeField] private GameObject homeRoomOpenFrame = default;
		[SerializeField] private GameObject homeRoomClosedFrame = default;
		[SerializeField] private GameObject lobbyRoomOpenFrame = default;
		[SerializeField] private GameObject lobbyRoomClosedFrame = default;
		private GameObject _roomOpenFrame;
		private GameObject _roomClosedFrame;

		private RealtimePosition _positionable;
		private IMovable _movable;
		private ISelectable _selectable;
		private IDeletable _deletable;
		private ISizable _sizable;

		public override IPositionable Positionable => _positionable;
		public override IMovable Movable => _movable;
		/// <summary>
		/// Selectable only while the room is being edited; otherwise callers see null.
		/// </summary>
		public override ISelectable Selectable => roomEdit.IsEditing ? _selectable : null;
		/// <summary>
		/// The lobby can never be deleted, and neither can a room holding any user panel. Two users
		/// give null, and zero users give the deletable.
		/// </summary>
		public override IDeletable Deletable
		{
			get
			{
				if (Bit.data.Type == RoomBitModel.RoomType.Lobby)
					return null;

				int usersInRoom = _roomOps.GetUserPanelsInRoom(Bit.bitId).Length;
				return usersInRoom != 0 ? null : _deletable;
			}
		}
		public override ISizable Sizable => null;
		/// <summary>
		/// True when the local user's current room id equals this bit's id.
		/// </summary>
		public bool IsLocalUserHere => Bit.bitId == _localUserPanel.CurrentRoomId;

		private Task _updatedBits;
		private IUserPanelStateProvider _userPanels;
		private ILocalUserPanelState _localUserPanel;
		private RoomOperations _roomOps;
		private ITangleLogger _logger;
		public event Action DeleteRequested;

		[Inject]
		private void Construct(IUserPanelStateProvider userPanels, RoomOperations roomOps, ITangleLogger logger)
		{
			_logger = logger;
			_roomOps = roomOps;
			_userPanels = userPanels;
			_localUserPanel = _userPanels.LocalUserPanel;
			// Names the GameObject by room name and bit id, for example "Room[Cafe]_12".
			name = $"Room[{Bit.data.Name}]_{Bit.bitId}";
			_positionable = CreateUninitializedDefaultPositionable(Bit.data);
			BindPosition(Bit.data, _positionable);
			_movable = CreateDefaultMovable(_positionable);
			_selectable = CreateDefaultSelectable(selectTargets);
			_selectable.OnDeselected += OnDeselected;
			_selectable.OnSelected += OnSelected;
			_deletable = CreateDefaultDeletable();

			Bit.data.ColorChanged += HandleRemoteColorChanged;
			// Applies the current color at once. The previous color passed in is a zero Float4,
			// which the handler ignores.
			HandleRemoteColorChanged(Bit.data, new Float4(), Bit.data.Color);
			SetRoomFrame(RoomType, RoomState);
			roomEdit.EditBegan += _selectable.Select;
			roomEdit.EditEnded += _selectable.Deselect;
			
			// Only the lobby follows the local user's room changes, because only its door's
			// visibility depends on them.
			if (RoomType == RoomBitModel.RoomType.Lobby)
			{
				_localUserPanel.CurrentRoomIdChanged += UpdateLobbyDoor;
			}
		}
		
		//The door should hide when in the room, and appear when not in the room.
		private void UpdateLobbyDoor(IUserPanelState userPanelState, uint oldRoomID, uint newRoomID)
		{
			// Hides the door when the local user is inside and shows it otherwise.
			roomDoorUI.UpdateDoorVisibility(IsLocalUserHere);
		}
		
		public override async UniTask Initialize(CancellationToken cancellationToken)
		{
			await _positionable.Initialize(cancellationToken);
		}


		protected override void OnDisposed()
		{
			// Releases input focus before the selection handlers are removed. FocusManger is
			// null-checked in OnDeselected.
			OnDeselected();
			
			if (_selectable != null)
			{
				_selectable.OnDeselected -= OnDeselected;
				_selectable.OnSelected -= OnSelected;
			}

			Bit.data.ColorChanged -= HandleRemoteColorChanged;
			_userPanels = null;

			if (_positionable != null)
			{
				UnBindPosition(Bit.data, _positionable);
				_positionable.Dispose();
			}

			hoverOutlineParent.SetActive(false);

			// Mirrors the lobby-only subscription made in Construct.
			if (RoomType == RoomBitModel.RoomType.Lobby && _localUserPanel is not null)
			{
				_localUserPanel.CurrentRoomIdChanged -= UpdateLobbyDoor;
				_localUserPanel = null;
			}

			//It's possible for destroy to be called without an instance being present. Why is it getting added an extra
			//time on launch?! 
			if (roomEdit)
			{
				// The Unity boolean check on roomEdit skips these removals when the editor object
				// is missing or destroyed.
				roomEdit.EditBegan -= _selectable.Select;
				roomEdit.EditEnded -= _selectable.Deselect;
			}

			base.OnDisposed();
		}

		private void OnSelected()
		{
			// Takes input focus for this entity, then hands it to the room editor.
			FocusManger.GetInputFocus(this);
			roomEdit.BindRoomFocusable(this);
		}

		private void OnDeselected()
		{
			FocusManger?.ReleaseInputFocus(this);
		}

		/// <summary>
		/// Picks the nearest design-system color for the style's lowercase format and copies the
		/// raw color onto each image, keeping that image's own alpha. An image at alpha 0.5 stays
		/// at 0.5 with the new RGB. Null images are skipped.
		/// </summary>
		private void HandleRemoteColorChanged(RoomBitModel roomBitModel, Float4 previousColor, Float4 newColor)
		{
			try
			{
				Color color = newColor.AsColor();
				DesignSystemColor designColor = DesignSystemColorUtility.GetDesignColor(color, styleComponent.Style);
				styleComponent.CustomFormat = designColor.ToString().ToLower();

				foreach (Image target in colorTargets)
				{
					if (target == null)
						continue;

					float originalAlpha = target.color.a;
					color.a = originalAlpha;
					target.color = color;
				}
			}
			catch (Exception ex)
			{
				_logger.Exception(ex);
			}
		}

		/// <summary>
		/// The hover outline depends only on whether the room is a lobby. The open and closed frame
		/// pair is chosen by type (lobby, public or home), then both are activated.
		/// </summary>
		private void SetRoomFrame(RoomBitModel.RoomType roomType, RoomBitModel.RoomState roomState)
		{
			lobbyHoverOutline.SetActive(roomType == RoomBitModel.RoomType.Lobby);
			roomHoverOutline.SetActive(roomType != RoomBitModel.RoomType.Lobby);
			publicRoomOpenFrame.SetActive(false);
			switch (roomType)
			{
				case RoomBitModel.RoomType.Lobby:
					_roomOpenFrame = lobbyRoomOpenFrame;
					_roomClosedFrame = lobbyRoomClosedFrame;
					break;
				case RoomBitModel.RoomType.Public:
					_roomOpenFrame = publicRoomOpenFrame;
					_roomClosedFrame = publicRoomClosedFrame;
					break;
				case RoomBitModel.RoomType.Home:
					_roomOpenFrame = homeRoomOpenFrame;
					_roomClosedFrame = homeRoomClosedFrame;
					break;
			}

			_roomClosedFrame.SetActive(true);
			_roomOpenFrame.SetActive(true);
		}

		/// <summary>
		/// Clears the hover outline so it does not stay visible once the entity comes back.
		/// </summary>
		private void OnDisable()
		{
			hoverOutlineParent.SetActive(false);
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// Editing suppresses the hover outline; exit always hides it.
			if (!roomEdit.IsEditing)
				hoverOutlineParent.SetActive(true);
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			hoverOutlineParent.SetActive(false);
		}

		public void RaiseRequestToDeleteEvent() => DeleteRequested?.SafeInvoke(_logger.Error);
	}
}
