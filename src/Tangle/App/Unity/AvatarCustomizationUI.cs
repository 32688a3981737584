/*
 * Drives an avatar editor screen: it loads a member profile's saved avatar JSON into the avatar,
 * wires the category, item and color pickers to it, and lets the user randomize, reset or save.
 * Setup must run first; it loads the member, sets up the three child UIs, then subscribes to
 * category changes and button clicks. Picker edits flow through OnCustomizationDataSelectionChange
 * into the avatar, and each change compares the current serialization with the profile's stored
 * JSON to enable or disable save and reset. _lastSavedData holds the JSON last loaded or saved,
 * which reset restores, and closing with unsaved differences asks for confirmation through a
 * popup.
 */
using System;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Linq;
using Newtonsoft.Json;
using Tangle.App.UI;
using Tangle.App.Localization;
using Tangle.App.Unity.Localization;
using Tangle.Avatar.Unity;
using Tangle.PersistentData;
using Tangle.UI;
using JalroLix.Core;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;
using Zenject;
using JalroLix.AbsurdServer;

namespace Tangle.App.Unity
{
    public class AvatarCustomizationUI : MonoBehaviour, IAvatarCustomizationUI, IDisposable

    {
        private MemberProfileDirectory _memberProfileDirectory;
        private IMembershipProfileSaveHandler _saveHandler;
        /// <summary>
        /// JSON of the customization as last loaded from the profile or saved. ResetAvatar restores
        /// it, while IsDifferent compares against the profile's AvatarData, which SaveAvatar sets
        /// to the same string.
        /// </summary>
        private string _lastSavedData;

        [SerializeField]
        private Tangle.Avatar.Unity.Avatar avatar;
        public Tangle.Avatar.Unity.Avatar Avatar => avatar;

        [Space]
        [SerializeField]
        private CanvasGroup canvasGroup;
        [SerializeField]
        private Button randomizeButton, resetButton, saveButton;

        [Space]
        [SerializeField]
        private AvatarCategorySelectionUI categorySelectionUI;
        [SerializeField]
        private AvatarCategoryUI categoryUI;
        [SerializeField]
        private AvatarColorSelectionUI colorSelectionUI;
        
        [Space]
        [SerializeField]
        private LocalizedString closeWarningTitle;
        [SerializeField]
        private LocalizedString closeWarningMessage;
        [SerializeField]
        private LocalizedString closeConfirmLabel;
        [SerializeField]
        private LocalizedString closeCancelLabel;

        /// <summary>
        /// Null until ReloadForMember runs and again after Dispose; SetButtonInteractivity and
        /// SaveAvatar read its data without a null check, so they need a loaded member.
        /// </summary>
        public MembershipProfile<MemberProfileData> CurrentMembership { get; private set; }

        public event Action AvatarReset;
        public event Action AvatarSaved;
        public event Action AvatarRandomized;
        public event Action AvatarClothingChanged; //Play Clothes Change SFX
        public event Action AvatarBodyFeatureChanged; //Play Body Feature SFX

        private Server _currentServer;
        private SessionContext _sessionContext;

        private INotificationService _notifications;
        private ILocalizationProvider _localization;

        //Creates a dependency to IMembershipProfileSaveHandler.
        //However, it can be mitigated by settings a default IMembershipProfileSaveHandler implementation.
        [Inject]
        public void Construct(INotificationService notifications, ILocalizationProvider localization, IMembershipProfileSaveHandler saveHandler)
        {
            _notifications = notifications;
            _localization = localization;
            _saveHandler = saveHandler;
        }

        /// <summary>
        /// Clearing CurrentMembership makes a later Close only hide the object. The child checks
        /// use Unity's object truthiness, so teardown is skipped for destroyed components.
        /// </summary>
        public void Dispose()
        {
            CurrentMembership = null;

            if (categorySelectionUI)
            {
                categorySelectionUI.CategorySelectionChanged -= OnCategorySelectionChanged;
                categorySelectionUI.Teardown();
            }
            if (categoryUI)
            {
                categoryUI.Teardown();
            }
        }

        public async UniTask Setup(Server server, MembershipProfile<MemberProfileData> membershipProfile, System.Threading.CancellationToken cancellationToken)
        {
            // The member is loaded first so avatar.Customization.Data already holds their saved
            // avatar when categoryUI receives it; savePrevious is false because nothing was loaded
            // before.
            await ReloadForMember(server, membershipProfile, false, cancellationToken);

            // Category selection is set up before the others because categoryUI and
            // colorSelectionUI are given its current CategorySelection.
            await categorySelectionUI.Setup(CategoryDataIndex.DefaultIndex, _localization);

            await categoryUI.Setup(categorySelectionUI.CategorySelection,
                avatar.Customization.Data,
                OnCustomizationDataSelectionChange, _localization);

            await colorSelectionUI.Setup(avatar.Customization,
                categorySelectionUI.CategorySelection,
                CustomizationDataIndex.DefaultIndex, OnCustomizationDataSelectionChange);

            // The handler is subscribed only after all child UIs are set up, and the current
            // category is then loaded explicitly.
            categorySelectionUI.CategorySelectionChanged += OnCategorySelectionChanged;

            await HandleCategoryChange(categorySelectionUI.CategorySelection);

            // Each button's clicks become an async stream consumed with ForEachAwait, which awaits
            // one handler before taking the next click; the streams end when this object is
            // destroyed.
            randomizeButton.onClick.OnInvokeAsAsyncEnumerable(this.GetCancellationTokenOnDestroy()).ForEachAwaitWithCancellationAsync(async (_, token) =>
            {
                await RandomizeAvatar(this.GetCancellationTokenOnDestroy());
            }).Forget();

            resetButton.onClick.OnInvokeAsAsyncEnumerable(this.GetCancellationTokenOnDestroy()).ForEachAwaitWithCancellationAsync(async (_, token) =>
            {
                await ResetAvatar(this.GetCancellationTokenOnDestroy());
            }).Forget();

            saveButton.onClick.OnInvokeAsAsyncEnumerable(this.GetCancellationTokenOnDestroy()).ForEachAwaitWithCancellationAsync(async (_, token) =>
            {
                await SaveAvatar(this.GetCancellationTokenOnDestroy());
            }).Forget();
        }

        public void Show() => gameObject.SetActive(true);

        /// <summary>
        /// async void so it can be called like a plain UI action; with no member loaded it just
        /// hides.
        /// </summary>
        public async void Close()
        {
            if (CurrentMembership == null)
            {
                gameObject.SetActive(false);
                return;
            }
            if (IsDifferent(CurrentMembership.data))
            {
                // Confirming hides the editor and reloads the profile's stored data, discarding
                // edits; the cancel action is null, so the editor stays open.
                await _notifications.QueuePopup<ActionablePopUp, ActionablePopUpData>(new ActionablePopUpData(
                        closeWarningTitle.GetLocalizedResult(), closeWarningMessage.GetLocalizedResult(),
                        new NotificationActionData(async () =>
                        {
                            gameObject.SetActive(false);
                            if (CurrentMembership != null)
                            {
                                // default here is savePrevious = false, so unsaved edits are
                                // dropped rather than saved.
                                await ReloadForMember(_currentServer, CurrentMembership, default,
                                        this.GetCancellationTokenOnDestroy());
                            }
                        }, closeConfirmLabel.GetLocalizedResult()),
                        new NotificationActionData(null, closeCancelLabel.GetLocalizedResult())));
            }
            else
            {
                gameObject.SetActive(false);
                // Reloads even when nothing changed, so the avatar is rebuilt from the profile's
                // stored data.
                if (CurrentMembership != null) await ReloadForMember(_currentServer, CurrentMembership, default, this.GetCancellationTokenOnDestroy());
            }
        }

        /// <summary>
        /// async void bridge from the event to the awaitable HandleCategoryChange.
        /// </summary>
        private async void OnCategorySelectionChanged(CategoryData categoryData)
        {
            await HandleCategoryChange(categoryData);
        }

        /// <summary>
        /// The sound event is picked from the currently selected category, not from args. Each
        /// non-null item in the new data is set and applied by its own type; a null list or null
        /// entries are skipped.
        /// </summary>
        private async UniTask HandleCustomizationDataChange(CustomizationChangedArgs args)
        {
            using (canvasGroup.InteractableScope(false))
            {
                switch (categorySelectionUI.CategorySelection.CategorySFX)
                {
                    case CategoryData.SFXType.BodyFeatures:
                        AvatarBodyFeatureChanged?.Invoke();
                        break;
                    case CategoryData.SFXType.Clothing:
                        AvatarClothingChanged?.Invoke();
                        break;
                    case CategoryData.SFXType.None:
                        break;
                }

                if (args.NewCustomizationData != null)
                {
                    foreach (CustomizationData data in args.NewCustomizationData)
                    {
                        if (data != null)
                        {
                            avatar.Customization.SetData(data);
                            await avatar.Customization.Apply(data.GetType(), true);
                        }
                    }
                }
            }

            //This is necessary because HandleCategoryChange sets the canvas group interactable to false
            //and the user's input on the customization UI canvas group that triggerd this method has not finished yet.
            canvasGroup.interactable = true;

            SetButtonInteractivity();
        }

        //This method should always be called for changing customization
        private async UniTask HandleCategoryChange(CategoryData categoryData)
        {
            //Just in case this method is called again before it finished last call, making the canvas group non interactable
            //prevents user input
            using (canvasGroup.InteractableScope(false))
            {
                //All child ui elements sub to their parent for selection changes and call their own methods in an event driven way.
                //However, the child ui element's methods are async voids and the 
                //ui elements are asynchornous internally. So the code below has to wait for all 
                //of them to finish before allowing user input.
                await UniTask.WhenAll(
                    categoryUI.LoadCategory(categoryData),
                    colorSelectionUI.LoadCategory(categoryData)
                );
            }
            canvasGroup.interactable = true;
        }

        private async void OnCustomizationDataSelectionChange(CustomizationChangedArgs args)
        {
            await HandleCustomizationDataChange(args);
        }

        /// <summary>
        /// The previous member is saved only when savePrevious is true and their avatar differs,
        /// and that save uses the old handler because the swap happens afterwards. The new member's
        /// JSON becomes the reset baseline and is applied, and the pickers reload only when a
        /// category is already selected.
        /// </summary>
        public async System.Threading.Tasks.Task ReloadForMember(Server server, MembershipProfile<MemberProfileData> membershipProfile, bool savePrevious, System.Threading.CancellationToken cancellationToken, IMembershipProfileSaveHandler newSaveHandler = null)
        {
            if (savePrevious && CurrentMembership != null && IsDifferent(CurrentMembership.data))
                await SaveAvatar(cancellationToken);

            if (newSaveHandler != null)
                _saveHandler = newSaveHandler;
            using (canvasGroup.InteractableScope(false))
            {
                CurrentMembership = membershipProfile;
                _currentServer = server;
                // The stored string is used as-is both as the reset baseline and as the data fed
                // to SetData.
                _lastSavedData = CurrentMembership.data.AvatarData;
                avatar.Customization.SetData(_lastSavedData);
                await avatar.Customization.Apply(cancellationToken, true);

                if (categorySelectionUI.CategorySelection != null)
                    await HandleCategoryChange(categorySelectionUI.CategorySelection);
            }

            SetButtonInteractivity();
        }

        /// <summary>
        /// Uses the same JsonConvert serialization as IsDifferent and SaveAvatar, so its output is
        /// comparable to the stored AvatarData.
        /// </summary>
        public string SerializeCustomizationData()
        {
            return JsonConvert.SerializeObject(Avatar.Customization.Data);
        }

        public async UniTask ResetAvatar(System.Threading.CancellationToken cancellationToken)
        {
            // The linked source cancels when either the caller's token or the destroy token fires,
            // and is disposed at the end of the method.
            using var linkedCTS = cancellationToken.CreateLinkedCTS(this.GetCancellationTokenOnDestroy());

            // Raised before the avatar is changed, so listeners see it even if applying is later
            // cancelled.
            AvatarReset?.Invoke();

            using (canvasGroup.InteractableScope(false))
            {
                avatar.Customization.SetData(_lastSavedData);
                await avatar.Customization.Apply(linkedCTS.Token, true);
            }

            SetButtonInteractivity();
        }

        public async UniTask RandomizeAvatar(System.Threading.CancellationToken cancellationToken)
        {
            using var linkedCTS = cancellationToken.CreateLinkedCTS(this.GetCancellationTokenOnDestroy());

            AvatarRandomized?.Invoke();

            using (canvasGroup.InteractableScope(false))
            {

                // Data is first restored to defaults and then randomized from the default index,
                // and the whole customization is applied once at the end.
                avatar.Customization.Data.OverwriteFromDefault();
                avatar.Customization.RandomizeData(CustomizationDataIndex.DefaultIndex);

                await avatar.Customization.Apply(linkedCTS.Token, true);
            }

            SetButtonInteractivity();
        }

        public async UniTask SaveAvatar(System.Threading.CancellationToken cancellationToken)
        {
            using var linkedCTS = cancellationToken.CreateLinkedCTS(this.GetCancellationTokenOnDestroy());

            using (canvasGroup.InteractableScope(false))
            {
                // The JSON is computed once and stored in both places, so IsDifferent returns
                // false right after: stored AvatarData equals the fresh serialization, and save
                // and reset become disabled.
                _lastSavedData = JsonConvert.SerializeObject(avatar.Customization.Data);
                CurrentMembership.data.AvatarData = _lastSavedData;
                await _saveHandler.Save(_currentServer, CurrentMembership, linkedCTS.Token);
            }

            SetButtonInteractivity();
            // Raised only after the save handler completes; if Save throws, the event is skipped
            // although the profile already holds the new JSON.
            AvatarSaved?.Invoke();
        }

        private void SetButtonInteractivity()
        {
            // Save and reset always share one flag: both are enabled exactly when the avatar has
            // unsaved changes.
            bool isDifferent = IsDifferent(CurrentMembership.data);
            saveButton.interactable = isDifferent;
            resetButton.interactable = isDifferent;
        }

        public bool IsDifferent(MemberProfileData memberProfileData)
        {
            // Exact string comparison: the avatar counts as changed whenever its current
            // serialization differs in any character from the given AvatarData.
            return memberProfileData.AvatarData != JsonConvert.SerializeObject(avatar.Customization.Data);
        }
    }
}
