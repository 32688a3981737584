// Stand-in for UnityEngine.Object (Unity engine): instance ids, Unity's ==/bool rules on destroyed
// objects, Destroy at the end of the frame, Instantiate copying a GameObject tree with its serialized
// fields (references inside the tree remapped), and the FindObject(s)OfType queries over live objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8,
        DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61
    }

    public enum FindObjectsSortMode { None, InstanceID }
    public enum FindObjectsInactive { Exclude, Include }

    public class Object
    {
        static int s_NextId;
        internal int m_InstanceID;
        internal bool m_Destroyed;
        string m_Name;

        public Object()
        {
            m_InstanceID = Interlocked.Increment(ref s_NextId);
            lock (EngineLoop.s_Live) EngineLoop.s_Live.Add(this);
        }

        public virtual string name { get => m_Name ?? ""; set => m_Name = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => m_InstanceID;
        public override string ToString() => $"{name} ({GetType().FullName})";
        public override int GetHashCode() => m_InstanceID;
        public override bool Equals(object other) => other is Object o ? this == o : other == null && m_Destroyed;

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.m_Destroyed;
        public static bool operator ==(Object x, Object y)
        {
            bool xn = IsNull(x), yn = IsNull(y);
            if (xn || yn) return xn && yn;
            return ReferenceEquals(x, y);
        }
        public static bool operator !=(Object x, Object y) => !(x == y);
        public static implicit operator bool(Object exists) => !IsNull(exists);

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            if (!EngineLoop.s_PendingDestroy.Any(p => ReferenceEquals(p.obj, obj)))
                EngineLoop.s_PendingDestroy.Add((obj, Time.time + t));
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        /// <summary>
        /// allowDestroyingAssets is ignored, so any object is destroyed at once, unlike Unity,
        /// which refuses to destroy an asset unless the flag is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNull(obj)) DestroyNow(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            switch (obj)
            {
                case GameObject go: go.DestroyTree(); break;
                case Component c: c.DestroyComponent(); break;
                default:
                    if (obj is ScriptableObject)
                    {
                        EngineLoop.Call(obj, "OnDisable");
                        EngineLoop.Call(obj, "OnDestroy");
                    }
                    obj.MarkDestroyed();
                    break;
            }
        }

        internal void MarkDestroyed()
        {
            m_Destroyed = true;
            lock (EngineLoop.s_Live) EngineLoop.s_Live.Remove(this);
        }

        /// <summary>
        /// A child GameObject, or a component on one, has its whole root tree moved in this stub,
        /// unlike Unity, which works only on root GameObjects and only warns for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) SceneManager.MoveToDontDestroyOnLoad(go.transform.root.gameObject);
        }

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Clone(original, null, false, null);
        public static Object Instantiate(Object original, Transform parent) => Clone(original, parent, false, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Clone(original, parent, instantiateInWorldSpace, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Clone(original, null, true, (position, rotation));
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Clone(original, parent, true, (position, rotation));
        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, false, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, worldPositionStays, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, true, (position, rotation));
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, true, (position, rotation));

        static Object Clone(Object original, Transform parent, bool worldStays, (Vector3, Quaternion)? pose)
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = (Object)NewInstance(original.GetType());
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = copy };
                CopySerializedFields(original, copy, map, 0);
                copy.name = original.name + "(Clone)";
                if (copy is ScriptableObject so) so.Wake();
                return copy;
            }
            GameObject clone;
            using (GameObject.BeginActivationBatch())
            {
                var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
                clone = sourceGo.CloneTree(map);
                clone.name = sourceGo.name + "(Clone)";
                foreach (var pair in map.ToList())
                    if (pair.Key is Component sc && !(sc is Transform))
                        CopySerializedFields(sc, (Component)pair.Value, map, 0);
                if (parent != null) clone.transform.SetParent(parent, worldStays && pose == null);
                else SceneManager.AddRoot(clone);
                if (pose != null) clone.transform.SetPositionAndRotation(pose.Value.Item1, pose.Value.Item2);
                if (original is Component oc) return map.TryGetValue(oc, out var r) ? (Object)r : null;
            }
            return clone;
        }

        internal static object NewInstance(Type type)
        {
            var ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            var instance = ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
            if (instance is Object) FillSerializedDefaults(instance, 0);
            return instance;
        }

        // As Unity's serializer does for a new object: serialized strings, lists, arrays and [Serializable]
        // class fields are never null ([SerializeReference] and object references stay null).
        static void FillSerializedDefaults(object target, int depth)
        {
            if (depth > 7) return;
            foreach (var f in SerializedFields(target.GetType()))
            {
                if (f.GetValue(target) != null || f.IsDefined(typeof(SerializeReference), true)) continue;
                var t = f.FieldType;
                object value = null;
                if (t == typeof(string)) value = "";
                else if (t.IsArray) value = Array.CreateInstance(t.GetElementType(), 0);
                else if (IsList(t)) value = Activator.CreateInstance(t);
                else if (t.IsClass && !t.IsAbstract && !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false) && !t.IsGenericTypeDefinition)
                {
                    value = NewInstance(t);
                    FillSerializedDefaults(value, depth + 1);
                }
                if (value != null) f.SetValue(target, value);
            }
        }

        static readonly Dictionary<Type, FieldInfo[]> s_SerializedFields = new Dictionary<Type, FieldInfo[]>();

        // Fields Unity serializes: public or [SerializeField]/[SerializeReference], not static, readonly or [NonSerialized].
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (s_SerializedFields.TryGetValue(type, out var fields)) return fields;
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), true) || f.IsDefined(typeof(SerializeReference), true))
                        list.Add(f);
                }
            return s_SerializedFields[type] = list.ToArray();
        }

        internal static void CopySerializedFields(object from, object to, Dictionary<object, object> map, int depth)
        {
            foreach (var f in SerializedFields(from.GetType()))
            {
                var reference = f.IsDefined(typeof(SerializeReference), true);
                if (TryCopy(f.GetValue(from), f.FieldType, reference, map, depth, out var value))
                    f.SetValue(to, value);
            }
        }

        static bool TryCopy(object value, Type type, bool byReference, Dictionary<object, object> map, int depth, out object result)
        {
            result = value;
            if (value == null) return typeof(Object).IsAssignableFrom(type) || byReference || type.IsArray || IsList(type) || type.IsDefined(typeof(SerializableAttribute), false);
            if (value is Object o) { result = map.TryGetValue(o, out var mapped) ? mapped : o; return true; }
            // A persistent listener calls its target's method, and a copy calls the copy of its target, as in Unity.
            if (value is Delegate d) { if (d.Target is Object t && map.TryGetValue(t, out var target)) result = Delegate.CreateDelegate(d.GetType(), target, d.Method); return true; }
            var vt = value.GetType();
            if (vt.IsPrimitive || vt.IsEnum || value is string || value is decimal) return true;
            if (depth > 10) return false;
            if (value is Array array)
            {
                var element = vt.GetElementType();
                var copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                    if (TryCopy(array.GetValue(i), element, byReference, map, depth + 1, out var item)) copy.SetValue(item, i);
                result = copy;
                return true;
            }
            if (IsList(vt))
            {
                var element = vt.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(vt);
                foreach (var e in (IList)value)
                    copy.Add(TryCopy(e, element, byReference, map, depth + 1, out var item) ? item : null);
                result = copy;
                return true;
            }
            if (!vt.IsDefined(typeof(SerializableAttribute), false) && !byReference && !vt.IsValueType) return false;
            if (vt.IsValueType && (vt.Namespace ?? "").StartsWith("UnityEngine")) return true;
            var clone = vt.IsValueType ? value : NewInstance(vt);
            if (vt.IsValueType) clone = RuntimeHelpers.GetObjectValue(value);
            CopySerializedFields(value, clone, map, depth + 1);
            result = clone;
            return true;
        }

        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);

        // ---- queries ----
        static IEnumerable<Object> LiveObjects()
        {
            lock (EngineLoop.s_Live) return EngineLoop.s_Live.ToList();
        }

        static bool IsFindable(Object o, bool includeInactive)
        {
            if (o.m_Destroyed) return false;
            if (o is Component c) // one made with new has no game object, and no scene to be found in
                return c.gameObject is GameObject go && go.scene.isLoaded && (includeInactive || (go.activeInHierarchy && (!(c is Behaviour b) || b.enabled)));
            if (o is GameObject g) return g.scene.isLoaded && (includeInactive || g.activeInHierarchy);
            return true;
        }

        public static T FindObjectOfType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType<T>(includeInactive).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object => FindObjectOfType<T>(inactive == FindObjectsInactive.Include);
        public static T FindFirstObjectByType<T>() where T : Object => FindObjectOfType<T>(false);
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType<T>(false);
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object =>
            LiveObjects().OfType<T>().Where(o => IsFindable(o, includeInactive)).OrderBy(o => o.m_InstanceID).ToArray();
        /// <summary>
        /// The sort mode is ignored, and results always come sorted by instance id, unlike Unity,
        /// where FindObjectsSortMode.None gives no particular order.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => FindObjectsOfType<T>(false);
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static Object[] FindObjectsOfType(Type type) =>
            LiveObjects().Where(o => type.IsInstanceOfType(o) && IsFindable(o, false)).OrderBy(o => o.m_InstanceID).ToArray();
    }
}
