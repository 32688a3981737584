// Stand-in for UnityEngine.InputSystem.UI.InputSystemUIInputModule (Unity Input System): each frame it
// reads its point/click/scroll actions (by default bound to the mouse), raycasts into the UI, and sends
// enter/exit, down/up/click (with click counts; a press off the selected object deselects it), drag (as the
// pointer moves past the drag threshold, or at once where useDragThreshold was turned off) and scroll events.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : BaseInputModule
    {
        [SerializeField] InputActionReference m_PointAction, m_LeftClickAction, m_RightClickAction, m_MiddleClickAction, m_ScrollWheelAction;
        PointerEventData m_Pointer;
        RaycastResult m_LastRaycast;
        GameObject m_LastPress;
        readonly bool[] m_Pressed = new bool[3];
        readonly List<RaycastResult> m_Hits = new List<RaycastResult>();

        public InputActionReference point { get => m_PointAction; set => m_PointAction = value; }
        public InputActionReference leftClick { get => m_LeftClickAction; set => m_LeftClickAction = value; }
        public InputActionReference rightClick { get => m_RightClickAction; set => m_RightClickAction = value; }
        public InputActionReference middleClick { get => m_MiddleClickAction; set => m_MiddleClickAction = value; }
        public InputActionReference scrollWheel { get => m_ScrollWheelAction; set => m_ScrollWheelAction = value; }

        protected override void Awake()
        {
            base.Awake();
            m_PointAction ??= Default("Point", InputActionType.PassThrough, "<Mouse>/position");
            m_LeftClickAction ??= Default("Click", InputActionType.PassThrough, "<Mouse>/leftButton");
            m_RightClickAction ??= Default("RightClick", InputActionType.PassThrough, "<Mouse>/rightButton");
            m_MiddleClickAction ??= Default("MiddleClick", InputActionType.PassThrough, "<Mouse>/middleButton");
            m_ScrollWheelAction ??= Default("ScrollWheel", InputActionType.PassThrough, "<Mouse>/scroll");
        }

        static InputActionReference Default(string name, InputActionType type, string binding) =>
            InputActionReference.Create(new InputAction(name, type, binding));

        protected override void OnEnable()
        {
            base.OnEnable();
            foreach (var a in new[] { m_PointAction, m_LeftClickAction, m_RightClickAction, m_MiddleClickAction, m_ScrollWheelAction })
                a?.action?.Enable();
        }

        /// <summary>
        /// The argument is ignored in this stub, so any id returns the single mouse pointer's last
        /// hit. The Input System module instead looks up the pointer state for that id.
        /// </summary>
        public RaycastResult GetLastRaycastResult(int pointerOrTouchId) => m_LastRaycast;
        /// <summary>
        /// The pointerId is ignored here, and only the one mouse pointer is checked. The Input
        /// System module resolves the id to a specific pointer or touch.
        /// </summary>
        public override bool IsPointerOverGameObject(int pointerId) => m_Pointer?.pointerEnter != null;

        /// <summary>
        /// This stub handles only one mouse-style pointer. It has no touch or tracked-device
        /// pointers and sends no move, submit or cancel navigation events, all of which the Input
        /// System module also processes.
        /// </summary>
        public override void Process()
        {
            m_Pointer ??= new PointerEventData(eventSystem) { pointerId = -1 };
            var position = m_PointAction.action.ReadValue<Vector2>();
            m_Pointer.delta = position - m_Pointer.position;
            m_Pointer.position = position;
            m_Hits.Clear();
            eventSystem.RaycastAll(m_Pointer, m_Hits);
            m_LastRaycast = m_Pointer.pointerCurrentRaycast = FindFirstRaycast(m_Hits);
            HandlePointerExitAndEnter(m_Pointer, m_LastRaycast.gameObject);

            ProcessButton(PointerEventData.InputButton.Left, m_LeftClickAction);
            ProcessButton(PointerEventData.InputButton.Right, m_RightClickAction);
            ProcessButton(PointerEventData.InputButton.Middle, m_MiddleClickAction);

            var scroll = m_ScrollWheelAction.action.ReadValue<Vector2>();
            if (scroll.sqrMagnitude > 0)
            {
                m_Pointer.scrollDelta = scroll;
                ExecuteEvents.ExecuteHierarchy(m_LastRaycast.gameObject, m_Pointer, ExecuteEvents.scrollHandler);
                m_Pointer.scrollDelta = Vector2.zero;
            }
        }

        void ProcessButton(PointerEventData.InputButton button, InputActionReference action)
        {
            int i = (int)button;
            bool pressed = action.action.ReadValue<float>() >= 0.5f;
            var p = m_Pointer;
            p.button = button;
            var target = p.pointerCurrentRaycast.gameObject;
            if (pressed && !m_Pressed[i])
            {
                p.eligibleForClick = true;
                p.pressPosition = p.position;
                p.pointerPressRaycast = p.pointerCurrentRaycast;
                p.dragging = false;
                p.useDragThreshold = true;
                if (ExecuteEvents.GetEventHandler<ISelectHandler>(target) != eventSystem.currentSelectedGameObject) eventSystem.SetSelectedGameObject(null, p);
                var press = ExecuteEvents.ExecuteHierarchy(target, p, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
                p.clickCount = press == m_LastPress && Time.unscaledTime - p.clickTime < 0.3f ? p.clickCount + 1 : 1;
                p.clickTime = Time.unscaledTime;
                p.pointerPress = m_LastPress = press;
                p.rawPointerPress = target;
                p.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(target);
                if (p.pointerDrag != null) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.initializePotentialDrag);
            }
            else if (pressed && p.pointerDrag != null)
            {
                // A drag begins as the pointer moves: at once if a potential-drag handler turned the threshold off.
                if (!p.dragging && p.delta.sqrMagnitude > 0 && (!p.useDragThreshold || (p.position - p.pressPosition).sqrMagnitude >= eventSystem.pixelDragThreshold * eventSystem.pixelDragThreshold))
                {
                    p.dragging = true;
                    p.eligibleForClick = false;
                    ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.beginDragHandler);
                }
                if (p.dragging && p.delta.sqrMagnitude > 0) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.dragHandler);
            }
            else if (!pressed && m_Pressed[i])
            {
                ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerUpHandler);
                if (p.pointerPress != null && p.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(target) && p.eligibleForClick)
                    ExecuteEvents.Execute(p.pointerPress, p, ExecuteEvents.pointerClickHandler);
                else if (p.dragging)
                    ExecuteEvents.ExecuteHierarchy(target, p, ExecuteEvents.dropHandler);
                if (p.dragging && p.pointerDrag != null) ExecuteEvents.Execute(p.pointerDrag, p, ExecuteEvents.endDragHandler);
                p.eligibleForClick = false;
                p.dragging = false;
                p.pointerDrag = null;
                p.rawPointerPress = p.pointerPress = null;
            }
            m_Pressed[i] = pressed;
        }
    }
}
