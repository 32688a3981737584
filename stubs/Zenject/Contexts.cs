// Stand-in for Zenject's contexts (Zenject DI library): SceneContext, ProjectContext and GameObjectContext
// build a container (parent first), inject the MonoBehaviours under them, run their installers, and a
// kernel component runs the container's IInitializable (Start), ITickable (Update) and IDisposable
// (OnDestroy). ZenjectSceneLoader loads a scene whose SceneContext gets the loader's scene as parent.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

namespace Zenject
{
    public abstract class Context : MonoBehaviour
    {
        /// <summary>
        /// Only MonoInstallers and the single normal-installer action run here; unlike Zenject's
        /// Context, this one has no ScriptableObjectInstallers or installer prefabs.
        /// </summary>
        [SerializeField] List<MonoInstaller> _monoInstallers = new List<MonoInstaller>();
        [NonSerialized] internal Action<DiContainer> _normalInstaller;
        [NonSerialized] DiContainer _container;

        public IEnumerable<MonoInstaller> Installers { get => _monoInstallers; set => _monoInstallers = value.ToList(); }
        public DiContainer Container => _container;
        public abstract IEnumerable<GameObject> GetRootGameObjects();
        internal virtual void BindContext(DiContainer container) { }

        // Queues the MonoBehaviours under the context for injection, then runs the installers (injected first).
        internal void Install(IEnumerable<DiContainer> parents)
        {
            _container = new DiContainer(parents);
            new FromBinderGeneric<object>(_container.AddBinding(new[] { typeof(Context), GetType() }, GetType())).FromInstance(this);
            bool contextRoot = !(this is SceneContext);
            foreach (var root in GetRootGameObjects())
                foreach (var behaviour in DiContainer.Injectables(root, contextRoot)) _container.QueueForInject(behaviour);
            BindContext(_container);
            _normalInstaller?.Invoke(_container);
            foreach (var installer in _monoInstallers)
            {
                if (installer == null) throw new ZenjectException($"Found a missing MonoInstaller on context '{name}'.");
                _container.Inject(installer);
                installer.InstallBindings();
            }
        }

        internal void Resolve()
        {
            gameObject.AddComponent<MonoKernel>().Setup(_container);
            _container.ResolveRoots();
        }
    }

    // Runs in Awake (before the scene's other scripts, by its execution order) unless auto-run is off, then by Run().
    [DefaultExecutionOrder(-9999)]
    public class SceneContext : Context
    {
        public static Action<DiContainer> ExtraBindingsInstallMethod;
        public static IEnumerable<DiContainer> ParentContainers;

        [SerializeField] bool _autoRun = true;
        [NonSerialized] bool _hasRun;

        static SceneContext() => EngineLoop.ResetHandlers += () => { ExtraBindingsInstallMethod = null; ParentContainers = null; };

        // Stand-in for the inspector's "Auto Run" box.
        public bool AutoRun { get => _autoRun; set => _autoRun = value; }

        void Awake()
        {
            if (_autoRun) Run();
        }

        public void Run()
        {
            if (_hasRun) throw new ZenjectException($"SceneContext '{name}' has already run.");
            _hasRun = true;
            var parents = ParentContainers ?? new[] { ProjectContext.Instance.Container };
            ParentContainers = null;
            Install(parents);
            Resolve();
        }

        public override IEnumerable<GameObject> GetRootGameObjects() => gameObject.scene.GetRootGameObjects();

        internal override void BindContext(DiContainer container)
        {
            container.Bind<ZenjectSceneLoader>().AsSingle();
            var extraBindings = ExtraBindingsInstallMethod;
            ExtraBindingsInstallMethod = null;
            extraBindings?.Invoke(container);
        }
    }

    // Made on first use from the "ProjectContext" prefab in Resources if there is one, else empty; kept across scenes.
    public class ProjectContext : Context
    {
        static ProjectContext s_Instance;

        static ProjectContext() => EngineLoop.ResetHandlers += () => s_Instance = null;

        public static ProjectContext Instance
        {
            get
            {
                if (s_Instance != null) return s_Instance;
                var prefab = Resources.Load<GameObject>("ProjectContext");
                bool makeActive = false;
                var gameObject = prefab != null ? DiContainer.NewPrefabInstance(prefab, null, out makeActive) : new GameObject("ProjectContext", typeof(ProjectContext));
                DontDestroyOnLoad(gameObject);
                s_Instance = gameObject.GetComponent<ProjectContext>() ?? throw new ZenjectException("The ProjectContext prefab has no ProjectContext component.");
                s_Instance.Install(Array.Empty<DiContainer>());
                s_Instance.Resolve();
                if (makeActive) gameObject.SetActive(true);
                return s_Instance;
            }
        }

        public override IEnumerable<GameObject> GetRootGameObjects() => new[] { gameObject };
    }

    // A sub-container for one object: injected by its parent context (Construct), or made by ByNewPrefabMethod.
    public class GameObjectContext : Context
    {
        [Inject]
        public void Construct(DiContainer parentContainer)
        {
            Install(new[] { parentContainer });
            Resolve();
        }

        public override IEnumerable<GameObject> GetRootGameObjects() => new[] { gameObject };
        internal override void BindContext(DiContainer container) => container.DefaultParent = transform;

        internal static object ResolveFromNewPrefab(DiContainer parent, Object prefab, Action<DiContainer> installer, Type contract)
        {
            var gameObject = DiContainer.NewPrefabInstance(prefab, parent.DefaultParent, out var makeActive);
            if (gameObject.GetComponent<GameObjectContext>() != null)
                throw new ZenjectException($"Found GameObjectContext already attached to prefab '{prefab.name}'; ByNewPrefabMethod adds it.");
            var context = gameObject.AddComponent<GameObjectContext>();
            context._normalInstaller = installer;
            context.Install(new[] { parent });
            var result = context.Container.Resolve(contract);
            context.Resolve();
            if (makeActive) gameObject.SetActive(true);
            return result;
        }
    }

    // The kernel of one context's container (Zenject's Initializable/Tickable/DisposableManager, local bindings only).
    sealed class MonoKernel : MonoBehaviour
    {
        [NonSerialized] List<IInitializable> _initializables;
        [NonSerialized] List<ITickable> _tickables;
        [NonSerialized] List<IDisposable> _disposables;
        [NonSerialized] bool _initialized, _disposed;

        internal void Setup(DiContainer container)
        {
            _initializables = Ordered<IInitializable>(container);
            _tickables = Ordered<ITickable>(container);
            _disposables = Ordered<IDisposable>(container);
            _disposables.Reverse();
        }

        static List<T> Ordered<T>(DiContainer container) =>
            container.ResolveAll(new InjectContext { Container = container, MemberType = typeof(T), ObjectType = typeof(MonoKernel) }, true)
                .Cast<T>().OrderBy(x => container.ExecutionOrder(x.GetType())).ToList();

        void Start()
        {
            if (_initializables == null) return;
            _initialized = true;
            foreach (var i in _initializables) Guard(i, "initializing", i.Initialize);
        }

        /// <summary>
        /// Only ITickable is driven here; unlike Zenject's MonoKernel, this one has no FixedUpdate
        /// or LateUpdate pass for IFixedTickable or ILateTickable, and OnDestroy runs no
        /// ILateDisposable.
        /// </summary>
        void Update()
        {
            if (_initialized) foreach (var t in _tickables) Guard(t, "ticking", t.Tick);
        }

        void OnDestroy()
        {
            if (_disposables == null || _disposed) return;
            _disposed = true;
            foreach (var d in _disposables) Guard(d, "disposing", d.Dispose);
        }

        static void Guard(object target, string what, Action action)
        {
            try { action(); }
            catch (Exception e) { throw new ZenjectException($"Error occurred while {what} '{target.GetType()}'.", e); }
        }
    }

    public class ZenjectSceneLoader
    {
        readonly DiContainer _sceneContainer;

        public ZenjectSceneLoader([InjectOptional] SceneContext sceneRoot) { _sceneContainer = sceneRoot?.Container; }

        // Loads at the next frame's early update; the scene's SceneContext (when it runs) gets this scene's
        // container as parent and runs extraBindings before its installers.
        public AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode loadMode = LoadSceneMode.Single, Action<DiContainer> extraBindings = null) =>
            new AsyncOperation(() =>
            {
                // Whenever this scene has a container, the new scene takes it as parent; in
                // Zenject that happens only with LoadSceneRelationship.Child, and the default
                // relationship gives the ProjectContext container as parent.
                SceneContext.ParentContainers = _sceneContainer == null ? null : new[] { _sceneContainer };
                SceneContext.ExtraBindingsInstallMethod = extraBindings;
                SceneManager.LoadScene(sceneName, loadMode);
            });
    }
}
