/*
 * Drives the server-selection screen after sign-in. Load fetches the user's memberships, builds
 * one toggle per server from a hidden seed, restores the last chosen server and prepares the
 * avatar editor. It then wires the join, logout, username and focus handlers, so it must run once
 * before the view is used. Each selection change loads that server's member profile, sets the
 * feature set's current membership, shows the online count and reloads the avatar, and
 * _selectionVersion lets a newer selection abandon an older one. Joining sends any changed name,
 * UTC offset or avatar to the backend, then loads the session while the canvas is non-interactive.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using JalroLix.Tasks;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Tangle.App.UI;
using Tangle.App.Unity.Entities;
using Tangle.App.Unity.Localization;
using Tangle.PersistentData;
using Tangle.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;

namespace Tangle.App.Unity
{
  /// <summary>
  /// Sign-in hub view: lists the member's workspaces, loads the selected one's profile and avatar,
  /// and opens the selected server's session on join.
  /// </summary>
  public class ServerSelectView : MonoBehaviour, IServerSelectView
  {
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Tangle.Unity.UI.Text.Text serverNameHeader;
    [SerializeField] private ServerSelectionToggleUI serverSelectionToggleUISeed;
    [SerializeField] private ToggleGroup serverSelectionGroup;
    [SerializeField] private Button joinServerButton;
    [SerializeField] private Button logoutButton;
    [SerializeField] private TMP_InputField usernameInputField;
    [SerializeField] private GameObject usernameMuteIndicator;
    /// <summary>
    /// Raised by InputFailedCallback, together with the negative sound, when the username monitor
    /// reports failed input.
    /// </summary>
    [SerializeField] private UnityEvent onHitLimit;
    [SerializeField] private RectTransform serverSelectScrollViewRoot;

    [SerializeField] private UserCountView userCountView;

    [Header("Localization")]
    [SerializeField] private LocalizedString logoutTitle;
    [SerializeField] private LocalizedString logoutMessage;
    [SerializeField] private LocalizedString logoutConfirmation;
    [SerializeField] private LocalizedString logoutCancel;

    [Space(10)]
    [SerializeField] private LocalizedString noServersTitle;
    [SerializeField] private LocalizedString noServersMessage;
    [SerializeField] private LocalizedString noServersLink;

    [Space(10)]
    [SerializeField] private LocalizedString avatarFailedToUpdate;
    [SerializeField] private LocalizedString serverFullMessage;

    [Header("SoundFX")]
    [SerializeField] private SoundCue clickSound;
    [SerializeField] private SoundCue negativeSound;
    /// <summary>
    /// Parsed once in Construct from remote configuration; the join button stays disabled once the
    /// selected server's count reaches it.
    /// </summary>
    private uint _maxUsersPerServer;

    private ITangleBackendProvider _backendProvider;
    private ITangleLogger _logger;
    private Preferences.IPreferencesProvider _prefs;
    private Input.IInputSystem _inputSystem;
    private ITransition _transition;
    private AvatarCustomizationUI _avatarCustomizationUI;
    private IAppViewController _appViewController;
    private ClientContext _context;
    private IFeatureSet _featureSet;
    private Input.IFocusManager _focusManager;
    private InputFieldMonitor _inputFieldMonitor;
    private UI.INotificationService _notifications;
    private ExitFlowPopupNotifications _exitFlowPopupNotifications;
    private Input.IFocusable _serverSelectFocusable;
    private IOnlineCountProvider _onlineCountProvider;
    /// <summary>
    /// Holds one entry per toggle created by GenerateServerButtons, and is cleared and refilled
    /// each time the buttons are generated.
    /// </summary>
    private List<ServerSelectionToggleUI> _serverSelectionItems = new List<ServerSelectionToggleUI>();
    /// <summary>
    /// Incremented by every OnServerSelectionChanged call; an in-flight call compares its captured
    /// copy after each await and stops if a newer selection has started.
    /// </summary>
    private int _selectionVersion;


    [Inject]
    public void Construct(
      ClientContext context,
      IFeatureSet featureSet,
      IClient client,
      ITangleBackendProvider backendProvider,
      Preferences.IPreferencesProvider preferencesProvider,
      Tangle.App.Localization.ILocalizationProvider localization,
      AvatarCustomizationUI avatarCustomizationUI,
      ExitFlowPopupNotifications exitFlowPopupNotifications,
      UI.INotificationService notifications,
      Input.IInputSystem inputSystem,
      ITransition transition,
      IAppViewController appViewController,
      IOnlineCountProvider onlineCountProvider,
      Input.IFocusManager focusManager,
      Input.IFocusable serverSelectFocusable,
      IRemoteConfiguration remoteConfig,
      ITangleLogger logger)
    {
      _context = context;
      _featureSet = featureSet;
      _appViewController = appViewController;
      _avatarCustomizationUI = avatarCustomizationUI;
      _backendProvider = backendProvider;
      _onlineCountProvider = onlineCountProvider;
      _logger = logger;

      _prefs = preferencesProvider;
      _notifications = notifications;
      _inputSystem = inputSystem;
      _transition = transition;
      _focusManager = focusManager;
      _serverSelectFocusable = serverSelectFocusable;
      _exitFlowPopupNotifications = exitFlowPopupNotifications;

      // A missing maxUsersPerServer key throws, so the view cannot be constructed without it, and
      // a present but non-numeric or negative value makes uint.Parse throw instead. For "12",
      // joining is allowed while 11 users are online and blocked at 12.
      if (remoteConfig.AppAttributes.ServicesConfig.TryGetValue("maxUsersPerServer", out string maxUsersPerServerStr))
        _maxUsersPerServer = uint.Parse(maxUsersPerServerStr);
      else
        throw new ArgumentNullException(nameof(remoteConfig), "MaxUsersPerServer undefined");
    }

    /// <summary>
    /// Limits performance settings while the app is unfocused and passes the low-performance
    /// preference so that it still applies.
    /// </summary>
    private void OnApplicationFocus(bool focus)
    {
      bool lowPerfEnabled = _prefs.LowPerfEnabled.GetValue();
      PerformanceSettings.Limit(!focus, lowPerfEnabled);
    }

    public async UniTask Load(CancellationToken cancellationToken)
    {
      Settings.Logout.Instance.ShowCallEndButton();
      PerformanceSettings.Setup(_prefs.LowPerfEnabled.GetValue());

      var authToken = _context.User.authToken;
      var allOwnMemberships = await _backendProvider
        .GetAllOwnMemberships(authToken, cancellationToken);
      // Each membership is reduced to its server info, so an empty list means the account belongs
      // to no server.
      var authorizedServers = allOwnMemberships.Select(membership => membership.ExtractServerInfo()).ToList();
      if (authorizedServers.Count == 0) {
        // Queues a popup whose action opens the server admin page, then logs and throws, so
        // nothing after this point runs for an account without servers.
        await _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(new ActionablePopUpData
        (
          title: noServersTitle.GetLocalizedResult(),
          message: noServersMessage.GetLocalizedResult(),
          primaryActionData: new NotificationActionData(
            action: () => Application.OpenURL("https://dev-admin.product.example/servers"),
            localizedLabel: noServersLink.GetLocalizedResult())
        ));
        var exception = new NoServersForAccountException();
        _logger.Exception(exception);
        throw exception;
      }

      // Keeps the join button's capacity check in step with the count shown by userCountView.
      userCountView.UserCountChanged += OnUserCountChanged;
      try {
        // A cancellation while connecting is only logged as a warning and loading continues; other
        // exceptions propagate out of Load.
        await _onlineCountProvider.ConnectAllServers(authorizedServers, cancellationToken);
      } catch(OperationCanceledException e) {
        _logger.Warning($"canceled connection for one of the servers, {e}");
      }
      
      // Must run before GetSelectedServer, which reads the toggle restored from the last-selected
      // preference.
      GenerateServerButtons(authorizedServers, ref _serverSelectionItems);

      // The avatar editor is set up with the restored server's profile before
      // OnServerSelectionChanged reloads it for the same server.
      await _avatarCustomizationUI.Setup(
        GetSelectedServer(),
        await GetOrGenerateOwnMembershipProfileForServer(GetSelectedServer(), cancellationToken),
        cancellationToken);
      _avatarCustomizationUI.Show();

      // Called directly because GenerateServerButtons switches on the default toggle without
      // notifying its listener; being async void, it is not awaited here.
      OnServerSelectionChanged();

      // Forces layout now so the scroll view is sized for the newly instantiated toggles.
      LayoutRebuilder.ForceRebuildLayoutImmediate(serverSelectScrollViewRoot);

      UpdateJoinButtonInteractable();

      usernameInputField.onValueChanged.AddListener(OnUsernameChanged);
      usernameInputField.onSelect.AddListener(BeginEditingText);

      // Turns clicks into an async stream tied to this object's lifetime; each click's handler is
      // awaited before the next click is taken, so joins never overlap.
      var loginClickStream = joinServerButton
                             .onClick
                             .OnInvokeAsAsyncEnumerable(this.GetCancellationTokenOnDestroy());
      loginClickStream
          .ForEachAwaitWithCancellationAsync(async (_, token) => {
            await OnJoinServerButtonClicked(token);
          }, this.GetCancellationTokenOnDestroy()).Forget();

      logoutButton.onClick.AddListener(HandleLogoutButtonClicked);

      // The indicator shows while the microphone preference is off and then follows later changes
      // through ToggleUsernameMuteIndicator.
      usernameMuteIndicator.SetActive(!_prefs.MicEnabled.GetValue());
      _prefs.MicEnabled.PrefChanged += ToggleUsernameMuteIndicator;

      // Microphone, video and screen sharing always start disabled on this screen.
      ResetAVPreferences();

      // The handler is attached first, so OnFocusChanged is already in place when focus is
      // requested.
      _serverSelectFocusable.FocusChanged += OnFocusChanged;
      _focusManager.GetInputFocus(_serverSelectFocusable);
    }

    /// <summary>
    /// Unity's overloaded bool checks guard serialized references that may already be destroyed;
    /// every handler attached in Load or BeginEditingText is detached and input focus is released.
    /// </summary>
    public void OnDestroy()
    {
      if (userCountView) {
        userCountView.UserCountChanged -= OnUserCountChanged;
      }
      _inputFieldMonitor?.Dispose();

      if (usernameInputField)
      {
        usernameInputField.onValueChanged.RemoveListener(OnUsernameChanged);
        usernameInputField.onSelect.RemoveListener(BeginEditingText);
      }

      if (logoutButton)
      {
        logoutButton.onClick.RemoveListener(HandleLogoutButtonClicked);
      }

      _prefs.MicEnabled.PrefChanged -= ToggleUsernameMuteIndicator;

      _serverSelectionItems = null;
      _notifications = null;
      _focusManager?.ReleaseInputFocus(_serverSelectFocusable);
      if(_serverSelectFocusable != null) _serverSelectFocusable.FocusChanged -= OnFocusChanged;
    }

    private void OnUserCountChanged(uint newUserCount) {
      UpdateJoinButtonInteractable();
    }

    private void OnUsernameChanged(string newUsername) {
      UpdateJoinButtonInteractable();
    }

    /// <summary>
    /// Compares against the count shown by userCountView, which is 0 when the selected server has
    /// no count entry.
    /// </summary>
    private bool ServerHasRemainingCapacity() =>
      userCountView.CurrentUserCount < _maxUsersPerServer;
    
    /// <summary>
    /// Trims whitespace, then removes Unicode control and format characters, and rejects a name
    /// left empty. For example, a lone zero-width space survives Trim but is stripped by the regex,
    /// so the name fails.
    /// </summary>
    private bool IsValidUsername() {
      string input = usernameInputField.text.Trim();
      input = Regex.Replace(input, @"\p{C}+", string.Empty);
      return !string.IsNullOrEmpty(input);
    }

    private void UpdateJoinButtonInteractable() {
      // Both the username and the selected server's remaining capacity decide this.
      joinServerButton.interactable = IsValidUsername() && ServerHasRemainingCapacity();
    }

    private void HandleLogoutButtonClicked()
    {
      _exitFlowPopupNotifications.QueueLogOutPopup();
    }

    /// <summary>
    /// Rebuilds the toggle list. The seed stays hidden at sibling index 0 as the template, all
    /// other children are destroyed, and one toggle is instantiated per server. The toggle whose
    /// server name equals the LastServerSelected preference is switched on without notification, so
    /// no selection handler runs here.
    /// </summary>
    private void GenerateServerButtons(List<JalroLix.AbsurdServer.Server> servers, ref List<ServerSelectionToggleUI> serverUIOptions)
    {
      serverUIOptions.Clear();
      Transform parent = serverSelectionToggleUISeed.transform.parent;
      serverSelectionToggleUISeed.transform.SetSiblingIndex(0);
      serverSelectionToggleUISeed.gameObject.SetActive(false);

      // Starts at 1 to skip the seed; Destroy is deferred to the end of the frame, so childCount
      // does not shrink during the loop.
      for (int i = 1; i < parent.childCount; i++)
        Destroy(parent.GetChild(i).gameObject);
      string lastServerName = _prefs.LastServerSelected.GetValue();
      ServerSelectionToggleUI defaultToggle = null;

      foreach (var server in servers)
      {
        var toggle = Instantiate(serverSelectionToggleUISeed, parent);
        toggle.Initialize(server);
        if (toggle.Server.name == lastServerName)
          defaultToggle = toggle;
        serverUIOptions.Add(toggle);
        // Only the toggle turning on reacts, so a switch within the group runs the selection
        // handler and click sound once, not a second time for the toggle turning off.
        toggle.onValueChanged.AddListener(isOn =>
        {
          if (!isOn)
            return;

          OnServerSelectionChanged();
          AudioManager.Play(clickSound, throttle: true);
        });
      }
      if(defaultToggle)
        defaultToggle.SetIsOnWithoutNotify(true);
    }

    /// <summary>
    /// Returns default when no ServerSelectionToggleUI is on in the group.
    /// </summary>
    private JalroLix.AbsurdServer.Server GetSelectedServer()
    {
      var toggle = serverSelectionGroup.GetFirstActiveToggle();
      if (toggle is ServerSelectionToggleUI serverSelectionToggleUI)
      {
        return serverSelectionToggleUI.Server;
      }

      return default;
    }

    /// <summary>
    /// Fetches the user's profile for the server. A MemberNotFound error is replaced by a locally
    /// generated default profile for the user, and every other error propagates. The generated
    /// profile reaches the backend only if CheckForMemberProfileUpdates later finds a change and a
    /// non-empty name.
    /// </summary>
    private async UniTask<JalroLix.AbsurdServer.MembershipProfile<MemberProfileData>> GetOrGenerateOwnMembershipProfileForServer(
      JalroLix.AbsurdServer.Server server, CancellationToken cancellationToken)
    {
      var user = _context.User;
      JalroLix.AbsurdServer.MembershipProfile<MemberProfileData> memberProfile;
      try
      {
        memberProfile = await _backendProvider.GetOwnMemberProfile(user.authToken, server.serverId, cancellationToken);
      }
      catch (JalroLix.AbsurdServer.MessageException messageException)
      {
        if (messageException.code != JalroLix.AbsurdServer.ErrorCode.MemberNotFound)
          throw;

        memberProfile = MemberProfileParser.GenerateDefaultProfile(user.userId);
      }
      
      return memberProfile;
    }

    /// <summary>
    /// async void: exceptions are not observed by any caller, and a selection superseded by a later
    /// one stops after its current await.
    /// </summary>
    private async void OnServerSelectionChanged()
    {
      // For example, selecting A and then B gives versions 1 and 2; when A's profile request
      // returns, 1 no longer equals 2, so A returns without touching the view.
      var selectionVersion = ++_selectionVersion;
      var server = GetSelectedServer();
      var cancellationToken = this.GetCancellationTokenOnDestroy();
      var memberProfile = await GetOrGenerateOwnMembershipProfileForServer(server, cancellationToken);
      if (selectionVersion != _selectionVersion)
        return;
      userCountView.UpdateViewForServer(server);

      // Looks up this user's membership among all memberships on the server. A non-matching userId
      // counts as no membership, which clears the feature set's current membership and logs an
      // error.
      var membership = (await _backendProvider
         .GetAllMembershipsForServer(_context.User.authToken, server.serverId, cancellationToken))
                                    .FirstOrDefault(membership => membership.userId == memberProfile.userId);
      if (selectionVersion != _selectionVersion)
        return;
      if (membership.userId != memberProfile.userId)
      {
        _featureSet.ClearCurrentMembership();
        _logger.Error($"Could not find user's membership on selected server \"{server.name}\"");
      }
      else
      {
        await _featureSet.SetCurrentMembership(_context.User, membership, cancellationToken);
      }

      if (selectionVersion != _selectionVersion)
        return;
      await LoadUIForMember(server, memberProfile, cancellationToken);
    }

    private async UniTask LoadUIForMember(
      JalroLix.AbsurdServer.Server server,
      JalroLix.AbsurdServer.MembershipProfile<MemberProfileData> memberProfile,
      CancellationToken cancellationToken)
    {
      // Guards against an empty selection, which leaves the header, username and avatar unchanged.
      if (!serverSelectionGroup.AnyTogglesOn())
      {
        _logger.Warning($"no server selected/focused, no server member profile data to use to populate username.");
        return;
      }

      // Stored so that the next GenerateServerButtons restores this server.
      _prefs.LastServerSelected.SetValue(server.name);
      serverNameHeader.text = server.name;
      // Setting the text raises onValueChanged, which re-evaluates the join button once Load has
      // attached OnUsernameChanged.
      usernameInputField.text = memberProfile.data.DisplayName;

      // The whole canvas is non-interactive while the avatar reloads for this member.
      using (canvasGroup.InteractableScope(false))
      {
        await _avatarCustomizationUI.ReloadForMember(server, memberProfile, true, cancellationToken);
      }
    }

    private async UniTask OnJoinServerButtonClicked(CancellationToken cancellationToken)
    {
      // Interaction stays disabled across the profile update and the session load, so the
      // selection and name cannot change mid-join.
      using (canvasGroup.InteractableScope(false))
      {
        var server = GetSelectedServer();
        // Reloads the profile for the selected server, so changes are compared against the
        // backend's current data.
        var memberProfile = await GetOrGenerateOwnMembershipProfileForServer(server, cancellationToken);
        await CheckForMemberProfileUpdates(memberProfile, server, cancellationToken);

        // Not this view's token: loading the session unloads this view, which would cancel it.
        await _appViewController.LoadSession(_context.User, server, CancellationToken.None);
      }
    }

    private async UniTask CheckForMemberProfileUpdates(
      JalroLix.AbsurdServer.MembershipProfile<MemberProfileData> membershipProfile,
      JalroLix.AbsurdServer.Server server,
      CancellationToken cancellationToken)
    {
      // Mutates the passed profile's data for each changed field and sends at most one update at
      // the end.
      bool memberProfileChanged = false;

      // Presence is judged on the raw field text.
      var displayNamePresent = !String.IsNullOrEmpty(usernameInputField.text);
      var displayNameChanged = !usernameInputField.text.Equals(membershipProfile.data.DisplayName);
      if (displayNameChanged)
      {
        membershipProfile.data.DisplayName = usernameInputField.text;
        memberProfileChanged = true;
      }

      // The offset is compared in the TimeSpan's string form, for example "-05:00:00", and the
      // stored value is refreshed through SetLocalTimeOffset when it differs.
      var currentUtcOffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).ToString();
      var localTimeUtcOffsetChanged = !currentUtcOffset.Equals(membershipProfile.data.LocalTimeUtcOffset);
      if (localTimeUtcOffsetChanged)
      {
        membershipProfile.data.SetLocalTimeOffset();
        memberProfileChanged = true;
      }

      var avatarCustomizationChanged = _avatarCustomizationUI.IsDifferent(membershipProfile.data);
      if (avatarCustomizationChanged)
      {
        membershipProfile.data.AvatarData = _avatarCustomizationUI.SerializeCustomizationData();
        memberProfileChanged = true;
      }
      

      // The non-short-circuit & evaluates both flags; the update is sent only when some field
      // changed and the name field is non-empty.
      if (memberProfileChanged & displayNamePresent)
      {
        var user = _context.User;
        await _backendProvider.UpdateMemberProfile(user.authToken, server.serverId, membershipProfile.data, cancellationToken);
      }
    }

    private void ResetAVPreferences()
    {
      _prefs.MicEnabled.SetValue(false);
      _prefs.VideoEnabled.SetValue(false);
      _prefs.ScreenSharingEnabled.SetValue(false);
    }

    /// <summary>
    /// Bound to the UI Cancel action while this view has focus; it plays the click sound and opens
    /// the same logout popup as the button.
    /// </summary>
    private void HandleLogoutShortcutPerformed()
    {
      AudioManager.Play(clickSound, throttle: true);
      HandleLogoutButtonClicked();
    }

    private void ToggleUsernameMuteIndicator(bool isOn)
    {
      usernameMuteIndicator.SetActive(!isOn);
    }

    /// <summary>
    /// A monitor is created each time the field is selected, and submit and cancel both end editing
    /// through FinishEditingText.
    /// </summary>
    private void BeginEditingText(string input)
    {
      _inputFieldMonitor = new InputFieldMonitor(usernameInputField, () => FinishEditingText(), InputFailedCallback, _focusManager, _inputSystem, true, _logger);
      _inputFieldMonitor.SubmitPressed += OnInputFieldSubmitPressed;
      _inputFieldMonitor.CancelPressed += FinishEditingText;
    }

    /// <summary>
    /// Deselects the field only if it is still selected and the event system is not already
    /// mid-selection, then detaches and disposes the monitor so that a later selection starts
    /// fresh.
    /// </summary>
    private void FinishEditingText()
    {
      if (EventSystem.current.currentSelectedGameObject == usernameInputField.gameObject && !EventSystem.current.alreadySelecting)
        EventSystem.current.SetSelectedGameObject(null);
      if(_inputFieldMonitor != null) {
        _inputFieldMonitor.SubmitPressed -= OnInputFieldSubmitPressed;
        _inputFieldMonitor.CancelPressed -= FinishEditingText;
        _inputFieldMonitor?.Dispose();
        _inputFieldMonitor = null;
      }
    }

    private void OnInputFieldSubmitPressed(string inputFieldContent)
    {
      FinishEditingText();
    }

    private void InputFailedCallback()
    {
      AudioManager.Play(negativeSound, throttle: true);
      onHitLimit.Invoke();
    }

    /// <summary>
    /// The handler is always removed first, so repeated focus gains never attach it twice and a
    /// focus loss leaves it detached.
    /// </summary>
    private void OnFocusChanged(bool gainedFocus)
    {
      _inputSystem.TangleActions.UI.Cancel.Performed -= HandleLogoutShortcutPerformed;
      
      if (!gainedFocus)
        return;
      
      _inputSystem.TangleActions.UI.Cancel.Performed += HandleLogoutShortcutPerformed;
    }

  }
}
