/*
 * Connects the session input actions (home, raise fingies, user status popup, airhorn, confetti,
 * paste link) to their effects, but only while focus allows it. The constructor only subscribes to
 * focus changes. Each focus change first removes all six handlers and then re-adds them if the
 * focus check passes, so handlers are never attached twice and none are active before the first
 * focus change. The handlers send realtime messages, update the local panel or preferences, or
 * spawn a link object from the clipboard. Dispose releases the cancellation source and detaches
 * everything.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using Tangle.App.Input;
using Tangle.App.Preferences;
using Tangle.Messaging;
using Tangle.Unity;
using UnityEngine;
using Input = UnityEngine.Input;

namespace Tangle.App.Unity
{
    public class SessionShortcutHandler : IDisposable
    {
        private readonly Session _session;
        private readonly ITangleActions _tangleActions;
        private readonly IUserPanelStateProvider _userPanels;
        private readonly RoomOperations _roomOps;
        private readonly IPreferencesProvider _preferences;
        private readonly IMessageProvider _messageProvider;
        private readonly SmartUrlFactory _smartUrlFactory;
        private readonly ImageFactory _imageFactory;
        private readonly IFocusManager _focusManager;
        private readonly IFocusable _sessionFocusable;
        private readonly ITangleLogger _logger;
        
        /// <summary>
        /// Each paste operation links its own token to this source, and Dispose releases it.
        /// </summary>
        private CancellationTokenSource _disposeCts = new CancellationTokenSource();

        private ILocalUserPanelState LocalUserPanel => _userPanels.LocalUserPanel;

        private Float2 CurrentLocalMousePosition
        {
            get
            {
                Camera mainCamera = Camera.main;
                // This throws instead of returning a default because no world position exists
                // without a camera. The exception leaves the airhorn or confetti handler before
                // any message is sent.
                if (mainCamera == null) throw new ApplicationException("Main camera == null during SessionShortcutHandler.CurrentLocalMousePosition property get. This should never be the case and is indicative of a larger problem.");
                // The mouse is converted from screen to world space, and only x and y are kept as
                // the effect position.
                Vector3 mw = mainCamera.ScreenToWorldPoint(UnityEngine.Input.mousePosition);
                return new Float2(mw.x, mw.y);
            }
        }        

        public SessionShortcutHandler(Session session, IUserPanelStateProvider userPanels, RoomOperations roomOps, IInputSystem inputSystem, IPreferencesProvider preferencesProvider,
            IMessageProvider messageProvider, SmartUrlFactory smartUrlFactory, IFocusManager focusManager, SessionFocusable focusable, ImageFactory imageFactory, ITangleLogger logger)
        {
            _session = session;
            _userPanels = userPanels;
            _roomOps = roomOps;
            _preferences = preferencesProvider;
            _messageProvider = messageProvider;
            _smartUrlFactory = smartUrlFactory;
            _imageFactory = imageFactory;
            _focusManager = focusManager;
            _sessionFocusable = focusable;
            // The action set is captured once, so subscribing and unsubscribing always target the
            // same instance.
            _tangleActions = inputSystem.TangleActions;
            _logger = logger;

            // Shortcuts stay unbound until this event first fires.
            _focusManager.CurrentFocusChanged += OnCurrentFocusChanged;
        }

        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _disposeCts);
            // This mirrors the detachment at the start of OnCurrentFocusChanged, covering
            // whichever handlers the last focus change left attached.
            if(_tangleActions is not null) {
                ITangleSessionActions tangleSessionActions = _tangleActions.Session;
                tangleSessionActions.Home.Performed -= HandleHomeShortcutPerformed;
                tangleSessionActions.RaiseFingies.Performed -= HandleFingieShortcutPerformed;
                tangleSessionActions.SetUserStatus.Performed -= HandleUserStatusShortcutPerformed;
                tangleSessionActions.Airhorn.Performed -= HandleAirhornShortcutPerformed;
                tangleSessionActions.Confetti.Performed -= HandleConfettiShortcutPerformed;
                tangleSessionActions.PasteLink.Performed -= HandlePasteLinkShortcutPerformed;
            }
            if (_focusManager is not null && _sessionFocusable is not null) _focusManager.CurrentFocusChanged -= OnCurrentFocusChanged;
        }

        private void OnCurrentFocusChanged()
        {
            if (_tangleActions is null) return;
            ITangleSessionActions tangleSessionActions = _tangleActions.Session;
            // Detaching all six first means repeated focus events never stack duplicate handlers.
            tangleSessionActions.Home.Performed -= HandleHomeShortcutPerformed;
            tangleSessionActions.RaiseFingies.Performed -= HandleFingieShortcutPerformed;
            tangleSessionActions.SetUserStatus.Performed -= HandleUserStatusShortcutPerformed;
            tangleSessionActions.Airhorn.Performed -= HandleAirhornShortcutPerformed;
            tangleSessionActions.Confetti.Performed -= HandleConfettiShortcutPerformed;
            tangleSessionActions.PasteLink.Performed -= HandlePasteLinkShortcutPerformed;
            // Shortcuts stay off unless session input is focused or the focused item is an Entity
            // or a FocusableBehaviour.
            if (!_sessionFocusable.IsInputFocused && _focusManager.CurrentFocusable is not Entity && _focusManager.CurrentFocusable is not FocusableBehaviour) return;
            
            // A FocusableBehaviour qualifies only when its GameObject has a
            // SessionDirectoryUISpawner. Any other FocusableBehaviour keeps the shortcuts off,
            // even with session input focused.
            if (_focusManager.CurrentFocusable is FocusableBehaviour focusableBehaviour && !focusableBehaviour.gameObject.GetComponent<SessionDirectoryUISpawner>()) return;

            tangleSessionActions.Home.Performed += HandleHomeShortcutPerformed;
            tangleSessionActions.RaiseFingies.Performed += HandleFingieShortcutPerformed;
            tangleSessionActions.SetUserStatus.Performed += HandleUserStatusShortcutPerformed;
            tangleSessionActions.Airhorn.Performed += HandleAirhornShortcutPerformed;
            tangleSessionActions.Confetti.Performed += HandleConfettiShortcutPerformed;
            tangleSessionActions.PasteLink.Performed += HandlePasteLinkShortcutPerformed;
        }

        private void HandleHomeShortcutPerformed()
        {
            _roomOps.ReturnLocalUserHome();
        }

        private void HandleFingieShortcutPerformed()
        {
            // The action's current float value is passed straight through, so the fingie state
            // follows the input value at the moment Performed fires.
            _userPanels.LocalUserPanel.SetFingieState(_tangleActions.Session.RaiseFingies.ReadValue<float>());
        }

        private void HandleUserStatusShortcutPerformed()
        {
            // The stored popup state is flipped: true becomes false and false becomes true.
            _preferences.UserStatusPopupState.SetValue(!_preferences.UserStatusPopupState.GetValue());
        }

        private void HandleAirhornShortcutPerformed()
        {
            // The local user's id fills both user fields, the position is the mouse in world
            // space, and the room is the local panel's current room.
            VFXData data = new VFXData(
                _session.Context.User.userId, 
                _session.Context.User.userId, 
                CurrentLocalMousePosition, 
                LocalUserPanel.CurrentRoomId);
            string jsonString = JsonConvert.SerializeObject(data);
            // The data is sent as JSON to every participant under the Airhorn type. The confetti
            // handler differs only in its message type.
            _messageProvider.SendMessageToAll(RealtimeMessageType.Airhorn, jsonString);
        }

        private void HandleConfettiShortcutPerformed()
        {
            VFXData data = new VFXData(
                _session.Context.User.userId, 
                _session.Context.User.userId, 
                CurrentLocalMousePosition, 
                LocalUserPanel.CurrentRoomId);
            string jsonString = JsonConvert.SerializeObject(data);
            _messageProvider.SendMessageToAll(RealtimeMessageType.Confetti, jsonString);
        }

        private async UniTaskVoid HandlePasteLinkShortcutPerformedAsync(CancellationToken cancellationToken)
        {
            using CancellationTokenSource cancelAfterSecondsCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The paste ends at whichever comes first, the handler's source being released or 10
            // seconds passing. The using statement disposes the linked source when the method
            // returns.
            cancelAfterSecondsCts.CancelAfter(TimeSpan.FromSeconds(10));
            
            String copiedString = GUIUtility.systemCopyBuffer;
            // Nothing happens for an empty clipboard or text that cannot be coerced to a Uri.
            // TryCreate still receives the raw clipboard string, not the parsed uri.
            if (string.IsNullOrEmpty(copiedString)) return;
            Uri uri = default;
            if (!Utilities.CoerceValueToUri(copiedString, ref uri)) return;
            // A ray from the main camera through the mouse, intersected with the z = 0 plane,
            // gives the spawn point in world space.
            Ray worldRay = RectTransformUtility.ScreenPointToRay(Camera.main, UnityEngine.Input.mousePosition);
            Plane zPlane = new Plane(Vector3.forward, Vector3.zero);
            // On a miss only a warning is logged, and the point at the returned enter distance is
            // still used.
            if (!zPlane.Raycast(worldRay, out float enter))
                _logger.Warning("Unusual raycast result within SessionShortcutHandler. Keep an eye out for unusual resultant behaviour.");
            Vector3 position = worldRay.GetPoint(enter);
            Vector2 resolution = Vector2.zero;
            // The link takes the color of the room returned for the local user, either the home
            // room or the lobby.
            Float4 roomColor = _roomOps.GetLocalUserHomeroomOrLobby().data.Color;
            await _smartUrlFactory.TryCreate(copiedString, resolution.AsFloat2(), null, default(Unfurl), position.AsFloat3(), roomColor, cancelAfterSecondsCts.Token);
        }

        private void HandlePasteLinkShortcutPerformed()
        {
            // Forget starts the UniTaskVoid without awaiting it, so the input callback returns at
            // once while the paste continues asynchronously.
            HandlePasteLinkShortcutPerformedAsync(_disposeCts.Token).Forget();
        }
    }
}
