/*
 * Fills the help and account page with the signed-in user's email and the application version, and
 * handles its buttons. Most link buttons look up a URL by key through LinkLoader, play a click
 * sound and open the URL. The patcher button closes the settings menu and queues the patcher popup
 * with a callback that reopens this page. The logs button builds a folder path from the company
 * and product names and opens it as a file URL.
 */
using System;
using System.IO;
using System.Linq;
using Tangle.App.Services.AudioFX;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Application = UnityEngine.Application;
using PatcherNotifications = Tangle.App.Update.PatcherNotifications;
using Text = Tangle.Unity.UI.Text.Text;

namespace Tangle.App.Unity.Settings
{
    public class HelpAccountSettings : SettingsPageUI
    {
        public static HelpAccountSettings instance;
        [SerializeField] private Text email;
        [SerializeField] private Text tangleVersion;
        [SerializeField] private Button showLogsButton;

        private Client _client;
        private IAudioFXService _audioFXService;
        private PatcherNotifications _patcherNotifications;
        private SettingsMenu _settingsMenu;
        private SettingsMenuToggle _settingsMenuToggle;

        [Inject]
        public void Construct(Client client, IAudioFXService audioFXService, PatcherNotifications patcherNotifications, SettingsMenu settingsMenu, SettingsMenuToggle settingsMenuToggle)
        {
            _client = client;
            _audioFXService = audioFXService;
            _patcherNotifications = patcherNotifications;
            _settingsMenu = settingsMenu;
            _settingsMenuToggle = settingsMenuToggle;
        }

        public override void Load()
        {
            email.text = _client.Context.User.emailAddress;
            tangleVersion.text = Application.version;
            // AreLogsSupported always returns true, so the logs button is never hidden.
            if (!AreLogsSupported())
                showLogsButton.gameObject.SetActive(false);
        }

        public void ShowPatcherPopup()
        {
            // The menu is closed before the popup is queued. The callback reopens the help and
            // account page once the popup is done with it.
            _settingsMenuToggle.SetToggle(false);
            var callback = new Action(_settingsMenu.ShowHelpAndAccountPage);

            _patcherNotifications.QueuePatcherModalPopup(callback);
        }

        public void ShowSupportTicketPage()
        {
            var url = LinkLoader.GetLinkForButton("ReportIssue");
            OpenUrl(url);
        }

        public void ShowAccountPage()
        {
            var url = LinkLoader.GetLinkForButton("UpdateYourAccount");
            OpenUrl(url);
        }

        public void ShowWebsite()
        {
            var url = LinkLoader.GetLinkForButton("ShowWebsite");
            OpenUrl(url);
        }

        public void ShowTangleGuide()
        {
            var url = LinkLoader.GetLinkForButton("TangleHelp");
            OpenUrl(url);
        }

        public void ShowLogs()
        {
            // The company and product names are passed through TidyPath so that characters not
            // allowed in paths cannot break the folder path. The environment variable is expanded
            // on the next line.
            var logsPath = Path.Combine("%USERPROFILE%/AppData/LocalLow", TidyPath(Application.companyName), TidyPath(Application.productName));
            logsPath = Environment.ExpandEnvironmentVariables(logsPath);

            Application.OpenURL("file:///" + logsPath);
        }

        private bool AreLogsSupported()
        {
            return true;
        }

        /// <summary>
        /// The string ":" is added to the invalid-character list as a sequence of chars, so colons
        /// are split on too. Each such character becomes an underscore, and neighbours are not
        /// merged, so "a::b" gives "a__b".
        /// </summary>
        internal static string TidyPath(string path)
        {
            return string.Join("_", path.Split(Path.GetInvalidPathChars().Concat(":")
                .ToArray()));
        }

        private void OpenUrl(string url)
        {
            _audioFXService.Play(AudioKey.CLICK);
            Application.OpenURL(url);
        }

        /// <summary>
        /// The page shows account details and links only, so resetting it changes nothing.
        /// </summary>
        public override void ResetSettings()
        {
        }
    }
}
