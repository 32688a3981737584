// Stand-in for UnityEngine.Canvas, RenderMode, CanvasGroup, CanvasRenderer, ICanvasRaycastFilter and UIVertex (Unity
// engine). A root canvas in screen space covers the screen: in overlay mode its world units are screen pixels
// (scaled by scaleFactor), in camera mode it faces its camera at planeDistance. Canvas groups gate raycasts and
// interaction. Nothing is drawn.
using System.Collections.Generic;
using UnityEngine.UI;

namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public interface ICanvasRaycastFilter
    {
        bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera);
    }

    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        static readonly List<Canvas> s_Enabled = new List<Canvas>();

        [SerializeField] RenderMode m_RenderMode;
        [SerializeField] Camera m_Camera;
        [SerializeField] float m_ScaleFactor = 1f, m_PlaneDistance = 100f;
        [SerializeField] int m_SortingOrder;
        [SerializeField] bool m_OverrideSorting;

        public RenderMode renderMode { get => m_RenderMode; set { m_RenderMode = value; UpdateRootRect(); } }
        public Camera worldCamera { get => m_Camera; set { m_Camera = value; UpdateRootRect(); } }
        public float scaleFactor { get => m_ScaleFactor; set { m_ScaleFactor = value; UpdateRootRect(); } }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public bool overrideSorting { get => m_OverrideSorting; set => m_OverrideSorting = value; }
        public bool isRootCanvas => transform.parent == null || transform.parent.GetComponentInParent<Canvas>() == null;

        public Canvas rootCanvas
        {
            get { var all = GetComponentsInParent<Canvas>(); return all[all.Length - 1]; }
        }

        // The camera that events on this canvas are seen through; null for screen-space overlay.
        internal Camera eventCamera =>
            m_RenderMode == RenderMode.ScreenSpaceOverlay || (m_RenderMode == RenderMode.ScreenSpaceCamera && m_Camera == null) ? null
            : m_Camera != null ? m_Camera : Camera.main;

        // The canvas whose sorting order a graphic under this one is drawn with.
        internal Canvas sortingCanvas => m_OverrideSorting || isRootCanvas ? this : transform.parent.GetComponentInParent<Canvas>().sortingCanvas;

        void OnEnable()
        {
            s_Enabled.Add(this);
            UpdateRootRect();
            CanvasUpdateRegistry.Touch();
        }

        void OnDisable() => s_Enabled.Remove(this);

        internal static void UpdateRootCanvases()
        {
            foreach (var c in s_Enabled.ToArray()) c.UpdateRootRect();
        }

        void UpdateRootRect()
        {
            if (!isActiveAndEnabled || m_RenderMode == RenderMode.WorldSpace || !isRootCanvas) return;
            var rt = (RectTransform)transform;
            var size = new Vector2(Screen.width, Screen.height) / m_ScaleFactor;
            var position = new Vector3(Screen.width / 2f, Screen.height / 2f);
            var rotation = Quaternion.identity;
            float scale = m_ScaleFactor;
            var cam = eventCamera;
            if (cam != null)
            {
                position = cam.ViewportToWorldPoint(new Vector3(0.5f, 0.5f, m_PlaneDistance));
                scale = (cam.ViewportToWorldPoint(new Vector3(0.5f, 1f, m_PlaneDistance)) - cam.ViewportToWorldPoint(new Vector3(0.5f, 0f, m_PlaneDistance))).magnitude / size.y;
                rotation = cam.transform.rotation;
            }
            RectWrite.Anchors(rt, Vector2.zero, Vector2.zero);
            RectWrite.Size(rt, size);
            if ((rt.position - position).sqrMagnitude > 1e-8f) rt.position = position;
            if (Quaternion.Dot(rt.rotation, rotation) < 0.999999f) rt.rotation = rotation;
            if ((rt.localScale - Vector3.one * scale).sqrMagnitude > 1e-10f) rt.localScale = Vector3.one * scale;
        }
    }

    // Writes to a RectTransform only when the value changes, so no dimension-change messages go out for nothing.
    internal static class RectWrite
    {
        internal static void Size(RectTransform rt, Vector2 size) { if (rt.sizeDelta != size) rt.sizeDelta = size; }
        internal static void Anchors(RectTransform rt, Vector2 min, Vector2 max)
        {
            if (rt.anchorMin != min) rt.anchorMin = min;
            if (rt.anchorMax != max) rt.anchorMax = max;
        }
        internal static void AnchoredPosition(RectTransform rt, Vector2 position) { if (rt.anchoredPosition != position) rt.anchoredPosition = position; }
    }

    public sealed class CanvasGroup : Behaviour, ICanvasRaycastFilter
    {
        [SerializeField] float m_Alpha = 1f;
        [SerializeField] bool m_Interactable = true, m_BlocksRaycasts = true, m_IgnoreParentGroups;

        public float alpha { get => m_Alpha; set => m_Alpha = value; }
        public bool interactable { get => m_Interactable; set => m_Interactable = value; }
        public bool blocksRaycasts { get => m_BlocksRaycasts; set => m_BlocksRaycasts = value; }
        public bool ignoreParentGroups { get => m_IgnoreParentGroups; set => m_IgnoreParentGroups = value; }

        public bool IsRaycastLocationValid(Vector2 sp, Camera eventCamera) => m_BlocksRaycasts;
    }

    /// <summary>
    /// CanvasRenderer has no members in this stub, unlike Unity's, which holds the mesh, colour and
    /// material that a graphic is drawn with.
    /// </summary>
    public sealed class CanvasRenderer : Component { }

    /// <summary>
    /// UIVertex here holds only position, colour and uv0, while Unity's also has normal, tangent
    /// and uv1 to uv3.
    /// </summary>
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }
}
