namespace JalroLix.UI {
    using System;
    using UnityEngine;
    using UnityEngine.EventSystems;

    public static class Events {
        /// <summary>
        /// Calls the action on the handlers of T on the target, or else on the nearest parent that
        /// has any, as the event system bubbles pointer events.
        /// </summary>
        public static void Notify<T>(GameObject target, Action<T> action) where T : IEventSystemHandler {
            ExecuteEvents.ExecuteHierarchy<T>(target, null, (handler, _) => action(handler));
        }
    }
}
