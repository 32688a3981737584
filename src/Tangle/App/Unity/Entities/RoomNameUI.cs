/*
 * Shows a room's name and home icons, shows a hover overlay by CanvasGroup alpha, and raises
 * Clicked on a pointer click. Start applies the current type and name, then subscribes to changes.
 * OnDestroy unsubscribes and drops the bit, so a second call does nothing.
 */
using System;
using TMPro;
using Unity.Services.RemoteConfig;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using JalroLix.AbsurdServer;
using ITangleLogger = Tangle.ITangleLogger;

namespace Tangle.App.Unity.Entities
{
	public class RoomNameUI : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		[SerializeField] private GameObject[] homeIcon;
		[SerializeField] private TMP_Text roomLabel;
		[SerializeField] private CanvasGroup hoverUI;
		private Bit<RoomBitModel> _roomBit;
		public event Action Clicked;

		private ITangleLogger _logger;

		[Inject]
		public void Construct(Bit<RoomBitModel> roomBit, ITangleLogger logger)
		{
			_roomBit = roomBit;
			_logger = logger;
		}

		public void Start()
		{
			hoverUI.alpha = 0;
			// The handlers ignore the previous values, so Public and null here only fill the
			// parameters.
			OnRoomTypeChanged(_roomBit.data, RoomBitModel.RoomType.Public, _roomBit.data.Type);
			OnRoomNameChanged(_roomBit.data, null, _roomBit.data.Name);
			_roomBit.data.RoomTypeChanged += OnRoomTypeChanged;
			_roomBit.data.NameChanged += OnRoomNameChanged;
		}

		public void OnDestroy()
		{
			if (_roomBit is not null)
			{
				_roomBit.data.RoomTypeChanged -= OnRoomTypeChanged;
				_roomBit.data.NameChanged -= OnRoomNameChanged;
				_roomBit = null;
			}
		}

		private void OnDisable()
		{
			hoverUI.alpha = 0;
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			hoverUI.alpha = 1;
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			hoverUI.alpha = 0;
		}
		
		public void OnPointerClick(PointerEventData eventData)
		{
			Clicked?.Invoke();
		}
		
		private void OnRoomTypeChanged(RoomBitModel model, RoomBitModel.RoomType previousType, RoomBitModel.RoomType type)
		{
			try
			{
				foreach (GameObject icon in homeIcon)
				{
					// Every home icon is on only for Home rooms and off for all other types.
					icon.SetActive(type == RoomBitModel.RoomType.Home);
				}
			}
			catch (Exception ex)
			{
				_logger.Exception(ex);
			}
		}
		private void OnRoomNameChanged(RoomBitModel model, string previousName, string roomName)
		{
			try
			{
				roomLabel.text = roomName;
			}
			catch (Exception ex)
			{
				_logger.Exception(ex);
			}
		}
	}
}
