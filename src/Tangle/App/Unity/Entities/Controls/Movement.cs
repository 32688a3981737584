/*
 * Drags the selected movable entities with the pointer. A drag that starts on an entity with both
 * Movable and Selectable builds a move group and calls TryBeginMove on each member, then forwards
 * every drag position to UpdateMove. Ending the drag, or the UI Cancel action, calls EndMove on
 * the group and saves any moved bits to persistent data. While a move runs, a per-frame loop pans
 * the viewport when the cursor nears a screen edge.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using JalroLix.AbsurdServer;
using JalroLix.Core;
using JalroLix.Core.Unity;
using JalroLix.UI;
using Cysharp.Threading.Tasks;
using Tangle.App.Input;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Input = UnityEngine.Input;

namespace Tangle.App.Unity.Entities.Controls
{
    [DefaultExecutionOrder(ExecutionOrder)]
    public class Movement : MonoBehaviour, IEntityControl
    {
        /// <summary>
        /// A negative order makes Unity run this component's messages, such as Start, before
        /// components at the default order 0.
        /// </summary>
        public const int ExecutionOrder = -2;

        [Tooltip("The GameObject that pointer events will be observed from (optional, defaults to self)")]
        [SerializeField] private GameObject inputTarget;

        [SerializeField] private PointerEventData.InputButton dragButton = PointerEventData.InputButton.Left;

        [Tooltip("If you start dragging a selectable should it be selected?")] [SerializeField]
        private bool selectOnDrag = true;

        [Tooltip("Should you be able to drag an unselected/unselectable object? (only for object actively being dragged)")]
        [SerializeField]
        private bool dragUnselected;

        [Tooltip("Should the viewport pan when you move your cursor to the edge of the screen?")] [SerializeField]
        private bool autoPan = true;

        [SerializeField] [ConditionalField("autoPan")]
        private int autoPanAreaSize = 50;

        [SerializeField] [ConditionalField("autoPan")]
        private float autoPanSensitivity = 0.5f;

        [SerializeField] [ConditionalField("autoPan")]
        private AnimationCurve autoPanSensitivityCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

        private readonly HashSet<Entity> _moveGroup = new();
        private EntityGroup _entities;
        private PersistentDataStore _persistentData;
        private Viewport _viewport;
        private Vector3 _lastDragPosition;
        private Observer _observe;
        private bool _moving;
        private CancellationTokenSource _disposeCancellationTokenSource;
        private IInputSystem _inputSystem;

        [Inject]
        public void Construct(EntityGroup entityGroup, Viewport viewport, PersistentDataStore persistentDataStore, IInputSystem inputSystem)
        {
            _inputSystem = inputSystem;
            _disposeCancellationTokenSource = new CancellationTokenSource();
            _entities = entityGroup;
            _persistentData = persistentDataStore;
            _viewport = viewport;
        }

        private void Start()
        {
            Resume();
        }

        public void OnDestroy()
        {
            CancellationTokenSourceUtility.Release(ref _disposeCancellationTokenSource);
            _observe.Stop();
            _entities = null;
        }

        public void Resume()
        {
            // The observer is created once and reused. Its target falls back to this GameObject
            // when none is set.
            _observe ??= new Observer(inputTarget ? inputTarget : gameObject);
            _observe.BeginDrag(OnBeginDrag).Drag(OnDrag).EndDrag(OnEndDrag);
        }

        public void Pause()
        {
            _observe.Stop();
        }

        private void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != dragButton) return;

            _moveGroup.Clear();
            // The group is cleared before this check, so a drag without a world position leaves no
            // stale group from the previous move.
            if (!eventData.TryGetWorldPosition(out _lastDragPosition, true)) return;

            var gameObject = eventData.pointerPressRaycast.gameObject;
            if (!gameObject.TryGetComponentInParent<Entity>(out var entity, includeInactive: false)) return;

            var movable = entity.Movable;
            if (movable == null) return;

            var selectable = entity.Selectable;
            if (selectable == null) return;

            _moving = true;

            // Removed again in EndMove.
            _inputSystem.TangleActions.UI.Cancel.Performed += OnCancelMovePressed;

            // Dragging an unselected entity makes it the only selection when selectOnDrag is on.
            // Otherwise only already-selected entities move, unless dragUnselected adds the
            // dragged one.
            if (!selectable.Selected && selectOnDrag)
            {
                foreach (var other in _entities.Selected()) other.Deselect();
                selectable.Select();
            }

            _moveGroup.UnionWith(_entities.SelectedEntities().Where(e => e.Movable != null));
            if (dragUnselected) _moveGroup.Add(entity);
            // Entities whose move cannot start are dropped, so UpdateMove and EndMove reach only
            // entities that began moving.
            _moveGroup.RemoveWhere(movableEntity => !movableEntity.Movable.TryBeginMove(_lastDragPosition));
            // The loop ends when _moving turns false or this component is destroyed.
            PollInput(this.GetCancellationTokenOnDestroy()).Forget();
        }

        private void OnDrag(PointerEventData eventData)
        {
            if (!_moving) return;
            if (!eventData.TryGetWorldPosition(out _lastDragPosition)) return;
            foreach (var entity in _moveGroup) entity.Movable.UpdateMove(_lastDragPosition);
        }

        private void OnEndDrag(PointerEventData eventData) => EndMove(cancel: false);

        private void EndMove(bool cancel)
        {
            // Stops a second end, for example Cancel followed by the normal EndDrag.
            if (!_moving) return;
            _moving = false;

            _inputSystem.TangleActions.UI.Cancel.Performed -= OnCancelMovePressed;

            foreach (var entity in _moveGroup)
            {
                entity.Movable.EndMove(cancel);
            }

            // Moved bits are saved even after a cancel, without awaiting, using the token released
            // in OnDestroy.
            var bits = _moveGroup.OfType<BitEntity>().Select(e => e.AbstractBit).ToArray();
            if (bits.Length > 0)
            {
                _persistentData.UpdateBits(bits, _disposeCancellationTokenSource.Token).AsUniTask().Forget();
            }

            _moveGroup.Clear();
        }

        private void OnCancelMovePressed()
        {
            if (_moving)
            {
                EndMove(true);
            }
        }

        private async UniTaskVoid PollInput(CancellationToken cancellationToken)
        {
            while (_moving && !cancellationToken.IsCancellationRequested)
            {
                if (autoPan) AutoPan();
                await UniTask.Yield();
            }
        }

        private void AutoPan()
        {
            var position = UnityEngine.Input.mousePosition;
            // Each term is 0 outside its edge band and rises to 1 at the screen edge. Example with
            // autoPanAreaSize 50 and the default curve: x = 25 gives InverseLerp(50, 0, 25) = 0.5,
            // curve value 0.5, so aX = 0.5 and the x pull is -0.5.
            var aX = autoPanSensitivityCurve.Evaluate(Mathf.InverseLerp(autoPanAreaSize, 0, position.x));
            var bX = autoPanSensitivityCurve.Evaluate(Mathf.InverseLerp(Screen.width - autoPanAreaSize, Screen.width,
                position.x));
            var aY = autoPanSensitivityCurve.Evaluate(Mathf.InverseLerp(autoPanAreaSize, 0, position.y));
            var bY = autoPanSensitivityCurve.Evaluate(Mathf.InverseLerp(Screen.height - autoPanAreaSize,
                Screen.height, position.y));
            var panDirection = new Vector2(bX - aX, bY - aY);
            // Tiny pulls are skipped. After normalizing, the step is a unit direction times the
            // current view size magnitude times autoPanSensitivity per second, so the curve sets
            // only how the pull is shared between the axes, not the speed.
            if (panDirection.sqrMagnitude > 0.001f)
            {
                panDirection = panDirection.normalized;
                if (_viewport != null)
                    _viewport.Move(panDirection * _viewport.CurrentView.Size.magnitude *
                        autoPanSensitivity * Time.deltaTime, 0.1f);
            }
        }
    }
}
