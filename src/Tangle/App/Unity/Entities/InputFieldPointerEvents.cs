/*
 * Lets an input field hand non-left-button drags, and every scroll event, to the objects above it.
 * ExecuteHierarchy runs each event on the nearest handler found from the parent upwards.
 * Left-button drags stay with the field itself.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Tangle.App.Unity.Entities
{
    public class InputFieldPointerEvents : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler,
        IScrollHandler
    {
        public void OnBeginDrag(PointerEventData eventData)
        {
            // Left-button drags end here and are not forwarded to the parent.
            if (eventData.button == PointerEventData.InputButton.Left)
                return;

            var parenTransform = transform.parent;

            // Without a parent the event is dropped, since there is nothing above to receive it.
            if (parenTransform != null)
                ExecuteEvents.ExecuteHierarchy(parenTransform.gameObject, eventData, ExecuteEvents.beginDragHandler);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                return;

            var parenTransform = transform.parent;

            if (parenTransform != null)
                ExecuteEvents.ExecuteHierarchy(parenTransform.gameObject, eventData, ExecuteEvents.dragHandler);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
                return;

            var parenTransform = transform.parent;

            if (parenTransform != null)
                ExecuteEvents.ExecuteHierarchy(parenTransform.gameObject, eventData, ExecuteEvents.endDragHandler);
        }

        /// <summary>
        /// Scrolls are forwarded for every button, unlike the three drag handlers.
        /// </summary>
        public void OnScroll(PointerEventData eventData)
        {
            var parenTransform = transform.parent;

            if (parenTransform != null)
                ExecuteEvents.ExecuteHierarchy(parenTransform.gameObject, eventData, ExecuteEvents.scrollHandler);
        }
    }
}
