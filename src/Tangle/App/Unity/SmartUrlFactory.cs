/*
 * Creates smart URL entities, either directly from a URL or through a temporary input field placed
 * in the world. The field is prefilled from the clipboard when the clipboard holds a usable URI.
 * The create flow waits until the user submits, cancels, or dismisses the field by clicking off it
 * or on the world background. Only one field is kept at a time, and it is torn down through a
 * single helper.
 */
using System;
using System.Threading;
using JalroLix.AbsurdServer;
using Cysharp.Threading.Tasks;
using Tangle;
using Tangle.App.Input;
using Tangle.App.Unity.Entities;
using Tangle.Unity;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Logger = Tangle.EditorNonConditionalWarningLogger;

namespace Tangle.App.Unity
{
    public class SmartUrlFactory : MonoBehaviour
    {
        private EntityGroup _entityGroup;
        private RoomOperations _roomOps;
        private SessionContext _context;
        private PersistentDataStore _persistentData;
        private IInputSystem _inputSystem;
        private SmartUrlInputField.Factory _inputFieldFactory;
        private ImageFactory _imageFactory;
        private IWorldBackground _worldBackground;
        private ITangleLogger _logger;
        private SmartUrlInputField _currentSmartInputField;

        [Inject]
        public void Construct( SessionContext context, RoomOperations roomOps,
                               PersistentDataStore persistentData, EntityGroup entityGroup,
                               ImageFactory imageFactory, SmartUrlInputField.Factory inputFieldFactory,
                               IWorldBackground worldBackground, IInputSystem inputSystem, ITangleLogger logger )
        {
            _context = context;
            _roomOps = roomOps;
            _persistentData = persistentData;
            _entityGroup = entityGroup;
            _imageFactory = imageFactory;
            _inputFieldFactory = inputFieldFactory;
            _worldBackground = worldBackground;
            _inputSystem = inputSystem;
            _logger = logger;

            // Background clicks dismiss any open input field; the handler is removed in OnDestroy.
            _worldBackground.Clicked += DeleteCurrentInputField;
        }

        void OnDestroy()
        {
            _worldBackground.Clicked -= DeleteCurrentInputField;
        }


        /// <summary>
        /// Persists a smart URL bit for the current server and reports whether the group yields an
        /// entity for it. Any failure except cancellation is logged and returns false; cancellation
        /// propagates to the caller.
        /// </summary>
        public async UniTask<bool> TryCreate( string url, Float2 dimensions, string title, Unfurl unfurlData,
                                              Float3 position, Float4 color, CancellationToken cancellationToken )
        {
            uint serverId = _context.ServerInfo.serverId;
            var protoSnippetBit =
                SmartUrlBitModel.CreateProtoSmartUrlBit( serverId, url, unfurlData, dimensions, title, position, color );

            try
            {
                var snippetBit = await _persistentData.CreateBit( protoSnippetBit, cancellationToken );
                var entityForBit = _entityGroup.GetEntityForBit( snippetBit );
                // The entity converts implicitly to the bool result.
                return entityForBit;
            }
            catch ( Exception e ) when ( e is not OperationCanceledException  )
            {
                _logger.Exception( e );
                return false;
            }
        }

        void DeleteCurrentInputField( PointerEventData pointerEventData )
        {
            // Middle-button clicks on the background leave the field open; any other button
            // dismisses it.
            if ( pointerEventData.button == PointerEventData.InputButton.Middle ) return;
            
            DeleteCurrentInputField();
        }
        
        /// <summary>
        /// Does nothing when there is no field or its object is already destroyed, since Unity's
        /// null comparison is true for destroyed components. Otherwise it detaches handlers,
        /// deselects the field, removes it from its group and disposes it. The reference stays set
        /// but compares equal to null once the object is destroyed.
        /// </summary>
        void DeleteCurrentInputField()
        {
            if (_currentSmartInputField == null) return;

            if( _inputSystem != null )
            {
                _inputSystem.TangleActions.UI.Cancel.Performed -= DeleteCurrentInputField;
            }
                
            if ( _currentSmartInputField.ClickOff) _currentSmartInputField.ClickOff.onClickOff.RemoveListener( DeleteCurrentInputField );
            _currentSmartInputField.Selectable.Deselect();
            _currentSmartInputField.Remove();
            _currentSmartInputField.Dispose();
        }

        enum InputFieldUIState
        {
            Submit,
            Cancel,
            Pending
        }


        public async UniTask<bool> TryCreateFromInputField( Float3 position, CancellationToken cancellationToken )
        {
            // Any field left from an earlier call is torn down first, so at most one exists.
            DeleteCurrentInputField();

            // The colour of the user's home room, or of the lobby when there is none, tints the
            // field and is also given to the created URL bit.
            var roomColor = _roomOps.GetLocalUserHomeroomOrLobby().data.Color;

            _currentSmartInputField = _inputFieldFactory.Create();
            _currentSmartInputField.transform.position = position.AsVector3();
            _currentSmartInputField.transform.SetParent( transform );
            _currentSmartInputField.ClickOff.onClickOff.AddListener( DeleteCurrentInputField );
            
            // paste from system clipboard as a nicety
            string pasteData = GUIUtility.systemCopyBuffer;
            Uri uri = null;
            // Only clipboard text that can be coerced to a URI is inserted, written in its
            // absolute form.
            if ( !string.IsNullOrEmpty( pasteData ) && JalroLix.Core.Utilities.CoerceValueToUri( pasteData, ref uri ) )
            {
                _currentSmartInputField.InputField.text = uri.AbsoluteUri;
            }

            // when did use complete
            var uiState = InputFieldUIState.Pending;
            _currentSmartInputField.submitEvent.AddListener( ( s ) =>
            {
                // A submit with empty text leaves the state pending, so the wait keeps going.
                if ( !string.IsNullOrEmpty( _currentSmartInputField.InputField.text ) )
                    uiState = InputFieldUIState.Submit;
            } );
            _currentSmartInputField.cancelButtonClickedEvent.AddListener( () => uiState = InputFieldUIState.Cancel );
            _currentSmartInputField.InputField.ActivateInputField();
            _currentSmartInputField.Setup( roomColor.AsColor() );
            // If the field is dismissed by a click-off, neither submit nor cancel runs, so the wait
            // also ends once the field has been destroyed.
            var inputField = _currentSmartInputField;
            // Cancelling the token ends this wait by throwing.
            await UniTask.WaitUntil( () => uiState != InputFieldUIState.Pending || inputField == null, cancellationToken: cancellationToken );
            // Pending here means the field was destroyed without a submit or cancel, so nothing is
            // created.
            if ( uiState == InputFieldUIState.Pending ) return false;

            // Text and position are read before the field is torn down below.
            string url = _currentSmartInputField.InputField.text;
            var positionArg = _currentSmartInputField.transform.position;
            // A zero size is passed on to the created bit.
            var size = Vector2.zero;
            // The gameObject check skips teardown when the field is already gone.
            if ( _currentSmartInputField.gameObject )
                DeleteCurrentInputField();
            bool result = false;
            if ( uiState == InputFieldUIState.Submit )
            {
                Uri uriOut = null;
                // The URL is checked again, so text that cannot be coerced to a URI gives false; a
                // cancel also ends here with false.
                if ( !string.IsNullOrEmpty( url ) && JalroLix.Core.Utilities.CoerceValueToUri( url, ref uriOut ) )
                {
                    // The typed text, not the coerced URI, is stored, with no title and default
                    // unfurl data.
                    result = await TryCreate( url, size.AsFloat2(), null, default, positionArg.AsFloat3(), roomColor, cancellationToken );
                }
            }

            return result;
        }
    }
}
