// Stand-in for UnityEngine.UI graphics (Unity UI package): Graphic, MaskableGraphic, Image, RawImage, the mesh
// path (VertexHelper, IMeshModifier, BaseMeshEffect) and the per-frame canvas update. Nothing is drawn, but a dirty
// graphic still builds its quad and passes it through its mesh modifiers at the canvas update, after layout.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Unity's canvas update, run late in every frame: screen-space canvases follow the screen and camera, dirty
    // layouts are rebuilt, then dirty graphics.
    internal static class CanvasUpdateRegistry
    {
        /// <summary>
        /// Graphics queue themselves here when their vertices change while active, and the
        /// PostLateUpdate pass is hooked on first use. At that pass the queue is emptied, and each
        /// still-active graphic fills the shared VertexHelper with its rect quad. It then hands the
        /// quad to every IMeshModifier on its object, in component order.
        /// </summary>
        static bool s_Hooked;
        static readonly List<Graphic> s_Graphics = new List<Graphic>();

        static CanvasUpdateRegistry() => EngineLoop.ResetHandlers += () => { s_Hooked = false; s_Graphics.Clear(); };

        internal static void Touch()
        {
            if (s_Hooked) return;
            s_Hooked = true;
            EngineLoop.Register(EnginePhase.PostLateUpdate, () => { PerformUpdate(); return true; });
        }

        internal static void RegisterGraphic(Graphic g)
        {
            if (!s_Graphics.Contains(g)) s_Graphics.Add(g);
            Touch();
        }

        static void PerformUpdate()
        {
            Canvas.UpdateRootCanvases();
            LayoutRebuilder.RebuildDirty();
            var graphics = s_Graphics.ToArray();
            s_Graphics.Clear();
            foreach (var g in graphics) if (g != null && g.IsActive()) g.Rebuild();
        }
    }

    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static readonly VertexHelper s_VertexHelper = new VertexHelper();

        [SerializeField] protected Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        /// <summary>
        /// Unlike Unity, which marks vertices dirty only when the color really changes, any
        /// assignment here re-queues the graphic. The material setter likewise queues a vertex
        /// rebuild where Unity marks the material dirty.
        /// </summary>
        public virtual Color color { get => m_Color; set { m_Color = value; SetVerticesDirty(); } }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;
        public CanvasRenderer canvasRenderer => GetComponent<CanvasRenderer>();
        public Canvas canvas => GetComponentsInParent<Canvas>().FirstOrDefault(c => c.isActiveAndEnabled);

        static Material s_DefaultMaterial;
        // Unity falls back to the default UI material.
        public virtual Material material { get => m_Material ? m_Material : s_DefaultMaterial ? s_DefaultMaterial : s_DefaultMaterial = new Material((Shader)null) { name = "Default UI Material" }; set { m_Material = value; SetVerticesDirty(); } }
        public virtual Material materialForRendering => material;

        public virtual void SetAllDirty() { SetLayoutDirty(); SetVerticesDirty(); }
        public virtual void SetLayoutDirty() { if (IsActive()) LayoutRebuilder.MarkLayoutForRebuild(rectTransform); }
        public virtual void SetVerticesDirty() { if (IsActive()) CanvasUpdateRegistry.RegisterGraphic(this); }

        protected override void OnEnable() { base.OnEnable(); SetAllDirty(); }
        protected override void OnDisable() { LayoutRebuilder.MarkLayoutForRebuild(rectTransform); base.OnDisable(); }
        protected override void OnTransformParentChanged() { base.OnTransformParentChanged(); SetAllDirty(); }

        protected override void OnRectTransformDimensionsChange()
        {
            if (!gameObject.activeInHierarchy) return;
            SetVerticesDirty();
            if (!LayoutRebuilder.s_Rebuilding) SetLayoutDirty();
        }

        internal virtual void Rebuild()
        {
            s_VertexHelper.Clear();
            OnPopulateMesh(s_VertexHelper);
            foreach (var modifier in GetComponents<IMeshModifier>()) modifier.ModifyMesh(s_VertexHelper);
        }

        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = rectTransform.rect;
            Color32 c = color;
            vh.AddVert(new Vector3(r.min.x, r.min.y), c, new Vector4(0, 0, 0, 0));
            vh.AddVert(new Vector3(r.min.x, r.max.y), c, new Vector4(0, 1, 0, 0));
            vh.AddVert(new Vector3(r.max.x, r.max.y), c, new Vector4(1, 1, 0, 0));
            vh.AddVert(new Vector3(r.max.x, r.min.y), c, new Vector4(1, 0, 0, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }

        // Whether the point passes the raycast filters (canvas groups, ICanvasRaycastFilter components) up the hierarchy.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            bool ignoreParentGroups = false;
            for (var t = transform; t != null; t = t.parent)
            {
                bool stop = false;
                foreach (var c in t.GetComponents<Component>())
                {
                    if (c is Canvas canvas && canvas.overrideSorting) stop = true;
                    if (!(c is ICanvasRaycastFilter filter)) continue;
                    if (c is CanvasGroup group)
                    {
                        if (!group.enabled || ignoreParentGroups) continue;
                        ignoreParentGroups = group.ignoreParentGroups;
                    }
                    if (!filter.IsRaycastLocationValid(sp, eventCamera)) return false;
                }
                if (stop) break;
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    /// <summary>
    /// Sprite, preserveAspect and fillAmount are only stored: unlike Unity's Image, the mesh stays
    /// the plain rect quad from Graphic.
    /// </summary>
    public class Image : MaskableGraphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] bool m_PreserveAspect;
        [SerializeField] float m_FillAmount = 1f;
        Sprite m_OverrideSprite;

        public Sprite sprite { get => m_Sprite; set { m_Sprite = value; SetAllDirty(); } }
        public Sprite overrideSprite { get => m_OverrideSprite != null ? m_OverrideSprite : m_Sprite; set { m_OverrideSprite = value; SetAllDirty(); } }
        public bool preserveAspect { get => m_PreserveAspect; set { m_PreserveAspect = value; SetVerticesDirty(); } }
        public float fillAmount { get => m_FillAmount; set { m_FillAmount = Mathf.Clamp01(value); SetVerticesDirty(); } }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;

        public Texture texture { get => m_Texture; set { m_Texture = value; SetVerticesDirty(); } }
    }

    public class VertexHelper
    {
        readonly List<UIVertex> m_Vertices = new List<UIVertex>();
        readonly List<int> m_Indices = new List<int>();

        public int currentVertCount => m_Vertices.Count;

        public void Clear() { m_Vertices.Clear(); m_Indices.Clear(); }
        public void PopulateUIVertex(ref UIVertex vertex, int i) => vertex = m_Vertices[i];
        public void SetUIVertex(UIVertex vertex, int i) => m_Vertices[i] = vertex;
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => m_Vertices.Add(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddTriangle(int idx0, int idx1, int idx2) { m_Indices.Add(idx0); m_Indices.Add(idx1); m_Indices.Add(idx2); }
    }

    public interface IMeshModifier
    {
        void ModifyMesh(VertexHelper verts);
    }

    [ExecuteAlways]
    public abstract class BaseMeshEffect : UIBehaviour, IMeshModifier
    {
        public Graphic graphic => GetComponent<Graphic>();

        protected override void OnEnable() { base.OnEnable(); if (graphic != null) graphic.SetVerticesDirty(); }
        protected override void OnDisable() { if (graphic != null) graphic.SetVerticesDirty(); base.OnDisable(); }

        public abstract void ModifyMesh(VertexHelper vh);
    }
}
