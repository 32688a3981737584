/*
 * Creates image entities from a file the user picks or from a given path. The file picker's
 * callback is wrapped in an awaitable, and creation runs while a temporary loader object exists.
 * The image bit is persisted through the data store before its entity is looked up in the group.
 * Known upload failures become localized error toasts and message errors are logged; both cases
 * yield no entity.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using Crosstales.FB;
using Cysharp.Threading.Tasks;
using Cysharp.Threading.Tasks.Triggers;
using Tangle.App.Localization;
using Tangle.App.Unity.Entities;
using Tangle.App.Unity.Localization;
using Tangle.App.UI;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.Localization;
using Zenject;
using Logger = Tangle.EditorNonConditionalWarningLogger;
using Object = UnityEngine.Object;

namespace Tangle.App.Unity
{
    public class ImageFactory : MonoBehaviour
    {
        /// <summary>
        /// 600 by 600 is the size given to images created through the file picker.
        /// </summary>
        private static readonly Float2 DefaultDimensions = new Float2( 600, 600 );

        [SerializeField]
        private GameObject imageLoaderPrefab;

        [SerializeField, Space]
        private LocalizedString selectImage;

        [SerializeField]
        private LocalizedString imageSelectionFilter;

        [SerializeField]
        private LocalizedString fileUploadSizeLimitReached;

        [SerializeField]
        private LocalizedString fileNotCorrectType;

        [SerializeField]
        private LocalizedString fileNotFound;

        [SerializeField]
        private LocalizedString fileCannotBeAccessed;

        private SessionContext _context;
        private EntityGroup _entityGroup;
        private INotificationService _notifications;
        private PersistentDataStore _persistentData;
        private ITangleLogger _logger;
        private UnityTextureCache _textureCache;

        private GameObject _imageLoader;

        private ExtensionFilter[] _extensions;

        private const string CacheDirectoryFolderName = "UploadCache/WebImageCache";

        [Inject]
        public void Construct( SessionContext context, PersistentDataStore persistentData, INotificationService notifications,
            EntityGroup entityGroup, ITangleBackendProvider tangleBackendProvider, UnityTextureCache textureCache,
            ITangleLogger logger )
        {
            _context = context;
            _entityGroup = entityGroup;
            _notifications = notifications;
            _persistentData = persistentData;
            _logger = logger;
            _textureCache = textureCache;


            // Built once during injection, so the filter label uses the locale active at that
            // point; the picker accepts png, jpg and jpeg.
            _extensions = new ExtensionFilter[]
                { new ExtensionFilter( imageSelectionFilter.GetLocalizedString(), "png", "jpg", "jpeg" ) };
        }

        public async UniTask<bool> TryCreateFromFileSelection( Float3 position, CancellationToken cancellationToken )
        {
            var filePath = await TrySelectFile( selectImage.GetLocalizedString(), cancellationToken, _extensions );

            // An empty path means the picker was closed without a choice, so this returns false
            // without creating anything.
            if ( string.IsNullOrEmpty( filePath ) ) 
                return false;

            return await TryCreateFromLocalImage( filePath, DefaultDimensions, position, cancellationToken );
        }


        /// <summary>
        /// Turns the picker's callback into an awaitable string. A selection yields its path and a
        /// dismissal yields an empty string. Cancelling the token cancels the task, so the await
        /// throws instead of returning.
        /// </summary>
        private async UniTask<string> TrySelectFile( string title, CancellationToken cancellationToken, params ExtensionFilter[] extensions )
        {
            var fileSelectionCompletionSource = new UniTaskCompletionSource<string>();

            void OnOpenFilesCompleted( bool selected, string filePath, string extraData )
            {
                fileSelectionCompletionSource.TrySetResult( selected ? filePath : string.Empty );
            }

            FileBrowser.Instance.OnOpenFilesCompleted.AddListener( OnOpenFilesCompleted );
            FileBrowser.Instance.OpenSingleFileAsync( title, "", "", extensions );

            cancellationToken.Register( () =>
            {
                fileSelectionCompletionSource.TrySetCanceled( cancellationToken );
                // The listener is also removed on cancellation because the removal after the await
                // is then never reached.
                if (FileBrowser.Instance) FileBrowser.Instance.OnOpenFilesCompleted.RemoveListener( OnOpenFilesCompleted );
            } );

            var filePath = await fileSelectionCompletionSource.Task;

            // Detaching after the result keeps this handler from piling up on the picker's shared
            // event across calls.
            FileBrowser.Instance.OnOpenFilesCompleted.RemoveListener( OnOpenFilesCompleted );

            return filePath;
        }

        public async UniTask<bool> TryCreateFromLocalImage( string filePath, Float2 dimensions, Float3 position, CancellationToken cancellationToken )
        {
            // A loader object is spawned at the target position only if none exists yet. The
            // finally block destroys it whether creation succeeds, fails or is cancelled.
            if (!_imageLoader) _imageLoader = Instantiate( imageLoaderPrefab, position.AsVector3(), Quaternion.identity );

            try
            {
                var snippetEntity = await TryCreate( _context.ServerInfo.serverId, filePath, dimensions, position, cancellationToken );
                // TryCreate returns null after a handled failure, and the cast turns the resulting
                // entity into the success flag.
                return (bool)snippetEntity;
            }
            finally
            {
                Object.Destroy( _imageLoader );
            }
        }

        /// <summary>
        /// Persists a proto image bit for the server and returns the group's entity for the stored
        /// bit. Upload and message errors are reported and give null; other exceptions, including
        /// cancellation, propagate.
        /// </summary>
        public async UniTask<BitEntity<ImageBitModel>> TryCreate( uint serverId, string filePath, Float2 dimensions,
            Float3 position, CancellationToken cancellationToken )
        {
            var protoImageBit = ImageBitModel.CreateProtoImageBit( serverId, filePath, dimensions, position );

            try 
            {
                var imageBit = await _persistentData.CreateBit( protoImageBit, cancellationToken );
                return _entityGroup.GetEntityForBit( imageBit );
            }
            catch ( ImageUploadException imageUploadException )
            {
                // Each upload failure type picks its localized message. The size-limit text
                // receives 8f as an argument and the file-type text receives the list of allowed
                // extensions.
                ILocalizedResult toastLocalizedResult = imageUploadException.ExceptionType switch
                {
                    ImageUploadExceptionType.SizeLimitReached => fileUploadSizeLimitReached.GetLocalizedResult( 8f ),
                    ImageUploadExceptionType.CouldNotGetLocalImage => fileCannotBeAccessed.GetLocalizedResult(),
                    ImageUploadExceptionType.FileDoesNotExist => fileNotFound.GetLocalizedResult(),
                    ImageUploadExceptionType.CorrectFileTypeOnly => fileNotCorrectType.GetLocalizedResult( ".jpg, .jpeg, and .png" ),
                };
                 // Because of the null-conditional call, a missing notification service drops the
                 // toast silently.
                 _notifications?.QueueToast( new ErrorToastData( toastLocalizedResult ) );
            }
            catch ( MessageException messageException )
            {
                _logger.Exception( messageException );
            }

            return null;
        }
    }
}
