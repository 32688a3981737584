// Stand-in for UnityEngine.ScriptableObject, Resources and UnityEngine.Events (Unity engine). Assets are
// not loaded from disk: the program registers the objects Resources.Load answers under their path.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        [NonSerialized] bool m_Awoken;

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)NewInstance(type);
            so.Wake();
            return so;
        }

        internal void Wake()
        {
            if (m_Awoken) return;
            m_Awoken = true;
            EngineLoop.Call(this, "Awake");
            EngineLoop.Call(this, "OnEnable");
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        // Stand-in hook: makes an object loadable under a Resources path.
        public static void Register(string path, Object asset) => s_Assets[path] = asset;

        public static T Load<T>(string path) where T : Object => s_Assets.TryGetValue(path, out var a) ? a as T : null;
        public static Object Load(string path) => s_Assets.TryGetValue(path, out var a) ? a : null;
        public static T[] LoadAll<T>(string path) where T : Object =>
            s_Assets.Where(p => p.Key == path || p.Key.StartsWith(path.TrimEnd('/') + "/")).Select(p => p.Value).OfType<T>().ToArray();
        /// <summary>
        /// This body is empty: unlike Unity, which frees the asset from memory, this stub keeps it
        /// registered and loadable.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// Unlike Unity, this stub frees nothing; it only returns an operation with no work
        /// attached.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation(null);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
    public delegate void UnityAction<T0, T1, T2>(T0 arg0, T1 arg1, T2 arg2);
    public delegate void UnityAction<T0, T1, T2, T3>(T0 arg0, T1 arg1, T2 arg2, T3 arg3);

    public enum UnityEventCallState { Off, EditorAndRuntime, RuntimeOnly }

    // Persistent listeners are what a scene or prefab would serialize; runtime listeners are added in code.
    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<UnityEventCallState> m_PersistentStates = new List<UnityEventCallState>();
        [SerializeField] internal List<Delegate> m_Persistent = new List<Delegate>();
        [NonSerialized] internal readonly List<Delegate> m_Runtime = new List<Delegate>();

        public int GetPersistentEventCount() => m_Persistent.Count;
        public void SetPersistentListenerState(int index, UnityEventCallState state) => m_PersistentStates[index] = state;
        public void RemoveAllListeners() => m_Runtime.Clear();

        // Stand-in hook: adds a listener as an inspector would (a persistent one).
        public void AddPersistentListener(Delegate call) { m_Persistent.Add(call); m_PersistentStates.Add(UnityEventCallState.RuntimeOnly); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => m_Runtime.Add(call);
        public void RemoveListener(UnityAction call) => m_Runtime.Remove(call);
        public void Invoke() { foreach (var call in Calls()) call(); }
        List<UnityAction> Calls() => m_Persistent.Where((d, i) => m_PersistentStates[i] != UnityEventCallState.Off).Concat(m_Runtime).Cast<UnityAction>().ToList();
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => m_Runtime.Add(call);
        public void RemoveListener(UnityAction<T0> call) => m_Runtime.Remove(call);
        public void Invoke(T0 arg0) { foreach (var call in Calls()) call(arg0); }
        List<UnityAction<T0>> Calls() => m_Persistent.Where((d, i) => m_PersistentStates[i] != UnityEventCallState.Off).Concat(m_Runtime).Cast<UnityAction<T0>>().ToList();
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => m_Runtime.Add(call);
        public void RemoveListener(UnityAction<T0, T1> call) => m_Runtime.Remove(call);
        public void Invoke(T0 arg0, T1 arg1) { foreach (var call in Calls()) call(arg0, arg1); }
        List<UnityAction<T0, T1>> Calls() => m_Persistent.Where((d, i) => m_PersistentStates[i] != UnityEventCallState.Off).Concat(m_Runtime).Cast<UnityAction<T0, T1>>().ToList();
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => m_Runtime.Add(call);
        public void RemoveListener(UnityAction<T0, T1, T2> call) => m_Runtime.Remove(call);
        public void Invoke(T0 arg0, T1 arg1, T2 arg2) { foreach (var call in Calls()) call(arg0, arg1, arg2); }
        List<UnityAction<T0, T1, T2>> Calls() => m_Persistent.Where((d, i) => m_PersistentStates[i] != UnityEventCallState.Off).Concat(m_Runtime).Cast<UnityAction<T0, T1, T2>>().ToList();
    }
}
