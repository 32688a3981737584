/*
 * Cursor that sets the system pointer from a texture, hotspot and mode. Each setter does nothing
 * when the value is unchanged; otherwise it calls CursorStack.Refresh. If this cursor is on top,
 * Refresh then calls OnUpdate, which applies the new values right away.
 */
using UnityEngine;

namespace Tangle.App.Unity
{
    public class HardwareCursor : ICursor
    {
        private bool active;
        private Texture2D texture;
        private Vector2 hotspot;
        private CursorMode _cursorMode = CursorMode.Auto;
        
        /// <summary>
        /// Gives log messages a name even when no texture is set.
        /// </summary>
        public string Name => texture != null ? texture.name : "Empty Hardware Cursor";

        public bool Active
        {
            get => active;
            set
            {
                if (active == value)
                {
                    return;
                }

                active = value;
                CursorStack.Refresh();
            }
        }

        public Texture2D Texture
        {
            get => texture;
            set
            {
                if (texture == value)
                {
                    return;
                }

                texture = value;
                CursorStack.Refresh();
            }
        }

        public Vector2 Hotspot
        {
            get => hotspot;
            set
            {
                if (hotspot == value)
                {
                    return;
                }

                hotspot = value;
                CursorStack.Refresh();
            }
        }

        public CursorMode CursorMode
        {
            get => _cursorMode;
            set
            {
                if (_cursorMode == value) 
                    return;
                
                _cursorMode = value;
                CursorStack.Refresh();
            }
        }

        public void OnShow()
        {
            Cursor.SetCursor(texture, hotspot, _cursorMode);
        }
        
        public void OnUpdate()
        {
            Cursor.SetCursor(texture, hotspot, _cursorMode);
        }

        public void OnHide()
        {
            // Hands the pointer back to the default system cursor.
            Cursor.SetCursor(null, default, CursorMode.Auto);
        }
    }
}
