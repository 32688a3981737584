namespace JalroLix.UI {
    using UnityEngine;
    using UnityEngine.EventSystems;

    public static class PointerEventDataExtensions {
        /// <summary>
        /// The left mouse button (pointer id -1) or the first touch (id 0); other buttons and the
        /// further fingers of a multi-touch are not.
        /// </summary>
        public static bool IsLeftClickOrSingleTouch(this PointerEventData eventData) =>
            eventData.button == PointerEventData.InputButton.Left && eventData.pointerId <= 0;

        /// <summary>
        /// Where the pointer (or, with pressPosition, the press that began it) meets the world plane
        /// z = 0, seen through the raycasting camera or else the main camera. False when there is no
        /// camera or the ray runs parallel to or away from the plane.
        /// </summary>
        public static bool TryGetWorldPosition(this PointerEventData eventData, out Vector3 worldPosition, bool pressPosition = false) {
            worldPosition = default;
            var camera = pressPosition ? eventData.pressEventCamera : eventData.enterEventCamera;
            if (camera == null) camera = Camera.main;
            if (camera == null) return false;

            var ray = camera.ScreenPointToRay(pressPosition ? eventData.pressPosition : eventData.position);
            if (!new Plane(Vector3.forward, Vector3.zero).Raycast(ray, out float distance)) return false;
            worldPosition = ray.GetPoint(distance);
            return true;
        }
    }
}
