/*
 * Runs the settings panel. It builds one category toggle per configured page, shows the page whose
 * category is on, and wires the close, reset and leave buttons. The panel follows a shared
 * settings toggle: switching it off hides the panel, and the public Show methods switch it on,
 * hide the context menu, show the panel and select a page by exact type. Each showing creates a
 * fresh cancellation source and each hiding cancels it, ending any pending wait that relabels the
 * leave button.
 */
using System; 
using System.Collections.Generic;
using System.Threading;
using Tangle.App.UI;
using Tangle.Unity.UI.Text;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using JalroLix.Core;
using JalroLix.Core.Unity;
using Cysharp.Threading.Tasks;
using Tangle.App.Unity.Localization;
using Zenject;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity.Settings
{
    public class SettingsMenu : MonoBehaviour
    {
        [SerializeField] private Text pageTitle;
        [SerializeField] private SettingsPageUI[] settingsPageUis;
        [SerializeField] private SettingsMenuCategory categoryPrefab;
        [SerializeField] private Transform categoryContainer;
        [SerializeField] private ToggleGroup categoryToggleGroup;
        
        [Space]
        [SerializeField] private Button closeButton;
        [SerializeField] private Button resetSettingsButton;
        [SerializeField] private Button leaveButton;
        [SerializeField] private Text leaveButtonText;

        /// <summary>
        /// Filled by CreateCategories, at Start or at the first page shown, whichever comes first.
        /// </summary>
        private readonly Dictionary<SettingsMenuCategory, SettingsPageUI> _settingsCategoryPageDictionary = new Dictionary<SettingsMenuCategory, SettingsPageUI>();
        
        [Header("Localization")]
        [SerializeField] private LocalizedString logOutButton;
        [SerializeField] private LocalizedString leaveServerButton;
        
        [Space]
        [SerializeField] private LocalizedString resetSettingsPopupTitle;
        [SerializeField] private LocalizedString resetSettingsPopupMessage;
        [SerializeField] private LocalizedString resetSettingsPopupConfirmation;
        [SerializeField] private LocalizedString resetSettingsPopupCancel;

        private SettingsMenuToggle _settingsMenuToggle;
        private SettingsContextMenu _settingsContextMenu;
        private IAppViewController _appViewController;
        private ExitFlowPopupNotifications _exitFlowPopupNotifications;
        private INotificationService _notifications;
        private Client _client;
        
        private ITangleLogger _logger;
        private CancellationTokenSource _internalCts;

        [Inject]
        public void Construct(SettingsMenuToggle settingsMenuToggle, SettingsContextMenu settingsContextMenu,
            ExitFlowPopupNotifications exitFlowPopupNotifications, INotificationService notifications, IAppViewController appViewController,
            ITangleLogger logger)
        {
            _settingsMenuToggle = settingsMenuToggle;
            _settingsContextMenu = settingsContextMenu;
            _appViewController = appViewController;
            _exitFlowPopupNotifications = exitFlowPopupNotifications;

            _notifications = notifications;
            _logger = logger;

            // Listeners are added here and removed in OnDestroy, where each guard skips a
            // component that Unity has already destroyed.
            resetSettingsButton.onClick.AddListener(QueueResetSettingsPopup);
            closeButton.onClick.AddListener(CloseMenu);
            _settingsMenuToggle.onValueChanged.AddListener(OnSettingMenuToggleChanged);
            leaveButton.onClick.AddListener(OnLeaveButtonPressed);

            _internalCts = new CancellationTokenSource();
        }

        private void OnDestroy()
        {
            if (resetSettingsButton) resetSettingsButton.onClick.RemoveListener(QueueResetSettingsPopup);
            if (closeButton) closeButton.onClick.RemoveListener(CloseMenu);
            if (_settingsMenuToggle) _settingsMenuToggle.onValueChanged.RemoveListener(OnSettingMenuToggleChanged);
            if (leaveButton) leaveButton.onClick.RemoveListener(OnLeaveButtonPressed);
            
            CancellationTokenSourceUtility.Release(ref _internalCts);
        }

        private void Awake()
        {
            // Starts hidden; within this class only ManuallyToggleOnCategory shows it again.
            ToggleMenuVisibility(false);
        }

        private async void OnEnable()
        {
            // Allow view controller to inject dependency -_-
            if (_appViewController != null)
                await ChangeLeaveButtonTextBasedOnCurrentView();
        }

        private void Start()
        {
            CreateCategories();
            LoadAllPages();

            // Shows the page of whichever category is already on, if any.
            OnSelectedCategoryChanged();
        }

        private void CreateCategories()
        {
            // Returns early once filled, so the second call from Start or ManuallyToggleOnCategory
            // creates no duplicate categories.
            if (_settingsCategoryPageDictionary.Count > 0) return;
            foreach (var pageUi in settingsPageUis)
            {
                var category = Instantiate(categoryPrefab, categoryContainer);
                category.Load(pageUi.PageTitleLocalizedString, categoryToggleGroup);
                _settingsCategoryPageDictionary.TryAdd(category, pageUi);
                
                // Reacts only when a category turns on, so the one turning off in the same group
                // switch does not trigger a second refresh.
                category.onValueChanged.AddListener(isOn =>
                {
                    if (!isOn) return;
                    OnSelectedCategoryChanged();
                });
            }
        }

        private void LoadAllPages()
        {
            foreach (var pageUi in settingsPageUis)
            {
                pageUi.Load();
            }
        }

        private void OnSelectedCategoryChanged()
        {
            var selectedCategory = GetSelectedCategory();
            // With no category on, the current title and page visibility stay as they are.
            if (selectedCategory == null) return;
            
            if (_settingsCategoryPageDictionary.TryGetValue(selectedCategory, out var pageUi))
            {
                pageTitle.text = pageUi.PageTitleLocalizedString.GetLocalizedString();
                
                foreach (var settingsPageUi in settingsPageUis)
                {
                    // Shows the matching page and hides every other page.
                    settingsPageUi.ToggleVisibility(settingsPageUi == pageUi);
                }
            }
            else
            {
                _logger.Warning($"Can't find page for category {selectedCategory.Name}");
            }
        }

        private SettingsMenuCategory GetSelectedCategory()
        {
            var currentCategory = categoryToggleGroup.GetFirstActiveToggle();
            // Yields null when no toggle is on or the active toggle is not a category.
            if (currentCategory is SettingsMenuCategory category) return category;
            return null;
        }

        private void QueueResetSettingsPopup()
        {
            // Both popup choices switch the settings toggle back on, and confirming then resets
            // every page.
            SetSettingsToggleValue(false);

            var actionablePopupData = new ActionablePopUpData(resetSettingsPopupTitle.GetLocalizedResult(),
                resetSettingsPopupMessage.GetLocalizedResult(),
                new NotificationActionData(() =>
                {
                    SetSettingsToggleValue(true);
                    ResetPageSettings();
                }, resetSettingsPopupConfirmation.GetLocalizedResult()),
                new NotificationActionData(() => SetSettingsToggleValue(true),
                    resetSettingsPopupCancel.GetLocalizedResult()));
            _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(actionablePopupData);
        }

        private void ResetPageSettings()
        {
            foreach (var pageUi in settingsPageUis)
            {
                pageUi.ResetSettings();
            }
        }

        private async UniTask ChangeLeaveButtonTextBasedOnCurrentView()
        {
            // ToggleMenuVisibility creates the new source before activating the object, so the
            // OnEnable that activation triggers waits on a live token. Views other than server
            // select and session leave the label unchanged.
            await UniTask.WaitUntil(() => leaveButton.gameObject.activeInHierarchy, cancellationToken: _internalCts.Token);
            
            // Injected from view controller
            switch (_appViewController.CurrentView)
            {
                case IServerSelectView:
                    leaveButtonText.text = logOutButton.GetLocalizedString();
                    break;
                case ISessionView:
                    leaveButtonText.text = leaveServerButton.GetLocalizedString();
                    break;
            }
        }

        private void OnLeaveButtonPressed()
        {
            // Views matching neither interface queue no popup, though the menu still closes.
            var currentView = _appViewController.CurrentView;
            CloseMenu();

            // Injected from view controller
            switch (currentView)
            {
                case IServerSelectView:
                    _exitFlowPopupNotifications.QueueLogOutPopup();
                    break;
                case ISessionView:
                    _exitFlowPopupNotifications.QueueLeaveServerPopup();
                    break;
            }
        }

        private void SetSettingsToggleValue(bool isOn)
        {
            _settingsMenuToggle.SetToggle(isOn);
        }

        private void CloseMenu()
        {
            SetSettingsToggleValue(false);
        }

        private void OnSettingMenuToggleChanged(bool isOn)
        {
            // Only the off transition acts; turning the toggle on does not show the panel here.
            if (isOn) return;
            ToggleMenuVisibility(false);
        }

        private void ToggleMenuVisibility(bool show)
        {
            // Cancels any pending leave-button wait before the active state changes.
            CancellationTokenSourceUtility.Release(ref _internalCts);
            if (show) _internalCts = new CancellationTokenSource();
            gameObject.SetActive(show);
        }

        private void ManuallyToggleOnCategory<TPageUI>() where TPageUI : SettingsPageUI
        {
            _settingsMenuToggle.SetToggle(true);
            _settingsContextMenu.SetVisibility(false);
            ToggleMenuVisibility(true);
            // The menu hides itself in Awake, so its first showing comes before its Start.
            CreateCategories();
            
            // The type is compared exactly, so a subclass of TPageUI is not matched. Setting isOn
            // raises the category's listener, which shows its page.
            foreach (var (category, pageUi) in _settingsCategoryPageDictionary)
            {
                if (pageUi.GetType() == typeof(TPageUI)) category.isOn = true;
            }
        }

        public void ShowGeneralPage()
        {
            ManuallyToggleOnCategory<GeneralSettings>();
        }

        public void ShowAudioVideoPage()
        {
            ManuallyToggleOnCategory<AudioVideoSettings>();
        }

        public void ShowShortcutsPage()
        {
            ManuallyToggleOnCategory<ShortcutsSettings>();
        }

        public void ShowHelpAndAccountPage()
        {
            ManuallyToggleOnCategory<HelpAccountSettings>();
        }
    }
}
