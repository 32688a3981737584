/*
 * Turns a pointer drag on a background object into a rubber-band selection of entities. Construct
 * hooks three handlers to a DragObserver. Begin picks a mode from the held modifier keys and
 * snapshots the current selection. Each drag step rebuilds the rectangle, queries the 2D colliders
 * inside it and issues Select/Deselect calls against the entity group. End returns the mode to
 * None. Listeners follow along through the two events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JalroLix.Core.Unity;
using JalroLix.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Input = UnityEngine.Input;

namespace Tangle.App.Unity.Entities.Controls
{
    public class BoxSelection : MonoBehaviour, IEntityControl
    {
        [Tooltip("The GameObject that drag events will be observed from")]
        [SerializeField] private GameObject backgroundInputTarget;
        [SerializeField] private PointerEventData.InputButton button = PointerEventData.InputButton.Left;
        [SerializeField] private KeyCode additiveSelect = KeyCode.LeftShift;
        [SerializeField] private KeyCode negativeSelect = KeyCode.LeftControl;

        /// <summary>
        /// Shared by every instance. OverlapBoxNonAlloc writes at most 1024 colliders, so colliders
        /// beyond that are not considered.
        /// </summary>
        private static readonly Collider2D[] OverlapPool = new Collider2D[1024];
        private BoxSelectionMode _selectionMode = BoxSelectionMode.None;
        public BoxSelectionMode SelectionMode
        {
            get => _selectionMode;
            private set
            {
                // Listeners are notified only on a real change of mode.
                if (_selectionMode == value) return;
                _selectionMode = value;
                OnSelectionModeChanged?.Invoke(_selectionMode);
            }
        }

        public bool Selecting => SelectionMode != BoxSelectionMode.None;
        public event Action<Rect> OnSelectionRectChanged;
        public event Action<BoxSelectionMode> OnSelectionModeChanged;

        private readonly HashSet<ISelectable> _initialSelectables = new();
        /// <summary>
        /// Hold the selectables under the box on the previous and the current drag event. They are
        /// swapped and reused rather than reallocated.
        /// </summary>
        private HashSet<ISelectable> _previousSelectables = new();
        private HashSet<ISelectable> _currentSelectables = new();
        private EntityGroup _entities;

        private Vector3 _dragStart;
        private Vector3 _dragEnd;
        private DragObserver _inputObserver;

        [Inject]
        public void Construct(EntityGroup entityGroup)
        {
            _entities = entityGroup;
            if (backgroundInputTarget == null)
            {
                Debug.LogError("BoxSelection must have backgroundInputTarget field assigned.");
                return;
            }

            _inputObserver ??= new DragObserver(backgroundInputTarget);
            _inputObserver.Drag(OnBeginDrag, OnDrag, OnEndDrag);
        }

        public void Pause()
        {
            _inputObserver.Stop();
        }

        public void Resume()
        {
            _inputObserver.Drag(OnBeginDrag, OnDrag, OnEndDrag);
        }

        public void Teardown()
        {
            _inputObserver.Stop();
            _entities = null;
        }

        private void OnBeginDrag(PointerEventData eventData)
        {
            // Drags from other buttons, or with no world position, leave SelectionMode at None, so
            // OnDrag ignores the whole drag.
            if (!eventData.TryGetWorldPosition(out _dragStart) || eventData.button != button)
                return;

            _initialSelectables.Clear();
            _previousSelectables.Clear();
            _currentSelectables.Clear();
            // The additive key is checked first, so holding both keys gives Additive.
            if (UnityEngine.Input.GetKey(additiveSelect)) SelectionMode = BoxSelectionMode.Additive;
            else if (UnityEngine.Input.GetKey(negativeSelect)) SelectionMode = BoxSelectionMode.Negative;
            else SelectionMode = BoxSelectionMode.Replace;

            // Snapshot of the selection before the drag, used by Additive mode to keep and Negative
            // mode to restore only items that were selected at the start.
            _initialSelectables.UnionWith(_entities.Selected());
        }

        private void OnDrag(PointerEventData eventData)
        {
            if (!Selecting) return;
            if (!eventData.TryGetWorldPosition(out _dragEnd)) return;

            var selectionRect = GetSelectionRect(_dragStart, _dragEnd);
            OnSelectionRectChanged?.Invoke(selectionRect);

            var overlapColliderCount =
                Physics2D.OverlapBoxNonAlloc(selectionRect.center, selectionRect.size, 0, OverlapPool);

            (_previousSelectables, _currentSelectables) = (_currentSelectables, _previousSelectables);
            // After the swap this is the older set, emptied and refilled with this event's hits.
            _currentSelectables.Clear();
            for (var c = 0; c < overlapColliderCount; c++)
            {
                var overlapCollider = OverlapPool[c];
                // Colliders may sit on child objects, so the Entity is found through parents. The
                // set keeps an entity with several colliders only once.
                if (overlapCollider.TryGetComponentInParent<Entity>(out var entity) &&
                    entity.Selectable != null)
                {
                    _currentSelectables.Add(entity.Selectable);
                }
            }

            // Example: previous {A,B} and current {B,C} give deselect {A} and select {C}.
            var selectablesToDeselect = _previousSelectables.Except(_currentSelectables);
            var selectablesToSelect = _currentSelectables.Except(_previousSelectables);

            // Replace ignores the deltas and forces the selection to exactly the boxed set. For
            // example, selection {A,B} with the box over {B,C} deselects A and selects B and C.
            if (SelectionMode == BoxSelectionMode.Replace)
            {
                foreach (var selectable in _entities.Selected().Except(_currentSelectables))
                    selectable.Deselect();
                foreach (var selectable in _currentSelectables)
                    selectable.Select();
            }
            else if (SelectionMode == BoxSelectionMode.Additive)
            {
                // Only items that left the box and were not selected at the start are dropped, so
                // the earlier selection survives the box passing over it.
                foreach (var selectable in selectablesToDeselect.Except(_initialSelectables))
                    selectable.Deselect();
                foreach (var selectable in selectablesToSelect)
                    selectable.Select();
            }
            else if (SelectionMode == BoxSelectionMode.Negative)
            {
                // Example: start {A,B}, the box covers A and then moves off. A is deselected, then
                // selected again because it was in the snapshot.
                foreach (var selectable in selectablesToDeselect.Intersect(_initialSelectables))
                    selectable.Select();
                foreach (var selectable in selectablesToSelect)
                    selectable.Deselect();
            }

            // Each selected item is told whether more than one entity is selected after this
            // update.
            var multiSelect = _entities.SelectedEntities().Count() > 1f;
            foreach (var selectable in _entities.Selected())
            {
                selectable.MultiSelect(multiSelect);
            }
        }

        private void OnEndDrag(PointerEventData eventData)
        {
            if (Selecting) SelectionMode = BoxSelectionMode.None;
        }

        private Rect GetSelectionRect(Vector3 start, Vector3 end)
        {
            // Corners may come in any order and z is dropped. Example: start (3,1) and end (1,4)
            // give min (1,1) and max (3,4), a rect 2 wide and 3 tall.
            var from = (Vector2) start;
            var to = (Vector2) end;

            var min = Vector2.Min(from, to);
            var max = Vector2.Max(from, to);
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }
    }
}
