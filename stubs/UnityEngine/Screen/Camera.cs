// Stand-in for UnityEngine.Camera (Unity engine): projection between world, viewport and screen space from the
// camera's transform, orthographic or perspective, over the whole screen. Camera.main is the first enabled camera
// tagged "MainCamera". Rendering draws nothing; it tells renderers whether a camera sees them.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        static readonly List<Camera> s_Enabled = new List<Camera>();

        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f, m_FieldOfView = 60f, m_NearClipPlane = 0.3f;
        [SerializeField] RenderTexture m_TargetTexture;

        public static Camera main => s_Enabled.Find(c => c.CompareTag("MainCamera"));

        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }
        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public RenderTexture targetTexture { get => m_TargetTexture; set => m_TargetTexture = value; }

        /// <summary>
        /// pixelWidth and pixelHeight are always the full screen size in this stub, ignoring
        /// targetTexture, unlike Unity, where they follow the camera's viewport rect and any target
        /// texture.
        /// </summary>
        public int pixelWidth => Screen.width;
        public int pixelHeight => Screen.height;
        public float aspect => pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f;

        /// <summary>
        /// Render does nothing in this stub, unlike Unity, where it renders the camera once into
        /// its target texture or the screen.
        /// </summary>
        public void Render() { }

        void OnEnable() => s_Enabled.Add(this);
        void OnDisable() => s_Enabled.Remove(this);

        Vector3 ToLocal(Vector3 world) => Quaternion.Inverse(transform.rotation) * (world - transform.position);
        Vector3 ToWorld(Vector3 local) => transform.position + transform.rotation * local;

        // Half the view's width and height at distance z in front of the camera.
        Vector2 HalfExtents(float z)
        {
            float h = m_Orthographic ? m_OrthographicSize : z * (float)Math.Tan(m_FieldOfView * Mathf.Deg2Rad / 2);
            return new Vector2(h * aspect, h);
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var l = ToLocal(position);
            var e = HalfExtents(l.z);
            return new Vector3(0.5f + l.x / (2 * e.x), 0.5f + l.y / (2 * e.y), l.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            var e = HalfExtents(position.z);
            return ToWorld(new Vector3((position.x - 0.5f) * 2 * e.x, (position.y - 0.5f) * 2 * e.y, position.z));
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        // Whether the bounds meet the view of an enabled camera (across its width and height).
        internal static bool AnySees(Bounds bounds) => s_Enabled.Exists(camera =>
        {
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = -min;
            for (int i = 0; i < 8; i++)
            {
                var v = camera.WorldToViewportPoint(bounds.center + Vector3.Scale(bounds.extents, new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1)));
                min = Vector2.Min(min, v);
                max = Vector2.Max(max, v);
            }
            return min.x <= 1 && max.x >= 0 && min.y <= 1 && max.y >= 0;
        });

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);

        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));

        public Ray ViewportPointToRay(Vector3 position)
        {
            var origin = ViewportToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            return new Ray(origin, m_Orthographic ? transform.forward : origin - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
