// Replacement for Zenject (not Zenject's code): installers and contexts. The project context
// lives across scenes; a scene context, when its scene loads, makes a child container, runs the
// scene's installers, injects the scene's MonoBehaviours and initializes, before any of them
// wakes. Each context ticks its ITickables every frame and disposes its IDisposables when destroyed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenject
{
    public abstract class MonoInstaller : MonoBehaviour
    {
        public DiContainer Container { get; internal set; }
        public virtual void InstallBindings() { }
    }

    public abstract class ScriptableObjectInstaller : ScriptableObject
    {
        public DiContainer Container { get; internal set; }
        public virtual void InstallBindings() { }
    }

    public abstract class ScriptableObjectInstaller<TDerived> : ScriptableObjectInstaller
        where TDerived : ScriptableObjectInstaller<TDerived>
    {
    }

    public abstract class Context : MonoBehaviour
    {
        /// <summary>The installers this context runs, set up as the scene or prefab holds them.</summary>
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers = new List<ScriptableObjectInstaller>();
        public List<MonoInstaller> Installers = new List<MonoInstaller>();

        private List<ITickable> _tickables = new List<ITickable>();
        private List<IDisposable> _disposables = new List<IDisposable>();

        public DiContainer Container { get; private set; }

        protected void Run(DiContainer container, IEnumerable<GameObject> injectRoots)
        {
            Container = container;
            foreach (var installer in ScriptableObjectInstallers)
            {
                installer.Container = container;
                installer.InstallBindings();
            }
            foreach (var installer in Installers)
            {
                container.Inject(installer);
                installer.Container = container;
                installer.InstallBindings();
            }
            foreach (var root in injectRoots) container.InjectGameObject(root);

            container.ResolveNonLazy();
            _tickables = container.ResolveOwn<ITickable>();
            _disposables = container.ResolveOwn<IDisposable>();
            foreach (var initializable in container.ResolveOwn<IInitializable>()) initializable.Initialize();
        }

        private void Update()
        {
            foreach (var tickable in _tickables.ToList()) tickable.Tick();
        }

        private void OnDestroy()
        {
            foreach (var disposable in Enumerable.Reverse(_disposables)) disposable.Dispose();
            _disposables.Clear();
        }
    }

    public sealed class ProjectContext : Context
    {
        private static ProjectContext _instance;

        /// <summary>The prefab the project context is made from on first use, as the host provides it.</summary>
        public static GameObject Prefab { get; set; }

        public static ProjectContext Instance
        {
            get
            {
                if (_instance == null) Instantiate(Prefab);
                return _instance;
            }
        }

        private void Awake()
        {
            _instance = this;
            DontDestroyOnLoad(gameObject);
            Run(new DiContainer(), Array.Empty<GameObject>());
        }
    }

    [DefaultExecutionOrder(-9999)]
    public sealed class SceneContext : Context
    {
        private void Awake()
        {
            var roots = gameObject.scene.GetRootGameObjects();
            Run(new DiContainer(ProjectContext.Instance.Container), roots);
        }
    }
}
