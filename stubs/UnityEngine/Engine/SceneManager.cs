// Stand-in for UnityEngine.SceneManagement (Unity engine). Engine scenes are not written: a scene is
// made by name, and its root objects are built by the builder the program registers for that name
// (RegisterScene), inside one activation batch so that Awake runs once the whole scene exists.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        internal SceneManager.SceneData Data => SceneManager.DataOf(m_Handle);

        public int handle => m_Handle;
        public string name => Data?.Name;
        /// <summary>
        /// Unlike Unity, where path is the scene asset's project path, this stub returns the bare
        /// scene name.
        /// </summary>
        public string path => Data?.Name;
        public int buildIndex => Data?.BuildIndex ?? -1;
        public bool isLoaded => Data != null && Data.Loaded;
        public int rootCount => Data?.Roots.Count ?? 0;
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Data?.Roots.ToArray() ?? Array.Empty<GameObject>();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); if (Data != null) rootGameObjects.AddRange(Data.Roots); }
        internal int RootIndex(GameObject go) => Data?.Roots.IndexOf(go) ?? -1;

        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object obj) => obj is Scene s && Equals(s);
        public override int GetHashCode() => m_Handle;
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle, BuildIndex = -1;
            public string Name;
            public bool Loaded;
            public readonly List<GameObject> Roots = new List<GameObject>();
        }

        static readonly List<SceneData> s_Scenes = new List<SceneData>();
        static readonly List<(string name, Action<Scene> build)> s_Builders = new List<(string, Action<Scene>)>();
        static SceneData s_DontDestroy, s_Active, s_Building;
        static int s_NextHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        // Stand-in hook: registers how the scene of this name is built (its index is the build index).
        public static void RegisterScene(string name, Action<Scene> build)
        {
            s_Builders.RemoveAll(b => b.name == name);
            s_Builders.Add((name, build));
        }

        internal static SceneData DataOf(int handle) =>
            handle == 0 ? null : s_DontDestroy?.Handle == handle ? s_DontDestroy : s_Scenes.FirstOrDefault(s => s.Handle == handle);

        public static int sceneCount => s_Scenes.Count;
        public static int sceneCountInBuildSettings => s_Builders.Count;
        public static Scene GetActiveScene() => new Scene(Active().Handle);
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes[index].Handle);
        public static Scene GetSceneByName(string name) => new Scene(s_Scenes.FirstOrDefault(s => s.Name == name)?.Handle ?? 0);
        public static Scene GetSceneByBuildIndex(int buildIndex) => new Scene(s_Scenes.FirstOrDefault(s => s.BuildIndex == buildIndex)?.Handle ?? 0);

        public static bool SetActiveScene(Scene scene)
        {
            var data = scene.Data;
            if (data == null || !data.Loaded || data == s_DontDestroy) return false;
            var old = s_Active;
            s_Active = data;
            if (old != data) activeSceneChanged?.Invoke(new Scene(old?.Handle ?? 0), scene);
            return true;
        }

        static SceneData Active()
        {
            if (s_Building != null) return s_Building;
            if (s_Active == null || !s_Active.Loaded) s_Active = s_Scenes.FirstOrDefault() ?? NewScene("Untitled");
            return s_Active;
        }

        static SceneData NewScene(string name)
        {
            var data = new SceneData { Handle = ++s_NextHandle, Name = name, Loaded = true, BuildIndex = s_Builders.FindIndex(b => b.name == name) };
            s_Scenes.Add(data);
            return data;
        }

        public static Scene CreateScene(string sceneName) => new Scene(NewScene(sceneName).Handle);

        /// <summary>
        /// Unlike Unity, which defers a LoadScene call to the next frame, this stub builds the
        /// scene at once, so its objects exist as soon as the call returns.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => Load(sceneName, mode);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => Load(s_Builders[sceneBuildIndex].name, mode);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => new AsyncOperation(() => Load(sceneName, mode));
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => LoadSceneAsync(s_Builders[sceneBuildIndex].name, mode);

        static void Load(string name, LoadSceneMode mode)
        {
            var builder = s_Builders.FirstOrDefault(b => b.name == name);
            // Unity reports an unregistered scene by logging an error; this stub throws instead.
            if (builder.name == null) throw new ArgumentException($"Scene '{name}' couldn't be loaded because it has not been added to the build settings");
            if (mode == LoadSceneMode.Single)
                foreach (var old in s_Scenes.ToList()) Unload(old);
            var data = NewScene(name);
            var scene = new Scene(data.Handle);
            var outer = s_Building;
            s_Building = data;
            try
            {
                using (GameObject.BeginActivationBatch()) builder.build(scene);
            }
            finally { s_Building = outer; }
            if (mode == LoadSceneMode.Single || s_Active == null) SetActiveScene(scene);
            sceneLoaded?.Invoke(scene, mode);
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => new AsyncOperation(() => { if (scene.Data != null) Unload(scene.Data); });
        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        /// <summary>
        /// The options are ignored in this stub, so embedded scene objects are never unloaded
        /// separately as Unity would do.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options) => UnloadSceneAsync(scene);

        static void Unload(SceneData data)
        {
            foreach (var root in data.Roots.ToList()) if (root) Object.DestroyNow(root);
            data.Loaded = false;
            s_Scenes.Remove(data);
            if (s_Active == data) s_Active = s_Scenes.FirstOrDefault();
            sceneUnloaded?.Invoke(new Scene(data.Handle));
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go.transform.parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            RemoveRoot(go);
            AddRoot(go, scene);
        }

        internal static void MoveToDontDestroyOnLoad(GameObject root)
        {
            if (s_DontDestroy == null) s_DontDestroy = new SceneData { Handle = ++s_NextHandle, Name = "DontDestroyOnLoad", Loaded = true };
            RemoveRoot(root);
            AddRoot(root, new Scene(s_DontDestroy.Handle));
        }

        internal static void AddRoot(GameObject go) => AddRoot(go, default);
        internal static void AddRoot(GameObject go, Scene scene)
        {
            var data = scene.Data ?? Active();
            go.m_Scene = new Scene(data.Handle);
            if (!data.Roots.Contains(go)) data.Roots.Add(go);
        }

        internal static void RemoveRoot(GameObject go) => go.m_Scene.Data?.Roots.Remove(go);

        internal static void SetRootIndex(GameObject go, int index)
        {
            var roots = go.m_Scene.Data?.Roots;
            if (roots == null) return;
            roots.Remove(go);
            roots.Insert(Mathf.Clamp(index, 0, roots.Count), go);
        }

        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_Builders.Clear();
            s_DontDestroy = s_Active = s_Building = null;
        }
    }
}
