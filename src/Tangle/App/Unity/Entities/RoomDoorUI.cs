/*
 * Shows one room's door button and keeps its icon and frames in step with the open or closed state
 * held in the room bit's data. Clicking toggles the state when the local user is in the room, or
 * else tries to join, which may begin a knock that shows a knock animation until an answer comes.
 * A pending local toggle is tracked by a cancellation source that blocks overlapping toggles and
 * is cancelled when any state change arrives. The keyboard shortcut is subscribed only while focus
 * suits it, and the tooltip text is recomputed every frame while it is shown.
 */
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using System;
using System.Threading;
using Tangle.App.Input;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;
using ITangleLogger = Tangle.ITangleLogger;

namespace Tangle.App.Unity.Entities
{
	public class RoomDoorUI : MonoBehaviour, ITooltipTarget
	{
		[SerializeField] private Button button;
		[SerializeField] private CanvasGroup buttonCanvasGroup;
		[SerializeField] private Animator doorCloseDelayAnimator;
		[SerializeField] private GameObject doorKnockAnimator;
		[SerializeField] private CanvasGroup[] doorCanvasGroups;
		/// <summary>
		/// Animator parameter ids are hashed once, so SetBool and SetInteger calls avoid a string
		/// lookup each time.
		/// </summary>
		private static readonly int IsDelayingHash = Animator.StringToHash("isDelaying");
		private static readonly int TargetDoorStateHash = Animator.StringToHash("targetDoorState");

		[Header("Room State Frames")]
		[SerializeField] private GameObject roomOpenRoot = default;
		[SerializeField] private GameObject roomClosedRoot = default;
		
		[Header("Tooltips")]
		[SerializeField] private LocalizedString openDoorTooltip = default;
		[SerializeField] private LocalizedString closeDoorTooltip = default;
		[SerializeField] private UnityEngine.InputSystem.InputActionReference toggleDoorShortcut;
		[SerializeField] private LocalizedString joinRoomTooltip = default;
		[SerializeField] private LocalizedString knockTooltip = default;
		private ITangleLogger _logger;
		private ITangleActions _tangleActions;
		private LocalizedString _currentTooltip;
		
		/// <summary>
		/// Non-null only while a local toggle is waiting on the server. TryLocalToggleRoomState
		/// returns early while it is set, and OnRoomStateChanged cancels and clears it.
		/// </summary>
		private CancellationTokenSource _localToggleCancellationSource;

		private Bit<RoomBitModel> _roomBit;
		private RoomOperations _roomOps;
		private IFocusable _sessionFocusable;
		private IFocusManager _focusManager;

		/// <summary>
		/// Start reads _roomBit, so this injection must run before Start. The shortcut handler is
		/// not attached here; it waits for the first focus change.
		/// </summary>
		[Inject]
		public void Construct(Bit<RoomBitModel> roomBit, RoomOperations roomOps, SessionFocusable sessionFocusable, IInputSystem inputSystem, IFocusManager focusManager, ITangleLogger logger)
		{
			_logger = logger;
			_roomOps = roomOps;
			_roomBit = roomBit;
			_sessionFocusable = sessionFocusable;
			_focusManager = focusManager;
			_focusManager.CurrentFocusChanged += FocusManagerOnCurrentFocusChanged;
			_tangleActions = inputSystem.TangleActions;
			_roomBit.data.RoomStateChanged += OnRoomStateChanged;
		}

		private void Start()
		{
			// Falls back to a Button on the same GameObject and throws if there is none, because
			// the click loop below needs one.
			if (button == null)
			{
				button = GetComponent<Button>();
				if (button == null)
				{
					throw new NullReferenceException("Button missing on the RoomDoorUI prefab");
				}
			}

			// withDelay is false, so the icon jumps straight to the current state with no delay
			// animation.
			AnimateIconToDoorState(_roomBit.data.State, false);

			// ForEachAwaitAsync awaits each HandleButtonClick before taking the next click, so
			// clicks are handled one at a time. The destroy token ends the loop.
			button.onClick
				.OnInvokeAsAsyncEnumerable(this.GetCancellationTokenOnDestroy())
				.ForEachAwaitAsync(
					async _ =>
					{
						await HandleButtonClick();
					})
				.Forget();

			roomOpenRoot.SetActive(_roomBit.data.State == RoomBitModel.RoomState.Open);
			roomClosedRoot.SetActive(_roomBit.data.State == RoomBitModel.RoomState.Closed);
		}

		private void OnDestroy()
		{
			_roomBit.data.RoomStateChanged -= OnRoomStateChanged;
			// Removing a handler that was never added does nothing, so this is harmless when the
			// shortcut was never attached.
			_tangleActions.Session.ToggleDoorState.Performed -= HandleToggleDoorShortcutPerformed;
			if (_focusManager is not null)
			{
				_focusManager.CurrentFocusChanged -= FocusManagerOnCurrentFocusChanged;
			}
				
		}

		/// <summary>
		/// Rebuilds the shortcut subscription on every focus change: remove it first, then add it
		/// only if focus is on session input, an Entity, or a FocusableBehaviour carrying
		/// SessionDirectoryUISpawner. A FocusableBehaviour without that spawner leaves the shortcut
		/// off even when session input is focused.
		/// </summary>
		private void FocusManagerOnCurrentFocusChanged()
		{
			if (_tangleActions == null)
				return;
			//Add listener and remove to ensure only one instance is added
			_tangleActions.Session.ToggleDoorState.Performed -= HandleToggleDoorShortcutPerformed;
			if (!_sessionFocusable.IsInputFocused && _focusManager.CurrentFocusable is not Entity && _focusManager.CurrentFocusable is not FocusableBehaviour)
				return;
			if (_focusManager.CurrentFocusable is FocusableBehaviour focusableBehaviour)
			{
				if (!focusableBehaviour.gameObject.GetComponent<SessionDirectoryUISpawner>())
					return;
			}

			_tangleActions.Session.ToggleDoorState.Performed += HandleToggleDoorShortcutPerformed;
		}

		private async UniTask HandleButtonClick()
		{
			// Inside the room the click toggles the door, except in the lobby, where a click does
			// nothing.
			if (_roomOps.IsLocalUserInRoom(_roomBit.bitId))
			{
				if (_roomBit.data.Type != RoomBitModel.RoomType.Lobby)
				{
					TryLocalToggleRoomState();
				}
			}
			else
			{
				try
				{
					// TryJoinRoom is tied to this object's destroy token. An
					// OperationCanceledException from it, or from the knock await, is swallowed by
					// the empty catch below.
					RoomOperations.TryJoinRoomResult joinRoomResult = _roomOps.TryJoinRoom(_roomBit.bitId, this.GetCancellationTokenOnDestroy());
					// KnockRequestBegan means a knock was sent; the knock animation replaces the button
					// until the response arrives.
					if (joinRoomResult.resultCode == RoomOperations.TryJoinRoomResult.ResultCode.KnockRequestBegan)
					{
						doorKnockAnimator.SetActive(true);
						buttonCanvasGroup.alpha = 0f;

						// While the knock is pending, the button is invisible and the knock
						// animation stands in its place. Both are restored after any of the three
						// responses.
						KnockResponse knockResponse = await joinRoomResult.knockRequestProcess.KnockTask;
						switch (knockResponse.responseType)
						{
							case KnockResponse.ResponseType.EntryApproved:
								Debug.Log("Entry approved!");
								//Force into room, no knock second phase
								_roomOps.SudoJoinRoom(_roomBit.bitId);
								break;
							case KnockResponse.ResponseType.EntryDenied:
								Debug.Log("Entry denied!");
								break;
							case KnockResponse.ResponseType.TimedOut:
								Debug.Log("Knock timed out!");
								break;
						}

						doorKnockAnimator.SetActive(false);
						buttonCanvasGroup.alpha = 1f;
					}

					// Disposed whether or not a knock took place, as long as nothing threw.
					joinRoomResult.Dispose();
				}
				catch (OperationCanceledException)
				{
				}
			}
		}



		/// <summary>
		/// Sets the animator target and the frames straight from newState. isDelaying is left as it
		/// is; TryLocalToggleRoomState clears it when its own request ends.
		/// </summary>
		private void OnRoomStateChanged(RoomBitModel roomBitModel, RoomBitModel.RoomState previousState,
			RoomBitModel.RoomState newState)
		{
			try
			{
				//Door state changed somehow, cancel any local states that we're expecting to win
				if (_localToggleCancellationSource != null)
				{
					_localToggleCancellationSource.Cancel();
					_localToggleCancellationSource.Dispose();
					_localToggleCancellationSource = null;
				}

				doorCloseDelayAnimator.SetInteger(TargetDoorStateHash, (int)newState);
				roomOpenRoot.SetActive(newState == RoomBitModel.RoomState.Open);
				roomClosedRoot.SetActive(newState == RoomBitModel.RoomState.Closed);
			}
			catch (Exception ex)
			{
				_logger.Exception(ex);
			}
		}

		/// <summary>
		/// async void, so HandleButtonClick does not await it. The click loop moves on as soon as
		/// the request has started.
		/// </summary>
		private async void TryLocalToggleRoomState()
		{
			if (_localToggleCancellationSource != null)
				return;

			_localToggleCancellationSource = new CancellationTokenSource();
			button.interactable = false;
			doorCloseDelayAnimator.SetBool(IsDelayingHash, true);
			// The target is the opposite of the current state: Open gives Closed, and any other
			// state gives Open.
			RoomBitModel.RoomState targetState = _roomBit.data.State == RoomBitModel.RoomState.Open
				? RoomBitModel.RoomState.Closed
				: RoomBitModel.RoomState.Open;
			RoomOperations.RoomStateChangeResult doorCloseResult =
				await _roomOps.TryChangeRoomState(_roomBit, targetState, this.GetCancellationTokenOnDestroy());
			// Unity objects compare equal to null once destroyed, which can happen during the
			// await above, so each one is checked before use.
			if (doorCloseDelayAnimator != null)
				doorCloseDelayAnimator.SetBool(IsDelayingHash, false);
			if (button != null)
				button.interactable = true;

			//If failed, we'll reset the UI, while inside the delay window, to cancel any player input change
			if (doorCloseResult != RoomOperations.RoomStateChangeResult.Success)
			{
				// On failure the icon snaps back to the state the bit still holds, undoing the
				// toggle the user saw.
				AnimateIconToDoorState(_roomBit.data.State, false);
			}

			// Hands the field by reference to CancellationTokenSourceUtility.Release, ending this
			// toggle's hold on the source that gates the early return above.
			CancellationTokenSourceUtility.Release(ref _localToggleCancellationSource);
		}


		/// <summary>
		/// If the animator's GameObject is inactive, logs an error with that object as context and
		/// sets nothing. Otherwise withDelay drives isDelaying and doorState becomes the integer
		/// target.
		/// </summary>
		private void AnimateIconToDoorState(RoomBitModel.RoomState doorState, bool withDelay)
		{
			if (!doorCloseDelayAnimator.gameObject.activeInHierarchy)
			{
				Debug.LogError(
					"Trying to set values on an animation that doesn't have a controller, or is deactivated. unpossible",
					doorCloseDelayAnimator.gameObject);
				return;
			}

			doorCloseDelayAnimator.SetBool(IsDelayingHash, withDelay);
			doorCloseDelayAnimator.SetInteger(TargetDoorStateHash, (int)doorState);
		}

		private void HandleToggleDoorShortcutPerformed()
		{
			try
			{
				// The shortcut works only for the local user's own room. Unlike the click path, it
				// does not check for the lobby type.
				if (!_roomOps.IsLocalUserInRoom(_roomBit.bitId))
				{
					return;
				}

				TryLocalToggleRoomState();
			}
			catch (Exception e)
			{
				_logger.Exception(e);
			}
		}

		/// <summary>
		/// Recomputes the text each frame until the token is cancelled. In the room, Open shows the
		/// close tooltip and any other state the open tooltip, both with the shortcut's key.
		/// Outside the room, Open shows join and any other state shows knock.
		/// </summary>
		public async UniTaskVoid UpdateTooltipData(TooltipData tooltipData, CancellationToken tooltipTargetChangedCancellation)
		{
			do
			{
				var doorState = _roomBit.data.State;
				if (_roomOps.IsLocalUserInRoom(_roomBit.bitId))
				{
					//Read the binding off the input action. Because an action on its own can have multiple bindings;
					//the first one is typically a composite vector which contains separate actions for each direction. 
					//Add a plus between modifier key and the binding key 
					_currentTooltip = doorState == RoomBitModel.RoomState.Open
						? closeDoorTooltip
						: openDoorTooltip;

					string keybindingString = toggleDoorShortcut.action.GetFirstBindingDisplayString();
					//Add a plus before the letter for composite shortcut buttons
					if (toggleDoorShortcut.action.bindings[0].isComposite)
					{
						// A composite binding is shown with a space between parts. For example,
						// "Ctrl D" has its space at index 4, and inserting " +" there gives "Ctrl
						// + D".
						var index = keybindingString.IndexOf(" ");
						keybindingString = keybindingString.Insert(index, " +");
					}

					TooltipContentUtility.FormatShortcutString(ref keybindingString);
					tooltipData.Text = _currentTooltip.GetLocalizedString(keybindingString);
				}
				else
				{
					_currentTooltip = doorState == RoomBitModel.RoomState.Open ? joinRoomTooltip : knockTooltip;
					tooltipData.Text = _currentTooltip.GetLocalizedString();
				}

				await UniTask.NextFrame(tooltipTargetChangedCancellation);
			} while (!tooltipTargetChangedCancellation.IsCancellationRequested);
		}

		/// <summary>
		/// true sets alpha to 0 and turns off interaction and raycasts on every door group; false
		/// restores all three.
		/// </summary>
		public void UpdateDoorVisibility(bool hideDoor)
		{
			foreach (CanvasGroup canvasGroup in doorCanvasGroups)
			{
				canvasGroup.alpha = hideDoor ? 0f : 1f;
				canvasGroup.interactable = !hideDoor;
				canvasGroup.blocksRaycasts = !hideDoor;
			}
		}
	}
}
