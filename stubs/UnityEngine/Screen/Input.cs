// Stand-in for the legacy UnityEngine.Input, KeyCode and Cursor (Unity engine): keys, mouse buttons and the mouse
// position come from stand-in hooks the program or tests call (SetKey, SetMouseButton, SetMousePosition); a release
// reads as "up" during the frame that follows it, as Unity reports it.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Backspace = 8, Delete = 127, LeftShift = 304, LeftControl = 306, LeftAlt = 308, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly Dictionary<KeyCode, int> s_UpFrame = new Dictionary<KeyCode, int>();

        static Input() => EngineLoop.ResetHandlers += () => { s_Held.Clear(); s_UpFrame.Clear(); mousePosition = default; };

        public static Vector3 mousePosition { get; private set; }
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetMouseButtonUp(int button) => s_UpFrame.TryGetValue(KeyCode.Mouse0 + button, out var frame) && frame == Time.frameCount;

        // Stand-in hooks.
        public static void SetMousePosition(Vector2 position) => mousePosition = position;
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);

        public static void SetKey(KeyCode key, bool down)
        {
            if (down) { s_Held.Add(key); return; }
            if (s_Held.Remove(key)) s_UpFrame[key] = Time.frameCount + (EngineLoop.InFrame ? 0 : 1);
        }
    }

    public enum CursorMode { Auto, ForceSoftware }

    public static class Cursor
    {
        // Stand-in: the cursor image last set (null is the system arrow).
        public static Texture2D currentTexture { get; private set; }

        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) => currentTexture = texture;
    }
}
