namespace JalroLix.UI {
    using System;
    using System.Collections.Generic;
    using JalroLix.Core.Unity;
    using UnityEngine;
    using UnityEngine.EventSystems;

    /// <summary>
    /// Subscribes pointer handlers to a GameObject's events; each call adds a handler and returns
    /// the observer so calls chain. Stop (or Dispose) removes every handler this observer added;
    /// the observer can subscribe again afterwards.
    /// </summary>
    public class Observer : IDisposable {
        readonly GameObject _target;
        readonly List<(PointerTrigger trigger, Action<PointerEventData> handler)> _subscriptions = new();

        public Observer(GameObject target) {
            _target = target;
        }

        public Observer Enter(Action<PointerEventData> handler) => Add<PointerEnterTrigger>(handler);
        public Observer Exit(Action<PointerEventData> handler) => Add<PointerExitTrigger>(handler);
        public Observer Down(Action<PointerEventData> handler) => Add<PointerDownTrigger>(handler);
        public Observer Up(Action<PointerEventData> handler) => Add<PointerUpTrigger>(handler);
        public Observer Click(Action<PointerEventData> handler) => Add<PointerClickTrigger>(handler);
        public Observer InitializePotentialDrag(Action<PointerEventData> handler) => Add<InitializePotentialDragTrigger>(handler);
        public Observer BeginDrag(Action<PointerEventData> handler) => Add<BeginDragTrigger>(handler);
        public Observer Drag(Action<PointerEventData> handler) => Add<DragTrigger>(handler);
        public Observer EndDrag(Action<PointerEventData> handler) => Add<EndDragTrigger>(handler);
        public Observer Scroll(Action<PointerEventData> handler) => Add<ScrollTrigger>(handler);

        Observer Add<T>(Action<PointerEventData> handler) where T : PointerTrigger {
            var trigger = _target.GetOrAddComponent<T>();
            trigger.Handlers += handler;
            _subscriptions.Add((trigger, handler));
            return this;
        }

        public void Stop() {
            foreach (var (trigger, handler) in _subscriptions)
                if (trigger) trigger.Handlers -= handler;
            _subscriptions.Clear();
        }

        public void Dispose() => Stop();
    }

    /// <summary>
    /// Begin, drag and end handlers as one set; Drag replaces the set subscribed before.
    /// </summary>
    public class DragObserver {
        readonly Observer _observer;

        public DragObserver(GameObject target) {
            _observer = new Observer(target);
        }

        public void Drag(Action<PointerEventData> begin, Action<PointerEventData> drag, Action<PointerEventData> end) {
            _observer.Stop();
            _observer.BeginDrag(begin).Drag(drag).EndDrag(end);
        }

        public void Stop() => _observer.Stop();
    }

    /// <summary>
    /// Single-handler forms: the Stop calls remove the same delegate again.
    /// </summary>
    public static class Observe {
        public static void OnPointerClick(this GameObject target, Action<PointerEventData> handler) => target.GetOrAddComponent<PointerClickTrigger>().Handlers += handler;
        public static void StopOnPointerClick(this GameObject target, Action<PointerEventData> handler) => Remove<PointerClickTrigger>(target, handler);
        public static void OnBeginDrag(this GameObject target, Action<PointerEventData> handler) => target.GetOrAddComponent<BeginDragTrigger>().Handlers += handler;
        public static void StopOnBeginDrag(this GameObject target, Action<PointerEventData> handler) => Remove<BeginDragTrigger>(target, handler);

        static void Remove<T>(GameObject target, Action<PointerEventData> handler) where T : PointerTrigger {
            if (target && target.TryGetComponent(out T trigger)) trigger.Handlers -= handler;
        }
    }

    /// <summary>
    /// One component per event kind, so an object only takes the events that are observed on it
    /// (a drag trigger would otherwise catch drags meant for a parent such as a scroll view).
    /// </summary>
    public abstract class PointerTrigger : MonoBehaviour {
        Action<PointerEventData> _handlers;
        // A trigger left without handlers is disabled, so it no longer takes the event from the objects above it.
        internal Action<PointerEventData> Handlers { get => _handlers; set => enabled = (_handlers = value) != null; }
        protected void Raise(PointerEventData eventData) => Handlers?.Invoke(eventData);
    }

    public class PointerEnterTrigger : PointerTrigger, IPointerEnterHandler { public void OnPointerEnter(PointerEventData e) => Raise(e); }
    public class PointerExitTrigger : PointerTrigger, IPointerExitHandler { public void OnPointerExit(PointerEventData e) => Raise(e); }
    public class PointerDownTrigger : PointerTrigger, IPointerDownHandler { public void OnPointerDown(PointerEventData e) => Raise(e); }
    public class PointerUpTrigger : PointerTrigger, IPointerUpHandler { public void OnPointerUp(PointerEventData e) => Raise(e); }
    public class PointerClickTrigger : PointerTrigger, IPointerClickHandler { public void OnPointerClick(PointerEventData e) => Raise(e); }
    public class InitializePotentialDragTrigger : PointerTrigger, IInitializePotentialDragHandler { public void OnInitializePotentialDrag(PointerEventData e) => Raise(e); }
    public class BeginDragTrigger : PointerTrigger, IBeginDragHandler { public void OnBeginDrag(PointerEventData e) => Raise(e); }
    public class DragTrigger : PointerTrigger, IDragHandler { public void OnDrag(PointerEventData e) => Raise(e); }
    public class EndDragTrigger : PointerTrigger, IEndDragHandler { public void OnEndDrag(PointerEventData e) => Raise(e); }
    public class ScrollTrigger : PointerTrigger, IScrollHandler { public void OnScroll(PointerEventData e) => Raise(e); }
}
