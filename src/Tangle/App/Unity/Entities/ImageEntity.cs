/*
 * Scene entity for an image bit. Construct builds the default selection, position, movement and
 * delete components, subscribes to the bit's upload and size events, and starts loading the
 * current upload. The texture is fetched through the texture cache from the server's files
 * endpoint. When it arrives, the aspect ratio is applied and a sizable is created. Initialize must
 * be awaited to start the realtime position. OnDisposed undoes the subscriptions, releases any
 * pending download and destroys the texture.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using Cysharp.Threading.Tasks;
using Tangle.App.Services.AudioFX;
using Tangle.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

namespace Tangle.App.Unity.Entities
{
    public class ImageEntity : BitEntity<ImageBitModel>
    {
        [SerializeField] private RawImage image;
        [SerializeField] private AspectRatioFitter aspectRatioFitter;
        [SerializeField] private GameObject[] selectTargets;
        [SerializeField] private Button deleteButton;
        [SerializeField] private GameObject deleteButtonBase;
        
        // Private Local Data
        private CancellationTokenSource _newUploadCancellation;
        
        // Additional Containers
        private RealtimePosition _positionable;
        private IMovable _movable;
        private ISelectable _selectable;
        private IDeletable _deletable;
        /// <summary>
        /// Stays null until an image has loaded successfully.
        /// </summary>
        private ISizable _sizable;
        
        private SessionContext _context;
        private ITangleLogger _logger;
        private UnityTextureCache _cacheManager;
        private IAudioFXService _fx;

        public override IPositionable Positionable => _positionable;
        public override IMovable Movable => _movable;
        public override ISelectable Selectable => _selectable;
        public override IDeletable Deletable => _deletable;
        public override ISizable Sizable => _sizable;

        [Zenject.Inject]
        public void Construct(SessionContext context, ITangleLogger logger, UnityTextureCache cacheManager, IAudioFXService fx)
        {
            _context = context;
            _logger = logger;
            _cacheManager = cacheManager;
            _fx = fx;
            
            // Putting the bit id in the name distinguishes image objects in the hierarchy.
            name = $"Image_{Bit.bitId}";

            // Default Containers, Might we replaced if bit has persistence
            _selectable = CreateDefaultSelectable(selectTargets);
            // These three subscriptions are removed in OnDisposed.
            _selectable.OnDeselected += OnDeselected;
            _selectable.OnSelected += OnSelected;
            _selectable.OnMultiSelected += OnMultiSelected;
            
            // Starts at the bit's stored position but stays uninitialized until Initialize runs.
            _positionable = CreateUninitializedDefaultPositionable(Bit.data);
            BindPosition(Bit.data, _positionable);
            
            _movable = CreateDefaultMovable(_positionable);

            _deletable = CreateDefaultDeletable();
            
            // Event Bindings
            deleteButton.onClick.AddListener(OnDeleteButtonClicked);
            Bit.data.UploadChanged += HandleRemoteUploadChanged;
            // Remote size changes are forwarded by the base class to Sizable.
            BindBitSize(Bit.data);
            
            // Initialize with what we currently have
            HandleRemoteUploadChanged(Bit.data, default, Bit.data.Upload);
        }
        
        /// <summary>
        /// Callers must await this after Construct before relying on realtime movement.
        /// </summary>
        public override async UniTask Initialize(CancellationToken cancellationToken)
        {
            await _positionable.Initialize(cancellationToken);
        }

        protected override void OnDisposed()
        {
            // Releases input focus first in case this entity holds it.
            OnDeselected();
            if (_selectable!= null)
            {
                _selectable.OnDeselected -= OnDeselected;
                _selectable.OnSelected -= OnSelected;
                _selectable.OnMultiSelected -= OnMultiSelected;
            }

            if (Bit.data != null)
            {
                Bit.data.UploadChanged -= HandleRemoteUploadChanged;
                UnBindBitSize(Bit.data);
                
                if (_positionable!=null)
                {
                    UnBindPosition(Bit.data, _positionable);
                    _positionable.Dispose();
                }
            }

            // Sizable is null if no image ever loaded, so there is nothing to unbind.
            if (Sizable != null) UnBindSizable(_sizable);
            
            // Drops any in-flight download token before the texture is destroyed.
            CancellationTokenSourceUtility.Release(ref _newUploadCancellation);
            deleteButton.onClick.RemoveListener(OnDeleteButtonClicked);
            
            // Dispose allocated content
            Destroy(image.texture);
            
            base.OnDisposed();
        }

        private void OnSelected()
        {
            // Selection takes input focus, so FocusChanged fires for this entity.
            FocusManger.GetInputFocus(this);
        }

        private void OnDeselected()
        {
            FocusManger?.ReleaseInputFocus(this);
        }
        
        /// <summary>
        /// Each upload change replaces the token source, so every download gets its own token.
        /// Exceptions are handled in the awaited method, so none escape this async void.
        /// </summary>
        private async void HandleRemoteUploadChanged(ImageBitModel model, Upload oldUpload, Upload newUpload)
        {
            CancellationTokenSourceUtility.Release(ref _newUploadCancellation);
            _newUploadCancellation = new CancellationTokenSource();
            await HandleRemoteUploadChangedAsync(newUpload, _newUploadCancellation.Token);
        }

        /// <summary>
        /// Cancellation and any other failure both end in the error image.
        /// </summary>
        private async Task HandleRemoteUploadChangedAsync(Upload newUpload, CancellationToken cancelToken)
        {
            try
            {
                await UpdateImageFromUpload(newUpload, cancelToken);
            }
            catch (OperationCanceledException)
            {
                _logger.Warning($"{newUpload.originalFilename} download was cancelled: unhandled code path.");
                ShowErrorImage();
            }
            catch (Exception ex)
            {
                _logger.Exception(ex);
                ShowErrorImage();
            }
        }

        private async Task UpdateImageFromUpload(Upload upload, CancellationToken cancelToken)
        {
            var hash = upload.hashedFilename;
            var authToken = _context.User.authToken;
            // Combined as a relative Uri: if the base path lacks a trailing slash, its last
            // segment is replaced by "files".
            var url = new Uri(_context.TangleEnvironmentSettings.AbsurdServerUri, $"files/{hash}");

            var uiTexture = await _cacheManager.RetrieveImage(cancelToken, url, authToken);
            
            // Unity reports destroyed components as null, so a download finishing after
            // destruction stops here.
            if (image == null) // Object is destroyed
            {
                _logger.Warning(
                    "ImageEntity wasn't properly Cancelled before the target image was destroyed. Caught it this time, but order of operations should be fixed.");
                return;
            }

            if (uiTexture == null)
            {
                _logger.Error($"Error loading image");
                ShowErrorImage();
            }
            else
            {
                // The float cast avoids integer division. For example, 1920 by 1080 gives 1.777…,
                // where integer division would give 1.
                var aspect = (float)uiTexture.width / uiTexture.height;
                aspectRatioFitter.aspectRatio = aspect;
                image.texture = uiTexture;
                // The sizable starts from the bit's stored size and keeps the texture's aspect.
                _sizable = CreateDefaultSizeable(Bit.data, aspect, transform as RectTransform);
                BindSizable(_sizable);
            }
        }

        private void ShowErrorImage()
        {
            image.texture = null;
            // A square ratio is used while no texture is shown.
            aspectRatioFitter.aspectRatio = 1;
        }

        private void OnDeleteButtonClicked()
        {
            // Position syncing stops before the delete request. CancellationToken.None keeps the
            // delete from being cancelled when the entity is destroyed.
            Positionable.UnSync();
            Deletable.Delete(CancellationToken.None).Forget();
            _fx.Play(AudioKey.ITEM_DELETE, 1);
        }
        
        private void OnMultiSelected()
        {
            // The delete button shows only while this entity is the sole selection.
            if (deleteButtonBase!= null ) deleteButtonBase.SetActive( _selectable.Selected && !_selectable.MultiSelected );
        }
    }
}
