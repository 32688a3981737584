/*
 * Base component for a link card: it shows a URL's title and link text, tints itself from the
 * model's color, and offers open, edit and delete actions through clicks, buttons and a context
 * menu. Construct receives the bit model, the selection state and services. Load then hides the
 * card, subscribes to model and selection events, wires the buttons, awaits the virtual
 * ProcessData that subclasses extend, and shows the card again. Selection drives editing:
 * BeginEdit selects first, and deselection or multi-selection ends the edit. OnDestroy removes
 * every subscription Load added.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core.Unity;
using JalroLix.Style;
using JalroLix.UI;
using Cysharp.Threading.Tasks;
using Tangle.App.Queue;
using Tangle.App.Services.AudioFX;
using Tangle.App.Unity.Entities;
using Tangle.App.UI;
using Tangle.UI;
using Tangle.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using VG = UnityEngine.UI.VerticalLayoutGroup;
using UnityEngine.Localization;
using UnityEngine.ResourceManagement.AsyncOperations;
using Zenject;

namespace Tangle.App.Unity
{
    /// <summary>
    /// ToggleVisibility depends on a CanvasGroup on this GameObject for both fading and click
    /// blocking.
    /// </summary>
    [RequireComponent(typeof(CanvasGroup))]
    public abstract class SmartUrlUI : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IContextMenuItemProvider
    {
        [SerializeField] private GameObject[] selectTargets;

        // UI
        [Header("UI")] [SerializeField] private TextMeshProUGUI title;
        [SerializeField] private GameObject titleContainer;
        [SerializeField] private TextMeshProUGUI link;
        [SerializeField] private GameObject backline;
        [SerializeField] private Button openUrlButton;
        [SerializeField] private Image openUrlHitboxImage;
        [Space] 
        [SerializeField] private GameObject hoverButtonContainer;
        [SerializeField] private Button editButton;
        [SerializeField] private Button deleteButton;
        
        [SerializeField] private GameObject hyperlinkIcon;

        // Components
        [Header("Components")] 
        [SerializeField] private SmartUrlEditUI smartUrlEditUI;
        
        // Styling
        [Header("Styling")] 
        [SerializeField] private StyleComponent styleComponent;
        /// <summary>
        /// Used in edit mode, and outside it whenever the title is non-blank.
        /// </summary>
        [SerializeField] private StylePropertyReference<float> linkNormalFontSize;
        /// <summary>
        /// Used only outside edit mode when the title is blank and the link text stands alone.
        /// </summary>
        [SerializeField] private StylePropertyReference<float> linkExclusiveFontSize;
        
        // Localization
        [Header("Localization")] 
        [SerializeField] private LocalizedString openUrlContextMenuLocalizedString;
        [SerializeField] private LocalizedString editContextMenuLocalizedString;
        
        // Bit Model
        protected SmartUrlBitModel SmartUrlBitModel;
        private CanvasGroup _canvasGroup;
        protected ISelectable _selectable;
        protected ITangleLogger Logger;
        /// <summary>
        /// Each one is reapplied after every color change so it picks up the new CustomFormat.
        /// </summary>
        private Stylable[] _stylables;
        private IAudioFXService _sfxService;
        private Observer _openUrlButtonObserver;
        protected UnityTextureCache _textureCache;
        protected ISizable _sizable;
        
        public event Action? DeleteClickedCallback;

        public ISizable Sizable => _sizable;

        public GameObject[] SelectTargets { get => selectTargets; }
        
        /// <summary>
        /// Whitespace-only titles count as empty, the same test ConfigureLinkAndTextUI uses to pick
        /// the layout.
        /// </summary>
        protected bool IsTitleEmpty() => string.IsNullOrWhiteSpace(title.text);

        protected TextMeshProUGUI Title => title;

        public SmartUrlEditUI SmartUrlEditUI => smartUrlEditUI;
        
        /// <summary>
        /// Zenject calls this on injection; Load reads SmartUrlBitModel and _selectable without
        /// null checks, so this must run before Load.
        /// </summary>
        [Zenject.Inject]
        public void Construct(Bit<SmartUrlBitModel> bit, ISelectable selectable, Stylable[] stylables, IAudioFXService sfxService, HttpRequestQueue requestQueue, UnityTextureCache unityTextureCache, ITangleLogger logger)
        {
            SmartUrlBitModel = bit.data;
            this._selectable = selectable;
            this._sfxService = sfxService;
            this._stylables = stylables;
            _textureCache = unityTextureCache;
            Logger = logger;
        }

        /// <summary>
        /// The linked token is cancelled when either the caller cancels or this GameObject is
        /// destroyed. The card stays hidden while it is set up, and if ProcessData throws or is
        /// cancelled, ToggleVisibility(true) is skipped and the card remains invisible and
        /// unclickable.
        /// </summary>
        public virtual async UniTask Load(CancellationToken cancellationToken)
        {
            using var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, this.GetCancellationTokenOnDestroy());

            TryGetComponent(out _canvasGroup);
            ToggleVisibility(false);

            // Subscribed before ProcessData, which also calls both handlers directly once so the
            // current values show without waiting for a change.
            SmartUrlBitModel.TitleChanged += HandleBitTitleDataChanged;
            SmartUrlBitModel.ColorChanged += HandleColorChanged;
            name = SmartUrlBitModel.Url;

            if (openUrlButton != null)
            {
                // The observer hands over PointerEventData, which lets OnUrlHotspotClicked tell
                // mouse buttons apart.
                _openUrlButtonObserver = new JalroLix.UI.Observer(openUrlButton.gameObject);
                _openUrlButtonObserver.Click(OnUrlHotspotClicked);
            }

            // Deselecting before the handlers below are attached means this reset doesn't run
            // OnSelectionChanged or EndEdit.
            if (_selectable.Selected) _selectable.Deselect();
            
            _selectable.OnSelected += OnSelectionChanged;
            _selectable.OnDeselected += OnSelectionChanged;
            _selectable.OnMultiSelected += OnMultiSelected;
            if (editButton != null) editButton.onClick.AddListener(BeginEdit);
            if (deleteButton != null) deleteButton.onClick.AddListener(DeleteButtonClicked);

            await ProcessData(linkedCts.Token);
                
            ToggleVisibility(true);
        }

        /// <summary>
        /// Every removal is guarded, because the component can be destroyed before Construct or
        /// Load has run. Overrides must call this base method to drop the model and selection
        /// subscriptions.
        /// </summary>
        public virtual void OnDestroy()
        {
            if (_selectable != null)
            {
                _selectable.OnSelected -= OnSelectionChanged;
                _selectable.OnDeselected -= OnSelectionChanged;
                _selectable.OnMultiSelected -= OnMultiSelected;
            }
            
            if (SmartUrlBitModel != null)
            {
                SmartUrlBitModel.TitleChanged -= HandleBitTitleDataChanged;
                SmartUrlBitModel.ColorChanged -= HandleColorChanged;
                SmartUrlBitModel = null!;
            }

            _openUrlButtonObserver?.Stop();

            if (editButton) editButton.onClick.RemoveListener(BeginEdit);
            if (deleteButton) deleteButton.onClick.RemoveListener(DeleteButtonClicked);
        }

        /// <summary>
        /// Leaves any edit in progress, clears selection, then pushes the current color and title
        /// through the same handlers the change events use. Overrides await this first and then add
        /// their own loading.
        /// </summary>
        public virtual async UniTask ProcessData(CancellationToken cancellationToken)
        {
            if (smartUrlEditUI != null && smartUrlEditUI.InEditMode) 
                smartUrlEditUI.EndEdit();
                
            if (_selectable.Selected) _selectable.Deselect();
            // The handler reads only the new color, so default stands in for the old one; the null
            // old title below works the same way.
            HandleColorChanged(SmartUrlBitModel, default, SmartUrlBitModel.Color);
            HandleBitTitleDataChanged(SmartUrlBitModel, null!, SmartUrlBitModel.Title);

            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Writes the new title, then recomputes the title and link layout keeping the current edit
        /// state. Errors are logged rather than thrown, so they don't propagate into whatever
        /// raised TitleChanged.
        /// </summary>
        private void HandleBitTitleDataChanged(SmartUrlBitModel smartUrlBitModel, string oldTitle, string newTitle)
        {
            try
            {
                if (title != null)
                {
                    title.text = newTitle;
                }

                if (SmartUrlEditUI != null)
                    ConfigureLinkAndTextUI(SmartUrlEditUI.InEditMode);
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// Maps the model color to a design-system color for the component's style, stores its
        /// lower-cased string form as CustomFormat, then reapplies each stylable. Without a
        /// styleComponent it returns before touching the stylables.
        /// </summary>
        private void HandleColorChanged(SmartUrlBitModel smartUrlBitModel, Float4 oldColor, Float4 newColor)
        {
            if (styleComponent == null) return;
            
            try
            {
                var color = newColor.AsColor();
                var designColor = DesignSystemColorUtility.GetDesignColor(color, styleComponent.Style);
                styleComponent.CustomFormat = designColor.ToString().ToLower();

                foreach (var stylable in _stylables) 
                { 
                  stylable.ApplyStyle();
                }
            }
            catch (Exception e)
            {
                Logger.Exception(e);
            }
        }

        /// <summary>
        /// Editing is tied to selection, so the item is selected first; if that leaves it part of a
        /// multi-selection, no edit starts. The open-url button and its hitbox stop taking clicks
        /// so interacting with the edit fields can't open the link, and the edit UI receives the
        /// model's current URL, title and color.
        /// </summary>
        private void BeginEdit()
        {
            if (!_selectable.Selected) _selectable.Select();
            if (_selectable.MultiSelected) return;
            
            ConfigureLinkAndTextUI(true);

            if (openUrlButton != null) openUrlButton.interactable = false;
            if (openUrlHitboxImage != null) openUrlHitboxImage.raycastTarget = false;
            if (editButton != null) editButton.gameObject.SetActive(false);
            
            if (smartUrlEditUI != null) smartUrlEditUI.BeginEdit(SmartUrlBitModel.Url, SmartUrlBitModel.Title, SmartUrlBitModel.Color.AsColor());
        }

        /// <summary>
        /// Undoes each change BeginEdit made to the same components and ends the edit UI's own edit
        /// state.
        /// </summary>
        private void EndEdit()
        {
            ConfigureLinkAndTextUI(false);
            
            if (openUrlButton != null) openUrlButton.interactable = true;
            if (openUrlHitboxImage != null) openUrlHitboxImage.raycastTarget = true;
            if (editButton != null) editButton.gameObject.SetActive(true);
            if (smartUrlEditUI != null) smartUrlEditUI.EndEdit();
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            
        }

        /// <summary>
        /// Handles both selection and deselection: hover buttons show only for a single selection.
        /// Reselection while editing keeps the edit open; losing selection ends it.
        /// </summary>
        private void OnSelectionChanged()
        {
            if (hoverButtonContainer != null) hoverButtonContainer.SetActive(_selectable.Selected && !_selectable.MultiSelected);
            if (hyperlinkIcon != null) hyperlinkIcon.SetActive(true);
            
            if (!_selectable.Selected && hoverButtonContainer != null && hoverButtonContainer.activeInHierarchy)
                hoverButtonContainer.SetActive(false);

            if (_selectable.Selected && smartUrlEditUI != null && smartUrlEditUI.InEditMode)
                return;

            if (!_selectable.Selected) EndEdit();
        }

        /// <summary>
        /// Joining a multi-selection always ends editing and hides the hover buttons.
        /// </summary>
        private void OnMultiSelected()
        {
            if (hoverButtonContainer != null) hoverButtonContainer.SetActive(_selectable.Selected && !_selectable.MultiSelected);
            if (smartUrlEditUI != null) smartUrlEditUI.EndEdit();
            EndEdit();
        }

        /// <summary>
        /// QualifyUrl yields either a usable URL, passed to Application.OpenURL, or a failure that
        /// is logged with the raw model URL. Protected so subclasses can reuse it.
        /// </summary>
        protected void OpenUrl()
        {
            UrlUtils.QualifyUrl(SmartUrlBitModel.Url).Switch(Application.OpenURL, notUri =>
            {
                Logger.Error($"Can't open URL because it is invalid. URL: {SmartUrlBitModel.Url}. Error {notUri}");
            });
        }
        
        /// <summary>
        /// Middle clicks are ignored, right clicks only select the card, and every other button
        /// opens the URL.
        /// </summary>
        private void OnUrlHotspotClicked(PointerEventData pointerEventData)
        {
            if (pointerEventData.button == PointerEventData.InputButton.Middle) return;
            
            if (pointerEventData.button == PointerEventData.InputButton.Right)
            {
                _selectable.Select();
                return;
            }
            
            OpenUrl();
        }
        
        /// <summary>
        /// Nothing here removes the card; DeleteClickedCallback's subscribers receive the click,
        /// with Logger.Exception handed to SafeInvoke, and the delete sound plays afterwards.
        /// </summary>
        protected void DeleteButtonClicked()
        {
            DeleteClickedCallback?.SafeInvoke(Logger.Exception);
            
            _sfxService.Play(AudioKey.ITEM_DELETE, 1f);
        }
        
        /// <summary>
        /// In edit mode the title container shows, the link icon hides and the link uses the normal
        /// size. Otherwise, a blank title shows the full URL at the exclusive size, while a
        /// non-blank title with a parsed host shows just the host at the normal size.
        /// titleContainer, hyperlinkIcon and link are used unchecked, so they must be assigned
        /// whenever title is.
        /// </summary>
        protected virtual void ConfigureLinkAndTextUI(bool inEditMode)
        {
            if (title == null) return;
            
            var titleIsEmpty = string.IsNullOrWhiteSpace(title.text);
            titleContainer.SetActive(inEditMode || !titleIsEmpty);

            if (inEditMode)
            {
                hyperlinkIcon.SetActive(false);
                link.fontSize = linkNormalFontSize.Value();
            }
            else
            {
                hyperlinkIcon.SetActive(true);
                link.fontSize = titleIsEmpty ? linkExclusiveFontSize.Value() : linkNormalFontSize.Value();
                // The bool result is ignored; a null host falls back to the full URL below.
                UrlUtils.TryGetUrlHost(SmartUrlBitModel.Url, out var host);
                link.text = titleIsEmpty || host == null
                    ? SmartUrlBitModel.Url
                    : host;
            }
        }

        /// <summary>
        /// Alpha and blocksRaycasts hide the card and stop clicks without deactivating the
        /// GameObject. The CanvasGroup is fetched here too because this can run before Load caches
        /// it.
        /// </summary>
        protected void ToggleVisibility(bool isVisible)
        {            
            if (!_canvasGroup) TryGetComponent(out _canvasGroup);

            _canvasGroup.alpha = isVisible ? 1 : 0;
            _canvasGroup.blocksRaycasts = isVisible;
        }

        /// <summary>
        /// Zenject factory whose Create takes a SmartUrlUI, the bit and the selectable, in that
        /// order, and returns a SmartUrlUI.
        /// </summary>
        public class Factory : PlaceholderFactory<SmartUrlUI, Bit<SmartUrlBitModel>, ISelectable, SmartUrlUI>
        {
        }
        
        /// <summary>
        /// Adds an open item when its localized string resolves, and an edit item only when an edit
        /// UI exists and isn't already editing.
        /// </summary>
        public void ProvideMenuItems(List<ContextMenuItem> items, Float2 screenPoint)
        {
            if (openUrlContextMenuLocalizedString != null && openUrlContextMenuLocalizedString.GetLocalizedString() != null)
            {
                var item = new ContextMenuItem(openUrlContextMenuLocalizedString.GetLocalizedString(), OpenUrl);
                items.Add(item);
            }

            if (editContextMenuLocalizedString != null && editContextMenuLocalizedString.GetLocalizedString() != null && smartUrlEditUI != null && !smartUrlEditUI.InEditMode)
            {
                var item = new ContextMenuItem(editContextMenuLocalizedString.GetLocalizedString(), BeginEdit);
                items.Add(item);
            }
        }
    }
}
