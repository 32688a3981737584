using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.Unity
{
    public static class PointerEventDataUtility
    {
        /// <summary>
        ///   Assumes that wherever the scroll delta has decimal values, the device is a trackpad
        /// </summary>
        public static bool IsLikelyTrackpad(this PointerEventData eventData)
        {
            //Horizontal scrolling or non-whole values for scrollDelta.x or y ⟹ device doesn't have discreet/clamped scroll values, so it's a trackpad
            return eventData.scrollDelta.x != 0 || eventData.scrollDelta.x % 1 != 0 || eventData.scrollDelta.y % 1 != 0;
        }
    }
}
