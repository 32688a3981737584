/*
 * Draws one user's cursor: a fill graphic in the colour of a linked room, an outline in a paired
 * lighter shade, and a name label. Setup wires the cursor state, profile directory and data store.
 * The linked room is the user's Keep room or, failing that, the first Lobby, and it is looked up
 * again whenever the store reports changed bits. Colour changes on that room recolour the cursor,
 * and visibility changes show or hide the UI. Teardown must run before the object is destroyed so
 * that every subscription is dropped.
 */
using System;
using System.Linq;
using JalroLix.AbsurdServer;
using Tangle.PersistentData;
using Tangle.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;
// ReSharper disable UnusedVariable

namespace Tangle.App.Unity
{
    public class CursorUI : MonoBehaviour
    {
        [SerializeField] private GameObject uiContainer;
        [SerializeField] private Graphic cursorFillGraphic;
        [SerializeField] private Graphic cursorOutlineGraphic;
        [SerializeField] private Texture2D invisibleCursor;
        [SerializeField] private TextMeshProUGUI username;
        [SerializeField] private Image usernameBackground;
        
        private ITangleLogger _logger;
        
        private bool _isLocal;
        
        private ICursorState _cursorState;
        private MemberProfileDirectory _memberProfileDirectory;
        private Bit<RoomBitModel> _linkedRoom;
        
        private PersistentDataStore _persistentDataStore;
        private BitCache _bitCache;

        private GameObjectCursor _gameObjectCursor;

        public void Setup(ICursorState cursorState, MemberProfileDirectory memberProfileDirectory,
            PersistentDataStore persistentDataStore, bool isLocal, ITangleLogger logger)
        {
            _cursorState = cursorState;
            _memberProfileDirectory = memberProfileDirectory;
            _persistentDataStore = persistentDataStore;
            _bitCache = persistentDataStore.BitCache;
            _logger = logger;
            
            // Only the local user's cursor replaces the system pointer: the GameObjectCursor pairs
            // the fill graphic with an invisible cursor texture and stays registered on
            // CursorStack until OnDestroy.
            if (isLocal)
            {
                _isLocal = true;
                _gameObjectCursor = new GameObjectCursor(cursorFillGraphic.gameObject, invisibleCursor);
                CursorStack.Add(1, _gameObjectCursor);
            }
            
            // Hidden first, then set from the current visibility, so the UI matches the state
            // before any change event arrives.
            uiContainer.SetActive(false);
            OnVisibilityChanged(cursorState, _cursorState.IsVisible);
            _cursorState.IsVisibleChanged += OnVisibilityChanged;
            _persistentDataStore.BitsChanged += OnLinkedRoomChanged;

            // The room must be set before colouring, because ColorCursor reads it and returns
            // early if there is none.
            SetLinkedRoom(GetUsersHomeRoomOrLobby());
            ColorCursor();

            SetDisplayName();
        }

        /// <summary>
        /// Each reference is checked before use and nulled after, so a repeated call skips work
        /// already done. Destroying the GameObject then triggers OnDestroy, which unregisters the
        /// local cursor.
        /// </summary>
        public void Teardown()
        {
            if (_linkedRoom is not null)
            {
                _linkedRoom.data.ColorChanged -= OnLinkedRoomColorChanged;
                _linkedRoom = null;
            }

            if (_cursorState is not null)
            {
                _cursorState.IsVisibleChanged -= OnVisibilityChanged;
                _cursorState = null;
            }

            if (_persistentDataStore is not null)
            {
                _persistentDataStore.BitsChanged -= OnLinkedRoomChanged;
                _persistentDataStore = null;
            }

            // Unity's equality check also covers a component or object that is already destroyed.
            if (this != null && gameObject != null) Destroy(gameObject);

            _memberProfileDirectory = null;
            _bitCache = null;
        }
        
        private void OnDestroy()
        {
            if (_gameObjectCursor != null)
            {
                CursorStack.Remove(_gameObjectCursor);
            }
        }

        private void SetDisplayName()
        {
            username.text = GetMemberDisplayName();
        }

        private string GetMemberDisplayName()
        {
            // Falls back to the numeric user id when no profile is found. A profile with a null
            // display name gives an empty label instead.
            var name = $"{_cursorState.TangleUserId.ToString()}";

            if (_memberProfileDirectory.TryGetMemberProfileForUserId((uint) _cursorState.TangleUserId, out var member))
            {
                name = member.data.DisplayName ?? "";
            }

            return name;
        }

        private Bit<RoomBitModel> GetUsersHomeRoomOrLobby()
        {
            //Trying home room first. If not, returning lobby.
            var usersLinkedRoom = _bitCache.GetBits<RoomBitModel>().Where(r => r.userId == (uint) _cursorState.TangleUserId).FirstOrDefault(r => r.data.Type == RoomBitModel.RoomType.Keep);
            usersLinkedRoom ??= _bitCache.GetBits<RoomBitModel>().FirstOrDefault(r => r.data.Type == RoomBitModel.RoomType.Lobby);
            return usersLinkedRoom;
        }

        private void SetLinkedRoom(Bit<RoomBitModel> linkedRoom)
        {
            // Unsubscribes from the previous room before switching, so a room that is no longer
            // linked cannot recolour this cursor.
            if (_linkedRoom is not null) _linkedRoom.data.ColorChanged -= OnLinkedRoomColorChanged;

            _linkedRoom = linkedRoom;
            // If neither a home room nor a lobby exists this is null and nothing is subscribed.
            if (_linkedRoom is not null) _linkedRoom.data.ColorChanged += OnLinkedRoomColorChanged;
        }

        private Color GetLinkedRoomColor()
        {
            return _linkedRoom.data.Color.AsColor();
        }

        private void OnLinkedRoomChanged(PersistentDataStore persistentDataStore, BitsChangedEventArgs bitsChangedEventArgs)
        {
            var usersNewHomeRoom = GetUsersHomeRoomOrLobby();
            // Any bit change triggers a fresh lookup, but the cursor is resubscribed and
            // recoloured only when the chosen room object differs.
            if (usersNewHomeRoom != _linkedRoom)
            {
                SetLinkedRoom(usersNewHomeRoom);
                ColorCursor();
            }
        }

        private void OnLinkedRoomColorChanged(RoomBitModel roomBitModel, Float4 float4, Float4 arg3)
        { 
            // ColorCursor throws if this object was destroyed without Teardown. The error is
            // caught here so it is logged and does not escape into the room's colour event.
            try{
                ColorCursor();
            }
            catch(Exception e){
                _logger.Exception(e);
            }
        }

        private void ColorCursor()
        {
            if (this == null || cursorFillGraphic == null)
            {
                throw new Exception("CursorUI: Can't change cursor, object destoryed. Did you forget to Teardown?");
            }

            // With no linked room, the graphics keep their current colours.
            if (_linkedRoom is null) return;

            var roomColor = GetLinkedRoomColor();
            cursorFillGraphic.color = roomColor;
            cursorOutlineGraphic.color = GetCursorOutlineColor(roomColor);
            usernameBackground.color = roomColor;
        }

        private Color GetCursorOutlineColor(Color fillColor) 
        {
            var defaultColorHEX = "FFFFFF";
            string outlineHEXColor;
            var fillHEXColor = ColorUtility.ToHtmlStringRGB(fillColor);
            
            // Compared as uppercase RGB hex without alpha. Only an exact match of a listed room
            // colour picks its paired outline, and any other shade, however close, falls to the
            // white default.
            switch (fillHEXColor.ToUpper())
            {
                //This is the room color codes
                case "FF3535":
                    outlineHEXColor = "FF5858";
                    break;
                case "FD9025":
                    outlineHEXColor = "FBB570";
                    break;
                case "E4C500":
                    outlineHEXColor = "EFE7B5";
                    break;
                case "30D02D":
                    outlineHEXColor = "71E86F";
                    break;
                case "0BD5B8":
                    outlineHEXColor = "54EDD7";
                    break;
                case "4387FF":
                    outlineHEXColor = "8BB5FF";
                    break;
                case "9C54FF":
                    outlineHEXColor = "BC8BFF";
                    break;
                case "F037CA":
                    outlineHEXColor = "FB6ADD";
                    break;
                default:
                    outlineHEXColor = defaultColorHEX;
                    break;
            }

            defaultColorHEX = outlineHEXColor;
            try
            {   
                // Adds the # prefix that TryParseHtmlString expects.
                ColorUtility.TryParseHtmlString($"#{defaultColorHEX.ToLower()}", out var color);
                return color;
            }
            catch (Exception e)
            {
                Debug.LogError("The color HEX that was passed in doesn't match any defined outline color." +
                    $"Making the outline color white for now. Error message {e}");
                return Color.white;
            }
        }

        private void OnVisibilityChanged(ICursorState cursorState, bool visible)
        {
            uiContainer.SetActive(visible);
            // The local replacement for the system pointer follows the same visibility as the UI
            // container.
            if (_isLocal) _gameObjectCursor.Active = visible;
        }
    }
}
