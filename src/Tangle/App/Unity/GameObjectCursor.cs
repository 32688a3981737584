/*
 * Cursor that shows a scene object in place of the system pointer. OnShow swaps in an invisible
 * hardware texture and turns the object on; OnHide puts back the default hardware cursor and turns
 * the object off.
 */
using UnityEngine;

namespace Tangle.App.Unity
{
    public class GameObjectCursor : ICursor
    {
        private readonly GameObject _cursorObject;
        private readonly Texture2D _invisibleHardwareCursor;
        private bool _active;

        public bool Active
        {
            get => _active;
            // Only a real change triggers CursorStack.Refresh, which may call OnShow or OnHide on
            // this cursor.
            set
            {
                if (_active == value)
                {
                    return;
                }

                _active = value;
                CursorStack.Refresh();
            }
        }
        
        public string Name => _cursorObject != null ? _cursorObject.name : null;

        public GameObjectCursor(GameObject cursorObject, Texture2D invisibleHardwareCursor)
        {
            _cursorObject = cursorObject;
            _invisibleHardwareCursor = invisibleHardwareCursor;
        }

        public void OnShow()
        {
            Cursor.SetCursor(_invisibleHardwareCursor, default, CursorMode.Auto);
            _cursorObject.SetActive(true);
        }
        public void OnUpdate()
        {
            // Nothing is redone while this cursor stays on top.
            return;
        }

        public void OnHide()
        {
            Cursor.SetCursor(null, default, CursorMode.Auto);
            _cursorObject.SetActive(false);
        }
    }
}
