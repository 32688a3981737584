// Stand-in for UnityEngine.EventSystems (Unity UI package): UIBehaviour, EventSystem (the selection, raycasts over
// the enabled raycasters sorted front to back, and the current input module's Process each frame), BaseInputModule
// with the enter/exit bookkeeping input modules share, BaseRaycaster, RaycastResult, and the GraphicRaycaster of
// UnityEngine.UI that hit-tests a canvas's graphics.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// EventSystem.current is the first entry of a static list filled in OnEnable, so the earliest
    /// enabled system wins unless current is set. Only that system's Update picks an input module.
    /// Modules reach raycasting through RaycastAll, and selection through SetSelectedGameObject,
    /// whose guard rejects a nested selection.
    /// </summary>
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake() { }
        protected virtual void OnEnable() { }
        protected virtual void Start() { }
        protected virtual void OnDisable() { }
        protected virtual void OnDestroy() { }
        public virtual bool IsActive() => isActiveAndEnabled;
        protected virtual void OnRectTransformDimensionsChange() { }
        protected virtual void OnTransformParentChanged() { }
    }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Systems = new List<EventSystem>();

        [SerializeField] int m_DragThreshold = 10;
        GameObject m_Selected;
        bool m_SelectionGuard;

        public static EventSystem current
        {
            get => s_Systems.Count > 0 ? s_Systems[0] : null;
            set { if (value == null) return; s_Systems.Remove(value); s_Systems.Insert(0, value); }
        }

        public int pixelDragThreshold { get => m_DragThreshold; set => m_DragThreshold = value; }
        public GameObject currentSelectedGameObject => m_Selected;
        public bool alreadySelecting => m_SelectionGuard;
        public BaseInputModule currentInputModule { get; private set; }

        protected override void OnEnable() { base.OnEnable(); s_Systems.Add(this); }
        protected override void OnDisable() { s_Systems.Remove(this); currentInputModule = null; base.OnDisable(); }

        public void SetSelectedGameObject(GameObject selected) => SetSelectedGameObject(selected, new BaseEventData(this));

        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (m_SelectionGuard) { Debug.LogError("Attempting to select " + selected + " while already selecting an object."); return; }
            m_SelectionGuard = true;
            try
            {
                if (selected == m_Selected) return;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.deselectHandler);
                m_Selected = selected;
                ExecuteEvents.Execute(m_Selected, pointer, ExecuteEvents.selectHandler);
            }
            finally { m_SelectionGuard = false; }
        }

        public bool IsPointerOverGameObject() => IsPointerOverGameObject(-1);
        public bool IsPointerOverGameObject(int pointerId) => currentInputModule != null && currentInputModule.IsPointerOverGameObject(pointerId);

        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            Canvas.UpdateRootCanvases();
            foreach (var raycaster in BaseRaycaster.s_Raycasters.ToArray())
                if (raycaster.IsActive()) raycaster.Raycast(eventData, raycastResults);
            raycastResults.Sort(RaycastComparer);
        }

        // Front to back: overlay canvases first, then sorting order, draw order within one root canvas, distance.
        static int RaycastComparer(RaycastResult a, RaycastResult b)
        {
            // Unity's comparer also weighs the event camera depth, sorting layers and each
            // raycaster's render order priority, so hits from different cameras or layers may be
            // ordered differently here.
            if (a.module != b.module && a.module.sortOrderPriority != b.module.sortOrderPriority)
                return b.module.sortOrderPriority.CompareTo(a.module.sortOrderPriority);
            if (a.sortingOrder != b.sortingOrder) return b.sortingOrder.CompareTo(a.sortingOrder);
            if (a.depth != b.depth && a.module.root == b.module.root) return b.depth.CompareTo(a.depth);
            if (a.distance != b.distance) return a.distance.CompareTo(b.distance);
            return a.index.CompareTo(b.index);
        }

        protected virtual void Update()
        {
            if (current != this) return;
            // Unlike Unity, modules get no UpdateModule, ShouldActivateModule, ActivateModule or
            // DeactivateModule calls: the first active module on this object simply runs Process
            // each frame.
            currentInputModule = GetComponents<BaseInputModule>().FirstOrDefault(m => m.IsActive());
            if (currentInputModule != null) currentInputModule.Process();
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected List<RaycastResult> m_RaycastResultCache = new List<RaycastResult>();

        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();
        public virtual bool IsPointerOverGameObject(int pointerId) => false;

        protected static RaycastResult FindFirstRaycast(List<RaycastResult> candidates) =>
            candidates.FirstOrDefault(c => c.gameObject != null);

        protected static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null) return null;
            for (var t1 = g1.transform; t1 != null; t1 = t1.parent)
                for (var t2 = g2.transform; t2 != null; t2 = t2.parent)
                    if (t1 == t2) return t1.gameObject;
            return null;
        }

        // Sends exit to what the pointer left and enter to what it now hovers, up to their common ancestor.
        protected void HandlePointerExitAndEnter(PointerEventData currentPointerData, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || currentPointerData.pointerEnter == null)
            {
                foreach (var h in currentPointerData.hovered.ToArray()) ExecuteEvents.Execute(h, currentPointerData, ExecuteEvents.pointerExitHandler);
                currentPointerData.hovered.Clear();
                if (newEnterTarget == null) { currentPointerData.pointerEnter = null; return; }
            }
            if (currentPointerData.pointerEnter == newEnterTarget) return;
            var commonRoot = FindCommonRoot(currentPointerData.pointerEnter, newEnterTarget);
            if (currentPointerData.pointerEnter != null)
                for (var t = currentPointerData.pointerEnter.transform; t != null && (commonRoot == null || t != commonRoot.transform); t = t.parent)
                {
                    ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerExitHandler);
                    currentPointerData.hovered.Remove(t.gameObject);
                }
            currentPointerData.pointerEnter = newEnterTarget;
            for (var t = newEnterTarget.transform; t != null && t.gameObject != commonRoot; t = t.parent)
            {
                ExecuteEvents.Execute(t.gameObject, currentPointerData, ExecuteEvents.pointerEnterHandler);
                currentPointerData.hovered.Add(t.gameObject);
            }
        }
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
        internal static readonly List<BaseRaycaster> s_Raycasters = new List<BaseRaycaster>();

        public abstract Camera eventCamera { get; }
        public virtual int sortOrderPriority => int.MinValue;
        internal virtual Object root => this;
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);

        protected override void OnEnable() { base.OnEnable(); s_Raycasters.Add(this); }
        protected override void OnDisable() { s_Raycasters.Remove(this); base.OnDisable(); }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public BaseRaycaster module;
        public float distance;
        public float index;
        public int depth;
        public int sortingOrder;
        public Vector3 worldPosition;
        public Vector3 worldNormal;
        public Vector2 screenPosition;

        public bool isValid => module != null && gameObject != null;
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.EventSystems;

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {
        Canvas canvas => GetComponent<Canvas>();

        public override Camera eventCamera => canvas.eventCamera;
        public override int sortOrderPriority => canvas.renderMode == RenderMode.ScreenSpaceOverlay ? canvas.sortingOrder : int.MinValue;
        internal override Object root => canvas.rootCanvas;

        // Hits the canvas's raycast-target graphics under the point, front (last drawn) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var own = canvas;
            var cam = eventCamera;
            var position = eventData.position;
            var drawOrder = own.rootCanvas.GetComponentsInChildren<Graphic>();
            var ray = RectTransformUtility.ScreenPointToRay(cam, position);
            for (int depth = drawOrder.Length - 1; depth >= 0; depth--)
            {
                var g = drawOrder[depth];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvas != own) continue;
                if (!RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, position, cam) || !g.Raycast(position, cam)) continue;
                // Unity's GraphicRaycaster by default skips graphics that face away from the
                // camera and graphics whose renderer is culled; this loop keeps both.
                var forward = g.transform.forward;
                float distance = cam == null ? 0 : Vector3.Dot(forward, g.transform.position - ray.origin) / Vector3.Dot(forward, ray.direction);
                if (distance < 0) continue;
                resultAppendList.Add(new RaycastResult
                {
                    gameObject = g.gameObject, module = this, distance = distance, index = resultAppendList.Count, depth = depth,
                    sortingOrder = g.canvas.sortingCanvas.sortingOrder, worldPosition = ray.GetPoint(distance),
                    worldNormal = forward * -1, screenPosition = position
                });
            }
        }
    }
}
