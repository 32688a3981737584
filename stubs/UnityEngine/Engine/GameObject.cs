// Stand-in for UnityEngine.GameObject (Unity engine): components, the active state with Awake/OnEnable/
// OnDisable as Unity runs them, component queries over the hierarchy, and the static finds.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal Scene m_Scene;
        bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, Type.EmptyTypes) { }
        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            var transformType = components.FirstOrDefault(t => typeof(Transform).IsAssignableFrom(t)) ?? typeof(Transform);
            m_Transform = (Transform)NewInstance(transformType);
            m_Transform.m_GameObject = this;
            m_Components.Add(m_Transform);
            SceneManager.AddRoot(this);
            using (BeginActivationBatch())
                foreach (var t in components) if (!typeof(Transform).IsAssignableFrom(t)) AddComponent(t);
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag in this stub, unlike Unity, which rejects a tag that is
        /// not defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any integer is stored as the layer in this stub, unlike Unity, which accepts only 0 to
        /// 31 and reports an error for other values.
        /// </summary>
        public int layer { get; set; }
        public bool isStatic { get; set; }
        public Scene scene => transform.root.gameObject.m_Scene;
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        /// <summary>
        /// A plain string comparison in this stub, unlike Unity, which reports an error when the
        /// tag is not defined.
        /// </summary>
        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value) return;
            m_ActiveSelf = value;
            RefreshTree();
        }

        // ---- activation ----
        static int s_BatchDepth;
        static readonly List<Component> s_Batched = new List<Component>();

        sealed class Batch : IDisposable
        {
            public void Dispose()
            {
                if (--s_BatchDepth > 0) return;
                var list = s_Batched.ToList();
                s_Batched.Clear();
                foreach (var c in list.OrderBy(c => EngineLoop.ExecutionOrder(c.GetType())))
                    if (!c.m_Destroyed) c.Refresh();
            }
        }

        // Defers Awake/OnEnable of components added meanwhile until the whole tree exists, then runs them in execution order.
        public static IDisposable BeginActivationBatch()
        {
            s_BatchDepth++;
            return new Batch();
        }

        internal void RefreshTree()
        {
            foreach (var go in SelfAndDescendants().ToList())
                foreach (var c in go.m_Components.ToList())
                    Refresh(c);
        }

        internal static void Refresh(Component c)
        {
            if (s_BatchDepth > 0) { if (!s_Batched.Contains(c)) s_Batched.Add(c); return; }
            c.Refresh();
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (var child in transform.m_Children.ToList())
                foreach (var go in child.gameObject.SelfAndDescendants())
                    yield return go;
        }

        // ---- components ----
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Neither DisallowMultipleComponent nor an abstract or non-Component type is checked here,
        /// unlike Unity, which refuses such an AddComponent call and reports an error.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (var require in componentType.GetCustomAttributes<RequireComponent>(true))
                foreach (var t in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                    if (t != null && GetComponent(t) == null) AddComponent(t);
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(m_Transform)) return m_Transform;
                var replacement = (Transform)NewInstance(componentType);
                replacement.m_GameObject = this;
                m_Transform.MoveTo(replacement);
                m_Components[m_Components.IndexOf(m_Transform)] = replacement;
                m_Transform.MarkDestroyed();
                m_Transform = replacement;
                return replacement;
            }
            var component = (Component)NewInstance(componentType);
            component.m_GameObject = this;
            m_Components.Add(component);
            if (component is MonoBehaviour mb) EngineLoop.AddBehaviour(mb);
            Refresh(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)m_Components.FirstOrDefault(c => c is T && !c.m_Destroyed);
        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);
        public bool TryGetComponent<T>(out T component) { component = GetComponent<T>(); return component != null; }
        public bool TryGetComponent(Type type, out Component component) { component = GetComponent(type); return component != null; }
        public T[] GetComponents<T>() => m_Components.Where(c => !c.m_Destroyed).OfType<T>().ToArray();
        public Component[] GetComponents(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed).ToArray();
        public void GetComponents<T>(List<T> results) { results.Clear(); results.AddRange(GetComponents<T>()); }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInChildren(Type type, bool includeInactive = false) =>
            Walk(includeInactive).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => Walk(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInChildren<T>(List<T> results) => GetComponentsInChildren(false, results);
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInChildren<T>(includeInactive)); }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
        public T GetComponentInParent<T>(bool includeInactive) => GetComponentsInParent<T>(includeInactive).FirstOrDefault();
        public Component GetComponentInParent(Type type) => Ancestors(false).SelectMany(g => g.GetComponents(type)).FirstOrDefault();
        public T[] GetComponentsInParent<T>() => GetComponentsInParent<T>(false);
        public T[] GetComponentsInParent<T>(bool includeInactive) => Ancestors(includeInactive).SelectMany(g => g.GetComponents<T>()).ToArray();
        public void GetComponentsInParent<T>(bool includeInactive, List<T> results) { results.Clear(); results.AddRange(GetComponentsInParent<T>(includeInactive)); }

        IEnumerable<GameObject> Walk(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.m_Children.ToList())
                foreach (var go in child.gameObject.Walk(includeInactive))
                    yield return go;
        }

        IEnumerable<GameObject> Ancestors(bool includeInactive)
        {
            for (var t = transform; t != null; t = t.parent)
                if (includeInactive || t.gameObject.activeInHierarchy) yield return t.gameObject;
        }

        /// <summary>
        /// The options argument is ignored, so no error is reported when no component has the
        /// method, unlike Unity, which reports a missing receiver under RequireReceiver.
        /// </summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            foreach (var c in m_Components.OfType<MonoBehaviour>().ToList())
                if (EngineLoop.MessageOf(c.GetType(), methodName, 1) != null) EngineLoop.Call(c, methodName, value);
                else EngineLoop.Call(c, methodName);
        }

        // ---- destruction and copies ----
        internal void DestroyTree()
        {
            var all = SelfAndDescendants().ToList();
            foreach (var go in all)
                foreach (var c in go.m_Components.ToList())
                    if (c.m_EnabledNotified) { c.m_EnabledNotified = false; c.OnDisabled(); }
            foreach (var go in all)
                foreach (var c in go.m_Components.ToList())
                    c.DestroyComponent();
            if (transform.parent != null) transform.parent.m_Children.Remove(transform);
            SceneManager.RemoveRoot(this);
            foreach (var go in all) go.MarkDestroyed();
        }

        internal GameObject CloneTree(Dictionary<object, object> map)
        {
            var copy = new GameObject(name, m_Transform.GetType()) { tag = tag, layer = layer };
            SceneManager.RemoveRoot(copy);
            copy.m_ActiveSelf = m_ActiveSelf;
            map[this] = copy;
            map[m_Transform] = copy.m_Transform;
            m_Transform.CopyLocalTo(copy.m_Transform);
            foreach (var c in m_Components)
                if (!(c is Transform) && !c.m_Destroyed)
                {
                    var cc = (Component)NewInstance(c.GetType());
                    cc.m_GameObject = copy;
                    copy.m_Components.Add(cc);
                    if (cc is MonoBehaviour mb) EngineLoop.AddBehaviour(mb);
                    map[c] = cc;
                    Refresh(cc);
                }
            foreach (var child in m_Transform.m_Children)
            {
                var childCopy = child.gameObject.CloneTree(map);
                childCopy.m_Transform.m_Parent = copy.m_Transform;
                copy.m_Transform.m_Children.Add(childCopy.m_Transform);
            }
            return copy;
        }

        // ---- finds ----
        public static GameObject Find(string name) =>
            FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(g => g.name == name || PathOf(g) == name.TrimStart('/'));
        public static GameObject FindWithTag(string tag) => FindGameObjectsWithTag(tag).FirstOrDefault();
        public static GameObject FindGameObjectWithTag(string tag) => FindWithTag(tag);
        /// <summary>
        /// A tag that is not defined gives an empty array in this stub, and FindWithTag then gives
        /// null, unlike Unity, which throws for an undefined tag.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag) =>
            FindObjectsOfType<Transform>().Select(t => t.gameObject).Where(g => g.tag == tag).ToArray();

        static string PathOf(GameObject g) => g.transform.parent == null ? g.name : PathOf(g.transform.parent.gameObject) + "/" + g.name;
    }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }
}
