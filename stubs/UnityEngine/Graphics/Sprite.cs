// Stand-in for UnityEngine.Sprite, Renderer, SpriteRenderer, SpriteMask, Material and Shader (Unity engine). Nothing is
// drawn: a sprite is a texture region with its pivot and size in world units, a renderer's bounds follow its
// sprite and transform (or the bounds set on it) and it is visible while they meet a camera's view, and a material
// keeps the property values set on it.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;

        Sprite() { }

        // The pivot is given normalized to the rect (0..1) and kept in pixels, as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.min.x < 0 || rect.min.y < 0 || rect.max.x > texture.width || rect.max.y > texture.height)
                throw new ArgumentException($"Could not create sprite ({rect.min.x}, {rect.min.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
            return new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = pivot * rect.size, m_PixelsPerUnit = pixelsPerUnit };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Vector2 pivot => m_Pivot;

        // Local bounds in world units around the pivot; sprites have 0.2 units of depth in Unity.
        public Bounds bounds => new Bounds((m_Rect.size / 2f - m_Pivot) / m_PixelsPerUnit, new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit, 0.2f));
    }

    public class Renderer : Component
    {
        static readonly List<Renderer> s_All = new List<Renderer>();
        [SerializeField] Material m_Material;
        [NonSerialized] bool m_OwnsMaterial;
        [NonSerialized] Bounds? m_BoundsOverride;
        [NonSerialized] bool m_Visible;

        static Renderer() => EngineLoop.ResetHandlers += () => s_All.Clear();
        protected Renderer() => s_All.Add(this);

        // Unity's culling as a frame renders: a renderer of an active object is visible while its bounds meet an
        // enabled camera's view; a change sends OnBecameVisible or OnBecameInvisible to the object's scripts.
        internal static void Cull()
        {
            s_All.RemoveAll(r => !r);
            foreach (var r in s_All.ToArray())
            {
                bool visible = r && r.gameObject.activeInHierarchy && Camera.AnySees(r.bounds);
                if (visible == r.m_Visible) continue;
                r.m_Visible = visible;
                foreach (var script in r.GetComponents<MonoBehaviour>()) EngineLoop.Call(script, visible ? "OnBecameVisible" : "OnBecameInvisible");
            }
        }

        public Material sharedMaterial { get => m_Material; set { m_Material = value; m_OwnsMaterial = false; } }

        // The first read makes this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (!m_OwnsMaterial && m_Material != null)
                {
                    var name = m_Material.name;
                    m_Material = Instantiate(m_Material);
                    m_Material.name = name + " (Instance)";
                }
                m_OwnsMaterial = true;
                return m_Material;
            }
            set { m_Material = value; m_OwnsMaterial = true; }
        }

        // World-space bounds: the local bounds through the transform, unless bounds were set on the renderer.
        public Bounds bounds
        {
            get
            {
                if (m_BoundsOverride.HasValue) return m_BoundsOverride.Value;
                var local = LocalBounds;
                var result = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    var corner = local.center + Vector3.Scale(local.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1));
                    result.Encapsulate(transform.TransformPoint(corner));
                }
                return result;
            }
            set => m_BoundsOverride = value;
        }

        internal virtual Bounds LocalBounds => default;
    }

    public sealed class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        internal override Bounds LocalBounds => m_Sprite != null ? m_Sprite.bounds : default;
    }

    public sealed class SpriteMask : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        internal override Bounds LocalBounds => m_Sprite != null ? m_Sprite.bounds : default;
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();

        // Every name gets its own id for the life of the process.
        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1;
                return id;
            }
        }

        // There are no shader assets: any name finds the one shader object of that name.
        public static Shader Find(string name)
        {
            if (!s_Shaders.TryGetValue(name, out var shader) || !shader) s_Shaders[name] = shader = new Shader { name = name };
            return shader;
        }
    }

    public class Material : Object
    {
        [SerializeField] Shader m_Shader;
        [SerializeField] List<int> m_Ids = new List<int>();
        [SerializeField] List<float> m_Floats = new List<float>();

        Material() { }
        public Material(Shader shader) { m_Shader = shader; }

        public Shader shader { get => m_Shader; set => m_Shader = value; }

        public void SetFloat(string name, float value) => SetFloat(Shader.PropertyToID(name), value);
        public void SetFloat(int nameID, float value)
        {
            int i = m_Ids.IndexOf(nameID);
            if (i < 0) { m_Ids.Add(nameID); m_Floats.Add(value); }
            else m_Floats[i] = value;
        }

        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public float GetFloat(int nameID)
        {
            int i = m_Ids.IndexOf(nameID);
            return i < 0 ? 0f : m_Floats[i];
        }
    }
}
