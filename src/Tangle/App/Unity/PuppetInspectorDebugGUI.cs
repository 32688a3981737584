/*
 * Shows an IMGUI debug window for one puppet connection, where a tester can drive that puppet's
 * avatar, user panel, room door, realtime effects and knock flow. OpenFor replaces any earlier
 * window source with a new one linked to both the instance's dispose source and the caller's
 * token, then hands a per-frame callback to AsyncGUI.FromWindow. That callback calls close once
 * the puppet's session is not Connected, and otherwise calls OnGUI, which draws a close button, a
 * tab row and the chosen tab. The selected tab is a local in OpenFor, captured by the callback and
 * passed by ref, so it survives from frame to frame.
 */
using System;
using System.Linq;
using System.Threading;
using Cysharp.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using JalroLix.Tasks;
using OneOf;
using Tangle.PersistentData;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>Displays a Unity IMGUI window for puppet user actions. <br/>
    /// One window at a time. </summary>
    public class PuppetInspectorDebugGUI : IDisposable
    {
        /// <summary>
        /// Bold label style shared by every window. OnGUI builds it on first draw because GUI.skin
        /// can only be read from inside GUI code.
        /// </summary>
        private static GUIStyle HeaderStyle;

        /// <summary>
        /// Pool for the "Generate Status" button, which picks one entry at random on each click.
        /// </summary>
        private static readonly string[] RandomStatuses = new string[]
        {
            "Gee!",
            "Gosh!",
            "Golly!",
            "Gorsh!",
            "Brb",
            "This is a test",
            "lunch",
        };

        /// <summary>
        /// Unity screen y grows upward from the bottom, while IMGUI y grows downward from the top,
        /// so only y is flipped. For example, a mouse at y=100 on a 1080-high screen gives GUI
        /// y=980.
        /// </summary>
        private static Vector2 ScreenToGUIPoint(Vector2 screenPoint)
        {
            return new Vector2(screenPoint.x, Screen.height - screenPoint.y);
        }

        /// <summary>
        /// The app's own client, not the puppet's. Its user id is the first id in the heart event.
        /// </summary>
        private readonly Client _appClient;
        /// <summary>
        /// The app-side room and panel services let the Knock tab target the room the app's local
        /// user is in.
        /// </summary>
        private readonly RoomOperations _appRoomOps;
        private readonly IUserPanelStateProvider _appUserPanels;
        private readonly App.IAvatarCustomizationUI _appAvatarCustomizationUI;
        private readonly ITangleLogger _logger;

        /// <summary>
        /// Lives as long as the instance. Every window source is linked to it.
        /// </summary>
        private CancellationTokenSource _disposeCancellation;
        /// <summary>
        /// Replaced on every OpenFor, so only the most recent window holds a live token.
        /// </summary>
        private CancellationTokenSource _windowCancellation;



        public PuppetInspectorDebugGUI(Client appClient, RoomOperations appRoomOps, IUserPanelStateProvider appUserPanels,
            App.IAvatarCustomizationUI appAvatarCustomizationUI, ITangleLogger logger)
        {
            _appClient = appClient;
            _appRoomOps = appRoomOps;
            _appUserPanels = appUserPanels;
            _appAvatarCustomizationUI = appAvatarCustomizationUI;
            _logger = logger;
            _disposeCancellation = new CancellationTokenSource();
        }

        public void Dispose()
        {
            CancellationTokenSourceUtility.Release(ref _disposeCancellation);
        }


        public void OpenFor(Puppet puppet, CancellationToken cancellationToken)
        {
            // Release current window
            CancellationTokenSourceUtility.Release(ref _windowCancellation);
            // The linked source cancels when this object's dispose source is cancelled or when the
            // caller's token is cancelled.
            _windowCancellation = CancellationTokenSource.CreateLinkedTokenSource(_disposeCancellation.Token, cancellationToken);

            // Display
            int tabIndex = 0;
            // The IMGUI window id comes from the hash of the puppet's auth token, so different
            // puppets normally get distinct windows.
            var windowId = puppet.Client.Context.User.authToken.GetHashCode();
            // The window opens at the current mouse position with a fixed size of 380 by 480.
            var windowPosition = ScreenToGUIPoint(UnityEngine.Input.mousePosition);
            var windowRect = new Rect(windowPosition, new Vector2(380, 480));
            OneOf<MembershipProfile<MemberProfileData>, NotConnected> result
                = puppet.MemberProfiles.GetOrGenerateLocalMemberProfile(out var dataWasJustGenerated);
            // The profile supplies the window title. Without it, the error is logged and no window
            // is drawn.
            if (!result.TryPickT0(out var memberProfile, out NotConnected notConnectedIssue))
            {
                _logger.Error($"Not connect: {notConnectedIssue}");
                return;
            }

            // The lambda is the per-frame body. Forget drops the returned task instead of awaiting
            // it.
            AsyncGUI.FromWindow((close) =>
            {
                // Any state other than Connected closes the window before anything is drawn.
                if (puppet.Session.ConnectionState != SessionConnectionState.Connected)
                {
                    close();
                    return;
                }

                OnGUI(close, puppet, ref tabIndex, _windowCancellation.Token);
            }, windowId, windowRect, memberProfile.data.DisplayName, true, _windowCancellation.Token).Forget();

        }

        /// <summary>
        /// Draws one frame of the window. Tab buttons only change tabIndex, and the tab for the
        /// resulting index is drawn in the same pass.
        /// </summary>
        private void OnGUI(Action close, Puppet puppet, ref int tabIndex, CancellationToken cancellationToken)
        {
            // Static, so the style is built once and reused by all windows.
            if (HeaderStyle == null)
            {
                HeaderStyle = new GUIStyle(GUI.skin.label) { fontStyle = FontStyle.Bold };
            }

            // The profile is fetched every frame for the Avatar tab. If the directory is not
            // connected, only a warning is logged, and drawing goes on with the profile left at
            // its default value.
            OneOf<MembershipProfile<MemberProfileData>, NotConnected> mpResult
                = puppet.MemberProfiles.GetOrGenerateLocalMemberProfile(out var dataWasJustGenerated);
            if (!mpResult.TryPickT0(out var profile, out var notConnectIssue))
            {
                _logger.Warning("MemberProfileDirectory is not connected");
            }

            // Close button
            using (var horizontalScope = new GUILayout.HorizontalScope())
            {
                GUILayout.FlexibleSpace();
                if (GUILayout.Button("X")) close.Invoke();
            }

            // Tabs
            using (var horizontalScope = new GUILayout.HorizontalScope())
            {
                // Indices 0 to 4 map, in order, to the draw calls below. Any other value would
                // draw no tab.
                if (GUILayout.Button("Avatar")) tabIndex = 0;
                if (GUILayout.Button("Panel")) tabIndex = 1;
                if (GUILayout.Button("Room")) tabIndex = 2;
                if (GUILayout.Button("Events")) tabIndex = 3;
                if (GUILayout.Button("Knock")) tabIndex = 4;
            }
            // Draw GUI
            if (tabIndex == 0) DrawAvatarGUI(puppet, profile, cancellationToken);
            if (tabIndex == 1) DrawUserPanelGUI(puppet);
            if (tabIndex == 2) DrawRoomGUI(puppet, cancellationToken);
            if (tabIndex == 3) DrawEventsGUI(puppet);
            if (tabIndex == 4) DrawKnockGUI(puppet, cancellationToken);
        }

        /// <summary>
        /// Each slider reads the current value and writes it back every frame, even without input.
        /// The eye slider shows only X and writes the same value to both eyes, so a state of (0.3,
        /// 0.8) becomes (0.3, 0.3) on the first frame this tab is drawn.
        /// </summary>
        private void DrawAvatarGUI(Puppet puppet, MembershipProfile<MemberProfileData> memberProfile,
            CancellationToken cancellationToken)
        {
            GUILayout.Label("Avatar", HeaderStyle);
            var avatarState = puppet.Avatars.LocalAvatarState;
            // Mouth openness
            GUILayout.Label("Mouth Openness");
            avatarState.SetMouthOpenness(GUILayout.HorizontalSlider(avatarState.MouthOpenness, 0f, 1f));
            // Eye openness
            GUILayout.Label("Eye Openness");
            var eyeOpenness = GUILayout.HorizontalSlider(avatarState.EyeOpenness.X, 0f, 1f);
            avatarState.SetEyeOpenness(new Float2(eyeOpenness, eyeOpenness));
            // Avatar customization
            if (GUILayout.Button("Customize"))
            {
                // Reloads the customization UI with the puppet's server info and profile. Saves go
                // through a handler bound to the puppet's member profile directory, not the app's.
                _appAvatarCustomizationUI.ReloadForMember(puppet.Session.Context.ServerInfo, memberProfile, false, cancellationToken,
                    new MemberProfileDirectoryMembershipSaveHandler(puppet.MemberProfiles));
                _appAvatarCustomizationUI.Show();
            }
        }

        /// <summary>
        /// Edits the puppet's local user panel. As in the avatar tab, the slider and toggle write
        /// their value back every frame.
        /// </summary>
        private void DrawUserPanelGUI(Puppet puppet)
        {
            GUILayout.Label("User Panel", HeaderStyle);
            var panelState = puppet.UserPanels.LocalUserPanel;
            // Finger positions
            GUILayout.Label("Fingies");
            panelState.SetFingieState(GUILayout.HorizontalSlider(panelState.FingieState, 0f, 1f));
            // Mic status
            panelState.SetMic(GUILayout.Toggle(panelState.IsMicOn, "Mic On"));
            // The int overload of UnityEngine.Random.Range excludes the upper bound, so the index
            // runs from 0 to Length-1.
            if (GUILayout.Button("Generate Status"))
                panelState.SetUserStatus(PuppetInspectorDebugGUI.RandomStatuses[UnityEngine.Random.Range(0, PuppetInspectorDebugGUI.RandomStatuses.Length)]);

            // Clear is disabled when the status is null, empty or whitespace. GUI.enabled is then
            // set back to true so later controls stay active.
            GUI.enabled = !string.IsNullOrWhiteSpace(panelState.UserStatus);
            if (GUILayout.Button("Clear Status")) panelState.SetUserStatus("");
            GUI.enabled = true;
        }

        /// <summary>
        /// Looks up the puppet's current room from its panel's room id. An open room offers Close
        /// Door, a closed room offers Open Door, and any other state shows no button.
        /// </summary>
        private void DrawRoomGUI(Puppet puppet, CancellationToken cancellationToken)
        {
            GUILayout.Label("Room", HeaderStyle);
            var panelState = puppet.UserPanels.LocalUserPanel;
            var currentRoom = puppet.RoomOps.GetRoomByIDOrDefault(panelState.CurrentRoomId);

            if (currentRoom.data.State == RoomBitModel.RoomState.Open)
            {
                // Close Door
                var prevEnabled = GUI.enabled;
                // Communal rooms cannot be closed from here, so the button is greyed out. The
                // previous enabled flag is restored afterwards.
                GUI.enabled = currentRoom.data.Type != RoomBitModel.RoomType.Communal;
                if (GUILayout.Button("Close Door"))
                {
                    // The state change is started but not awaited, so the frame does not wait for
                    // the server.
                    puppet.RoomOps.TryChangeRoomState(currentRoom, RoomBitModel.RoomState.Closed, cancellationToken).AsUniTask();
                }
                GUI.enabled = prevEnabled;
            }
            else if (currentRoom.data.State == RoomBitModel.RoomState.Closed)
            {
                // Open Door
                if (GUILayout.Button("Open Door"))
                {
                    puppet.RoomOps.TryChangeRoomState(currentRoom, RoomBitModel.RoomState.Open, cancellationToken).AsUniTask();
                }
            }
        }

        /// <summary>
        /// Each button builds VFXData from user ids plus the current room's position and bit id,
        /// serializes it to JSON with Newtonsoft, and sends it to all users through the puppet's
        /// messaging.
        /// </summary>
        private void DrawEventsGUI(Puppet puppet)
        {
            GUILayout.Label("Events", HeaderStyle);
            var messaging = puppet.Messaging;
            var user = puppet.Client.Context.User;
            var panelState = puppet.UserPanels.LocalUserPanel;
            var currentRoom = puppet.RoomOps.GetRoomByIDOrDefault(panelState.CurrentRoomId);
            if (GUILayout.Button("Confetti"))
            {
                // Confetti and Airhorn pass the puppet's user id as both ids.
                var data = new VFXData(user.userId, user.userId, new Float2(currentRoom.data.Position.X, currentRoom.data.Position.Y), currentRoom.bitId);
                messaging.SendMessageToAll(Tangle.Messaging.RealtimeMessageType.StartConfetti, JsonConvert.SerializeObject(data));
            }
            if (GUILayout.Button("Airhorn"))
            {
                var data = new VFXData(user.userId, user.userId, new Float2(currentRoom.data.Position.X, currentRoom.data.Position.Y), currentRoom.bitId);
                messaging.SendMessageToAll(Tangle.Messaging.RealtimeMessageType.StartAUDIO, JsonConvert.SerializeObject(data));
            }
            if (GUILayout.Button("Send User Heart"))
            {
                // The heart event passes the app client's user id as the first id, not the
                // puppet's.
                var data = new VFXData(_appClient.Context.User.userId, user.userId, new Float2(currentRoom.data.Position.X, currentRoom.data.Position.Y), currentRoom.bitId);
                messaging.SendMessageToAll(Tangle.Messaging.RealtimeMessageType.StartUserHeart, JsonConvert.SerializeObject(data));
            }
        }

        /// <summary>
        /// The target room is the app's local user's room, read through the app services. The
        /// puppet's own room is read through the puppet's services.
        /// </summary>
        private void DrawKnockGUI(Puppet puppet, CancellationToken cancellationToken)
        {
            GUILayout.Label("Knock", HeaderStyle);

            var panelState = _appUserPanels.LocalUserPanel;
            var currentHeadedRoom = _appRoomOps.GetRoomByIDOrDefault(panelState.CurrentRoomId);

            var myKnockingPanelState = puppet.UserPanels.LocalUserPanel;
            var myKnockingRoom = puppet.RoomOps.GetRoomByIDOrDefault(myKnockingPanelState.CurrentRoomId);

            // Join is enabled only when the puppet is in another room and cannot join the target
            // directly, so pressing it goes through knocking.
            GUI.enabled = (currentHeadedRoom.bitId != myKnockingRoom.bitId)
                && !puppet.RoomOps.CanLocalUserJoinRoom(currentHeadedRoom.bitId);
            if (GUILayout.Button("Try To Join You"))
            {
                // Tied to the window token. Only a KnockRequestBegan result followed by EntryApproved
                // makes the puppet join; every other outcome does nothing.
                UniTask.Void(async ct =>
                {
                    RoomOperations.TryJoinRoomResult joinResult
                        = puppet.RoomOps.TryJoinRoom(currentHeadedRoom, ct);
                    if (joinResult.resultCode == RoomOperations.TryJoinRoomResult.ResultCode.KnockRequestBegan)
                    {
                        KnockResponse knockResponse = await joinResult.knockRequestProcess.KnockTask;
                        if (knockResponse.responseType == KnockResponse.ResponseType.EntryApproved)
                        {
                            puppet.RoomOps.SudoJoinRoom(currentHeadedRoom.bitId);
                        }
                    }
                }, cancellationToken);
            }

            // Cancel is enabled only while the puppet has outgoing knock requests pending.
            GUI.enabled = puppet.Knocking.PendingKnockRequestProcesses.Any();
            if (GUILayout.Button("Cancel Knock Requests"))
            {
                foreach (KnockRequestProcess requestProcess in puppet.Knocking.PendingKnockRequestProcesses)
                {
                    requestProcess.CancelKnockRequest();
                }
            }

            var hasReqs = puppet.Knocking.PendingKnockResponseProcesses.Any();
            // Display names are resolved lazily every frame. If the profile directory is not
            // connected, the raw user id string is shown instead.
            var reqNames = puppet.Knocking.PendingKnockResponseProcesses
                    .Select(process => process.RemoteKnockRequest.knockingUserId)
                    .Select(userId =>
                        {
                            OneOf<MembershipProfile<MemberProfileData>, NotConnected> result
                                = puppet.MemberProfiles.GetOrGenerateProfileForUserId(userId,
                                    out var dataWasJustGenerated);
                            if (!result.TryPickT0(out var profile, out var notConnectIssue))
                            {
                                _logger.Warning("MemberProfileDirector is not connected");
                                return userId.ToString();
                            }

                            return profile.data.DisplayName;
                        }
                    );
            // Each name is followed by a newline. "None" is shown when no incoming knocks are
            // pending.
            GUILayout.Label($"Current Requests: {(hasReqs ? string.Concat(reqNames.Select(name => name + "\n")) : "None")}");

            // Allow and Deny are enabled only while incoming knocks exist, and each applies to
            // every pending incoming request at once.
            GUI.enabled = hasReqs;
            using (var horizontalScope = new GUILayout.HorizontalScope())
            {
                if (GUILayout.Button("Allow"))
                {
                    foreach (KnockResponseProcess process in puppet.Knocking.PendingKnockResponseProcesses)
                    {
                        process.AllowEntry();
                    }
                }
                if (GUILayout.Button("Deny"))
                {
                    foreach (KnockResponseProcess process in puppet.Knocking.PendingKnockResponseProcesses)
                    {
                        process.DenyEntry();
                    }
                }
            }
            // Re-enables GUI for whatever is drawn after this tab.
            GUI.enabled = true;
        }

    }
}
