/*
 * Runs a scene entity for a URL bit. It builds position, move, select and delete behaviour from
 * base-class helpers, unfurls the bit's URL through the configured server, and shows one of three
 * UI prefabs under itself: link, video or image. Construct wires this up and runs the URL handler
 * once for the current URL, and later model URL changes re-enter HandleBitUrlChanged. Each change
 * increments _urlChangeVersion so a late unfurl result is dropped, and SetupSmartUrlUI reuses the
 * current UI when its kind still fits and replaces it otherwise. Edits made in the generated UI
 * flow back through the Change methods into the model, which is then saved.
 */
using JalroLix.AbsurdServer;
using JalroLix.Style;
using Cysharp.Threading.Tasks;
using System;
using System.Linq;
using System.Threading;
using Tangle.Unity;
using UnityEngine;
using Zenject;

namespace Tangle.App.Unity.Entities
{
    public class SmartUrlEntity : BitEntity<SmartUrlBitModel>
    {
        [SerializeField]
        private SmartUrlLoader smartUrlLoader;

        [Space, SerializeField]
        private SmartUrlUI smartUrlLinkPrefab;

        [SerializeField]
        private SmartUrlUI smartUrlVideoPrefab;

        [SerializeField]
        private SmartUrlUI smartUrlImagePrefab;

        /// <summary>
        /// Supplies the auth token and server URI used for unfurling.
        /// </summary>
        private SessionContext _context;

        private RealtimePosition _positionable;
        private IMovable _movable;
        private ISelectable _selectable;
        private IDeletable _deletable;

        private SmartUrlUI _generatedSmartUrl;
        private GameObjectSelect _selectableTargets;

        private SmartUrlUI.Factory _uiFactory;
        private ITangleLogger _logger;
        

        /// <summary>
        /// Set by ChangeBitUrlData so the next handled change unfurls again, even if the URL
        /// matches the stored unfurl data. It is cleared on that unfurl path.
        /// </summary>
        private bool _UrlChangeIsLocal = false;

        /// <summary>
        /// Incremented on every handled URL change so that an older unfurl request finishing late
        /// does not apply its result.
        /// </summary>
        private int _urlChangeVersion = 0;
        
        public override IPositionable Positionable => _positionable;
        public override IMovable Movable => _movable;
        public override ISelectable Selectable => _selectable;
        public override IDeletable Deletable => _deletable;
        /// <summary>
        /// Null until a UI has been generated.
        /// </summary>
        public override ISizable Sizable => _generatedSmartUrl?.Sizable;

        [Inject]
        public void Construct(SessionContext context, SmartUrlUI.Factory uiFactory, ITangleLogger logger)
        {
            _context = context;
            _uiFactory = uiFactory;
            _logger = logger;

            // The positionable is created and bound before CreateDefaultMovable, which takes it as
            // input.
            _positionable = CreateUninitializedDefaultPositionable(Bit.data);
            BindPosition(Bit.data, _positionable);

            // Kept as GameObjectSelect so GenerateSmartUrlUI can swap its targets when the UI is
            // replaced.
            _selectableTargets = CreateDefaultSelectable(smartUrlLoader.SelectTargets) as GameObjectSelect;
            _selectable = _selectableTargets;
            _selectable.OnDeselected += OnDeselected;
            _selectable.OnSelected += OnSelected;

            _movable = CreateDefaultMovable(_positionable);
            _deletable = CreateDefaultDeletable();

            name = $"SmartURL [{Bit.data.Url}]_{Bit.bitId}";

            Bit.data.UrlChanged += HandleBitUrlChanged;
            // The first run passes useCurrentBit true, so stored unfurl data that already has a
            // url is not overwritten.
            HandleBitUrlChanged(Bit.data, null, Bit.data.Url, true);
        }

        public override async UniTask Initialize(CancellationToken cancellationToken)
        {
            await _positionable.Initialize(cancellationToken);
        }

        protected override void OnDisposed()
        {
            // Releases input focus even if the entity is still selected when disposed.
            OnDeselected();

            if (_selectable != null)
            {
                _selectable.OnDeselected -= OnDeselected;
                _selectable.OnSelected -= OnSelected;
            }

            if (Bit != null && Bit.data != null)
            {
                Bit.data.UrlChanged -= HandleBitUrlChanged;

                if (_positionable != null)
                {
                    UnBindPosition(Bit.data, _positionable);
                    _positionable.Dispose();
                }
            }

            base.OnDisposed();
        }

        private void OnSelected()
        {
            FocusManger.GetInputFocus(this);
        }

        private void OnDeselected()
        {
            FocusManger?.ReleaseInputFocus(this);
        }

        /// <summary>
        /// Matches the UrlChanged signature so the handler can be subscribed and unsubscribed, and
        /// it always forwards useCurrentBit false.
        /// </summary>
        private void HandleBitUrlChanged(SmartUrlBitModel smartUrlBitModel, string oldUrl, string newUrl) => HandleBitUrlChanged(smartUrlBitModel, oldUrl, newUrl, false);
        
        /// <summary>
        /// async void, so every exception is caught here. Cancellations are swallowed and all other
        /// exceptions are logged.
        /// </summary>
        private async void HandleBitUrlChanged(SmartUrlBitModel smartUrlBitModel, string oldUrl, string newUrl, bool useCurrentBit = false)
        {
            try
            {
                // A null or empty URL leaves the current UI and loader state untouched.
                if (string.IsNullOrEmpty(newUrl))
                    return;
                
                ToggleLoaderVisibility(true);
                
                var cancelToken = this.GetCancellationTokenOnDestroy();
                // The version is taken before any await. Example: change A takes 1 and change B
                // takes 2; when A's unfurl returns, 1 differs from 2, so only B's result is
                // applied.
                var requestVersion = ++_urlChangeVersion;
                // The video check reads the stored unfurl data, while the image and gif checks
                // read the new URL.
                var isVideoUrl = UnfurlParseUtils.DoesUnfurlContainYoutubeUrl(Bit.data.UnfurlData);
                var isImageUrl = ImageUtils.IsValueLocalImagePath(newUrl);
                var isGifUrl = UnfurlParseUtils.IsURLGif(newUrl);
                
                // When the stored unfurl data already describes this URL and the change was not a
                // local edit, the network call is skipped and the UI is built from the stored
                // data.
                if (newUrl == Bit.data.UnfurlData.url && _UrlChangeIsLocal == false)
                {
                    try
                    {
                        await SetupSmartUrlUI(isVideoUrl || isGifUrl, isImageUrl, cancelToken);
                    }
                    catch (System.OperationCanceledException)
                    {
                        return;
                    }
                }
                else
                {
                    // Cleared here, so a local edit affects only one handled change.
                    _UrlChangeIsLocal = false;
                    
                    var unfurlResult = await UnfurlParseUtils.UnfurlUrlData(newUrl, _context.User.authToken, _context.TangleEnvironmentSettings.AbsurdServerUri, cancelToken);
                    
                    // A newer URL change has started since this request; its result takes over.
                    if (requestVersion != _urlChangeVersion)
                        return;
                    
                    try
                    {
                        if (unfurlResult.TryPickT0(out var unfurlData, out var unfurlError))
                        {
                            // On the first run, stored unfurl data is replaced only if it has no
                            // url.
                            if (useCurrentBit == false || string.IsNullOrEmpty(Bit.data.UnfurlData.url))
                            {
                                Bit.data.UnfurlData = unfurlData;
                                Bit.data.Title = unfurlData.title;
                            }
                            
                            // The kind checks are recomputed from the fresh unfurl data rather
                            // than the values taken before the request.
                            isVideoUrl = UnfurlParseUtils.DoesUnfurlContainYoutubeUrl(unfurlData);
                            isImageUrl = ImageUtils.IsValueLocalImagePath(unfurlData.url);
                            isGifUrl = UnfurlParseUtils.IsURLGif(unfurlData.url);
                            
                            await SetupSmartUrlUI(isVideoUrl || isGifUrl, isImageUrl, cancelToken);
                        }
                        
                        // On failure the title and unfurl data are cleared, except on the first
                        // run, and the plain link UI is shown.
                        if (unfurlError != null)
                        {
                            _logger.Error($"HTTP Error when unfurling data for {name}. Error: {unfurlError.Value}");

                            if (useCurrentBit == false)
                            {
                                Bit.data.Title = string.Empty;
                                Bit.data.UnfurlData = new Unfurl();
                            }
                            
                            await SetupSmartUrlUI(false, false, cancelToken);
                        }
                    }
                    catch (System.OperationCanceledException)
                    {
                        return;
                    }
                }
                
                // The loader is hidden only when the handler reaches this point; every early
                // return leaves it unchanged.
                ToggleLoaderVisibility(false);
            }
            catch (System.OperationCanceledException) { }
            catch (Exception exception)
            {
                _logger.Exception(exception);
            }
        }

        /// <summary>
        /// Keeps the current UI and reprocesses its data when its kind still fits; otherwise
        /// destroys it and builds a new one. Example: a link UI with a video URL is replaced, while
        /// a video UI with a video URL is kept.
        /// </summary>
        private async UniTask SetupSmartUrlUI(bool isVideoUrl, bool isImageUrl, CancellationToken cancellationToken)
        {
            if (_generatedSmartUrl != null)
            {
                if ((_generatedSmartUrl is SmartUrlLink && (isVideoUrl || isImageUrl))
                    || (_generatedSmartUrl is SmartUrlVideo && (isVideoUrl == false))
                    || (_generatedSmartUrl is SmartUrlImage && (isImageUrl == false)))
                {
                    RemoveCurrentSmartUrlUI();
                }
                else
                {
                    await _generatedSmartUrl.ProcessData(cancellationToken);
                    return;
                }
            }

            // Link is the default, and video takes precedence over image when both flags are true.
            var uiPrefab = smartUrlLinkPrefab;

            if (isVideoUrl)
                uiPrefab = smartUrlVideoPrefab;
            else if (isImageUrl)
                uiPrefab = smartUrlImagePrefab;

            _generatedSmartUrl = await GenerateSmartUrlUI(uiPrefab, cancellationToken);
        }

        private void ChangeBitUrlData(string url)
        {
            // Set before the URL is assigned, so the handling of any UrlChanged raised by the
            // assignment unfurls instead of taking the stored-data shortcut.
            _UrlChangeIsLocal = true;
            Bit.data.Url = url;
            SaveBitData();
        }

        private void ChangeBitTitleData(string title)
        {
            Bit.data.Title = title;
            SaveBitData();
        }

        private void ChangeBitColor(Color color)
        {
            Bit.data.Color = color.AsFloat4();
            SaveBitData();
        }

        private void ChangeBitUnfurl(Unfurl unfurlData)
        {
            Bit.data.UnfurlData = unfurlData;
            SaveBitData();
        }

        private void DeleteEntity()
        {
            // Unsyncs the position before the delete request starts.
            Positionable.UnSync();
            Deletable?.Delete(this.GetCancellationTokenOnDestroy());
        }

        private void ToggleLoaderVisibility(bool isLoading)
        {
            // Unity's object check skips a loader that is unassigned or destroyed.
            if (smartUrlLoader)
                smartUrlLoader.ToggleVisibility(isLoading);
        }

        /// <summary>
        /// Callbacks are removed before the UI is destroyed so it cannot call back into this
        /// entity. The caller overwrites _generatedSmartUrl right after this.
        /// </summary>
        private void RemoveCurrentSmartUrlUI()
        {
            _generatedSmartUrl.DeleteClickedCallback -= DeleteEntity;
            if (_generatedSmartUrl.SmartUrlEditUI)
            {
                _generatedSmartUrl.SmartUrlEditUI.UrlTextChangedCallback -= ChangeBitUrlData;
                _generatedSmartUrl.SmartUrlEditUI.TitleTextChangedCallback -= ChangeBitTitleData;
                _generatedSmartUrl.SmartUrlEditUI.ColorChangedCallback -= ChangeBitColor;
            }

            Destroy(_generatedSmartUrl.gameObject);
        }

        /// <summary>
        /// Creates the UI under this entity and points selection at its targets only, deselecting
        /// first so no selection stays on the removed targets. It wires the edit and delete
        /// callbacks and returns only after Load finishes.
        /// </summary>
        private async UniTask<SmartUrlUI> GenerateSmartUrlUI(SmartUrlUI smartUrlUIPrefab, CancellationToken cancellationToken)
        {
            var generatedUI = _uiFactory.Create(smartUrlUIPrefab, Bit, Selectable);
            generatedUI.transform.SetParent(transform);

            // ToArray hands RemoveTargets a copy rather than the live target collection.
            _selectableTargets.RemoveTargets(_selectableTargets.Targets.ToArray());

            if (_selectable.Selected)
                _selectable.Deselect();

            _selectableTargets.AddTargets(generatedUI.SelectTargets);

            if (generatedUI.SmartUrlEditUI != null)
            {
                generatedUI.SmartUrlEditUI.UrlTextChangedCallback += ChangeBitUrlData;
                generatedUI.SmartUrlEditUI.TitleTextChangedCallback += ChangeBitTitleData;
                generatedUI.SmartUrlEditUI.ColorChangedCallback += ChangeBitColor;
            }

            generatedUI.DeleteClickedCallback += DeleteEntity;

            await generatedUI.Load(cancellationToken);
            
            return generatedUI;
        }
    }
}
