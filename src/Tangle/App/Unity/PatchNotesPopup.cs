/*
 * Patch-notes pop-up that shows a release date and two text links, one to a help desk and one to
 * the release notes of the given version. Configure stores the data and resolves both localized
 * link texts. It passes each text to TextLinkButton.Setup with a link id, and only after both are
 * set up does it subscribe LinkPressed, which opens the URL that matches the id. Dismiss also runs
 * the cancel action from the data.
 */
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using UnityEngine;
using UnityEngine.Localization;

namespace Tangle.App.Unity {
    public class PatchNotesPopup : PopUp {
        [SerializeField] private string helpdeskURL = "https://helpdesk.example/";
        [Space,Header("Custom Patch Popup Settings")]
        [SerializeField] 
        private TextLinkButton releaseNotesButton;
        [SerializeField] private TextLinkButton helpDeskButton;
        [SerializeField] private TMPro.TextMeshProUGUI date;

        [Header("Localization")] 
        [SerializeField] private LocalizedString helpdeskTitle;
        [SerializeField] private LocalizedString releaseNotes;
        
        [Header("Sound FX")] 
        [SerializeField] private SoundCue clickLinkSound;
        
        private System.Action _cancelPopupAction;
        private System.Threading.CancellationToken _cancellationToken;
        private string _releaseNotesURL;
        
        private const string HELPDESK_LINK_ID = "helpdesk";
        private const string RELEASE_NOTES_LINK_ID = "releaseNotes";
        
        protected override async void Configure(UI.IPopUpData data) {
            PatchNotesPopupData patchNotesData = (PatchNotesPopupData)data;
            _releaseNotesURL = patchNotesData.ReleaseNotesLink;
            date.text = patchNotesData.ReleaseDate;
            _cancelPopupAction = patchNotesData.CancelAction;
            
            // Passing the literal "{0}" and "{1}" as arguments leaves those placeholders in the
            // localized text, so TextLinkButton can later fill them with the link's opening and
            // closing tags.
            string helpDeskTitle = await helpdeskTitle.GetLocalizedStringAsync("{0}", "{1}");
            helpDeskButton.Setup(helpDeskTitle, HELPDESK_LINK_ID);
            string releaseNotesTitle = await releaseNotes.GetLocalizedStringAsync("{0}", "{1}", "{2}");
            releaseNotesButton.Setup(releaseNotesTitle,RELEASE_NOTES_LINK_ID, patchNotesData.VersionNumber);
            
            helpDeskButton.OnButtonPressed += LinkPressed;
            releaseNotesButton.OnButtonPressed += LinkPressed;
        }

        private void OnDestroy() {
            helpDeskButton.OnButtonPressed -= LinkPressed;
            releaseNotesButton.OnButtonPressed -= LinkPressed;
        }

        /// <summary>
        /// The dismiss button, a blocker click and the cancel input all end here, so the cancel
        /// action runs on any of these dismissals, after the base teardown.
        /// </summary>
        public override void Dismiss() {
            base.Dismiss();
            _cancelPopupAction?.Invoke();
        }

        private void LinkPressed(string id) {
            if (id == HELPDESK_LINK_ID)
                Application.OpenURL(helpdeskURL);
            if (id == RELEASE_NOTES_LINK_ID)
                Application.OpenURL(_releaseNotesURL);
            
            // The sound plays for any id, including one that matches neither link.
            AudioManager.Play(clickLinkSound);
        }
    }
}
