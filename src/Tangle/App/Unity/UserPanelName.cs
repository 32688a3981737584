/*
 * Shows a user panel's display name and a mute indicator, keeping both in step with the member
 * profile's name-change event and the panel state's mic event. Start subscribes to both events,
 * applies their current values once, and wires the click only when the panel state is the
 * local-user kind. OnDestroy removes those subscriptions again. A click plays a sound, reloads the
 * avatar customization UI when it holds another member or none, and then shows it.
 */
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Tangle;
using Tangle.App;
using Tangle.App.Services.AudioFX;
using Tangle.PersistentData;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
    public class UserPanelName : MonoBehaviour
    {
        [SerializeField] private TMP_Text nameLabel;
        [SerializeField] private GameObject muteIndicator;
        [SerializeField] private Button button;
        [SerializeField] private TooltipTarget changeAvatarTooltip;

        private MembershipProfile<MemberProfileData> _memberProfile;
        private IMembershipProfileSaveHandler _memberProfileSaver;
        private IAvatarCustomizationUI _avatarCustomizationUI;
        private IUserPanelState _userPanelState;
        private IAudioFXService _audioFX;
        private SessionContext _context;
        private ITangleLogger _logger;

        /// <summary>
        /// Start reads every field set here, so injection has to happen before Start runs.
        /// </summary>
        [Inject]
        public void Construct(MembershipProfile<MemberProfileData> memberProfile,
                              IMembershipProfileSaveHandler memberProfileSaver,
                              IAvatarCustomizationUI avatarCustomizationUI,
                              IUserPanelState userPanelState,
                              IAudioFXService audioFX,
                              SessionContext context,
                              ITangleLogger logger)
        {
            _memberProfile = memberProfile;
            _memberProfileSaver = memberProfileSaver;
            _userPanelState = userPanelState;
            _avatarCustomizationUI = avatarCustomizationUI;
            _audioFX = audioFX;
            _context = context;
            _logger = logger;
        }

        private void Start()
        {
            // Both handlers are removed again in OnDestroy.
            _memberProfile.data.DisplayNameChanged += OnDisplayNameChanged;
            _userPanelState.IsMicOnChanged += OnIsMicOnChanged;

            // The indicator marks the muted state, so it is the inverse of IsMicOn: mic on hides
            // it, mic off shows it.
            SetMuteIndicatorVisibility(!_userPanelState.IsMicOn);
            SetName(_memberProfile.data.DisplayName);

            // Only the local user's own panel can open avatar customization; for remote panels the
            // button and its tooltip are turned off.
            if (_userPanelState is ILocalUserPanelState)
            {
                button.onClick.AddListener(Select);
            }
            else
            {
                button.enabled = false;
                changeAvatarTooltip.enabled = false;
            }
        }

        public void OnDestroy()
        {
            // The Unity bool check skips a destroyed button, and the null checks let OnDestroy run
            // even if injection never happened.
            if (button) button.onClick.RemoveListener(Select);
            if (_memberProfile?.data != null) _memberProfile.data.DisplayNameChanged -= OnDisplayNameChanged;
            if (_userPanelState != null) _userPanelState.IsMicOnChanged -= OnIsMicOnChanged;
        }

        private void OnDisplayNameChanged(MemberProfileData data, string previous, string current)
        {
            // Takes the name from the event's data object rather than the current argument.
            SetName(data.DisplayName);
        }

        private void OnIsMicOnChanged(IUserPanelState userPanelState, bool isOn) => SetMuteIndicatorVisibility(!isOn);

        private void SetMuteIndicatorVisibility(bool visible)
        {
            muteIndicator.SetActive(visible);
        }

        /// <summary>
        /// Public, so other code can set the label directly; the next DisplayNameChanged event
        /// overwrites whatever was set.
        /// </summary>
        public void SetName(string name)
        {
            nameLabel.SetText(name);
        }

        private void Select()
        {
            // The click sound plays on every press, before any reload.
            _audioFX.Play(AudioKey.CLICK, 1f);
            if (_avatarCustomizationUI == null)
                _logger.Info("avatar ui null");

            if (_avatarCustomizationUI.CurrentMembership == null)
                _logger.Info("avatar ui  current membership is null");

            // The customization UI is reloaded only when it holds no member or another member, so
            // reopening it for the same user keeps unsaved edits; the token ends the reload if
            // this panel is destroyed.
            if (_avatarCustomizationUI.CurrentMembership == null || _avatarCustomizationUI.CurrentMembership.userId != _context.User.userId)
            {
                _avatarCustomizationUI.ReloadForMember(_context.ServerInfo, _memberProfile, false, this.GetCancellationTokenOnDestroy(), _memberProfileSaver);
            }

            // Show runs on every click, whether or not a reload happened above.
            _avatarCustomizationUI.Show();
        }
    }
}
