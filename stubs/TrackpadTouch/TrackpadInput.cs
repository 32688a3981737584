// Stand-in for TrackpadTouch (trackpad fingers as touches): no trackpad is read here; the program or tests
// feed the touches through the stand-in hooks PlatformSupported and SetTouches. TouchPhase is Unity's own
// (the callers import UnityEngine and TrackpadTouch together), declared here because only this uses it.
using UnityEngine;

namespace UnityEngine
{
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
}

namespace TrackpadTouch
{
    public struct Touch
    {
        public int fingerId;
        public Vector2 position;
        public TouchPhase phase;

        public Touch(int fingerId, Vector2 position, TouchPhase phase)
        {
            this.fingerId = fingerId; this.position = position; this.phase = phase;
        }
    }

    public static class TrackpadInput
    {
        static Touch[] s_Touches = new Touch[0];

        static TrackpadInput() => EngineLoop.ResetHandlers += () => { PlatformSupported = false; s_Touches = new Touch[0]; };

        // Stand-in hooks.
        public static bool PlatformSupported { get; set; }
        public static void SetTouches(params Touch[] touches) => s_Touches = (Touch[])touches.Clone();

        public static int touchCount => s_Touches.Length;
        public static Touch[] touches => (Touch[])s_Touches.Clone();
        public static Touch GetTouch(int index) => s_Touches[index];
    }
}
