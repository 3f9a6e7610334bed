// Stand-in for the Unity engine (not Unity's code): the host's side of it. The program that plays
// Unity's part registers scenes, opens the first one and drives frames; this class runs the
// lifecycle (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy, found by name),
// coroutines, deferred destruction and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        private static readonly Dictionary<string, Action> Scenes = new Dictionary<string, Action>();
        private static readonly List<GameObject> Objects = new List<GameObject>();
        private static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        private static readonly List<Object> DestroyQueue = new List<Object>();
        private static readonly Dictionary<(Type, string), MethodInfo> Messages = new Dictionary<(Type, string), MethodInfo>();
        private static (string scene, AsyncOperation operation)? _pendingLoad;
        private static AsyncOperation _pendingCompletion;
        private static bool _loading;
        private static GameObject _assets;

        internal static readonly SceneData DontDestroyScene = new SceneData("DontDestroyOnLoad");
        internal static readonly SceneData AssetScene = new SceneData("");

        /// <summary>Raised while a scene is being built, after its registered builder: add its objects here.</summary>
        public static event Action<string> SceneBuilding;

        /// <summary>Application.persistentDataPath, as the host sets it.</summary>
        public static string PersistentDataPath { get; set; } = System.IO.Path.GetTempPath();

        /// <summary>True once Application.Quit was called.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>The host's "Build Settings": a scene name and what the scene holds when it opens.</summary>
        public static void RegisterScene(string name, Action build) => Scenes[name] = build;

        internal static bool HasScene(string name) => name != null && Scenes.ContainsKey(name);

        /// <summary>Forgets every object, scene, time and key: a fresh engine for a new boot.</summary>
        public static void Reset()
        {
            Shutdown();
            Scenes.Clear();
            Objects.Clear();
            Coroutines.Clear();
            DestroyQueue.Clear();
            SceneBuilding = null;
            _pendingLoad = null;
            _pendingCompletion = null;
            _assets = null;
            QuitRequested = false;
            SceneManager.ResetState();
            Time.ResetState();
            InputSystem.InputSystem.ResetState();
            Screen.fullScreen = true;
            EventSystems.EventSystem.current = null;
            Random.InitState(Environment.TickCount);
        }

        /// <summary>A prefab: an object outside every scene that runs no callbacks; clones of it do.</summary>
        public static GameObject NewPrefab(string name, params Type[] components)
        {
            if (_assets == null)
            {
                _assets = new GameObject("[Assets]");
                _assets.SetActive(false);
                _assets.SceneOf = AssetScene;
            }
            var prefab = new GameObject(name);
            prefab.transform.SetParent(_assets.transform, false);
            foreach (var type in components) prefab.AddComponent(type);
            return prefab;
        }

        /// <summary>Opens the launch scene at once, as the player does on start.</summary>
        public static void OpenScene(string name) => LoadNow(name);

        /// <summary>Quitting: every object is destroyed, so each gets its OnDisable and OnDestroy.</summary>
        public static void Shutdown()
        {
            // Only OnDisable and OnDestroy come from here; Unity sends OnApplicationQuit to the
            // active scripts before tearing down, and this stub sends none.
            foreach (var go in Objects.Where(o => !o.destroyed && o.transform.parent == null && !o.IsAsset).ToList()) DestroyNow(go);
        }

        /// <summary>One frame of <paramref name="deltaTime"/> unscaled seconds.</summary>
        public static void Frame(float deltaTime)
        {
            Time.Advance(deltaTime);
            if (_pendingCompletion != null)
            {
                var operation = _pendingCompletion;
                _pendingCompletion = null;
                operation.Complete();
            }
            if (_pendingLoad != null)
            {
                var (scene, operation) = _pendingLoad.Value;
                _pendingLoad = null;
                LoadNow(scene);
                _pendingCompletion = operation;
            }

            // A frame here runs Start, Update, coroutines and LateUpdate only; Unity would also
            // call FixedUpdate zero or more times before Update, which this stub never sends.
            foreach (var behaviour in Behaviours())
            {
                if (behaviour.started || !behaviour.isActiveAndEnabled) continue;
                behaviour.started = true;
                if (CallMessage(behaviour, "Start") is IEnumerator routine) StartCoroutine((MonoBehaviour)behaviour, routine);
            }
            foreach (var behaviour in Behaviours())
                if (behaviour.started && behaviour.isActiveAndEnabled) CallMessage(behaviour, "Update");
            foreach (var coroutine in Coroutines.ToList()) coroutine.Step(false);
            foreach (var behaviour in Behaviours())
                if (behaviour.started && behaviour.isActiveAndEnabled) CallMessage(behaviour, "LateUpdate");

            var destroying = DestroyQueue.ToList();
            DestroyQueue.Clear();
            foreach (var target in destroying) DestroyNow(target);
            Coroutines.RemoveAll(c => c.done);
        }

        private static List<Behaviour> Behaviours()
            => Objects.Where(o => !o.destroyed).SelectMany(o => o.components.OfType<Behaviour>()).ToList();

        internal static void Register(GameObject go) => Objects.Add(go);

        internal static GameObject[] Roots(SceneData scene)
            => Objects.Where(o => !o.destroyed && o.transform.parent == null && o.SceneOf == scene).ToArray();

        internal static IEnumerable<T> Find<T>(bool includeInactive) where T : Object
        {
            foreach (var go in Objects.ToList())
            {
                if (go.destroyed || go.IsAsset || (!includeInactive && !go.activeInHierarchy)) continue;
                if (go is T asObject) yield return asObject;
                foreach (var component in go.components.OfType<T>().ToList())
                    if (!component.destroyed) yield return component;
            }
        }

        // ---- scenes --------------------------------------------------------------------------

        internal static void QueueLoad(string name, AsyncOperation operation) => _pendingLoad = (name, operation);

        private static void LoadNow(string name)
        {
            foreach (var go in Roots(SceneManager.ActiveSceneData)) DestroyNow(go);

            var scene = new SceneData(name);
            SceneManager.ActiveSceneData = scene;
            _loading = true;
            try
            {
                Scenes[name]?.Invoke();
                SceneBuilding?.Invoke(name);
            }
            finally
            {
                _loading = false;
            }

            var components = Roots(scene).SelectMany(r => r.GetComponentsInChildren<Component>(true))
                .OrderBy(c => c.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).ToList();
            foreach (var component in components)
                if (!component.awoken && !component.destroyed && component.gameObject.activeInHierarchy) Awaken(component);

            SceneManager.RaiseLoaded(new Scene(scene));
        }

        // ---- lifecycle -----------------------------------------------------------------------

        internal static void Awaken(Component component)
        {
            if (_loading || component.gameObject.IsAsset) return;
            component.awoken = true;
            CallMessage(component, "Awake");
            if (component is Behaviour behaviour && behaviour.enabled && !component.destroyed && component.gameObject.activeInHierarchy)
            {
                component.enabledState = true;
                CallMessage(component, "OnEnable");
            }
        }

        internal static void Activate(GameObject go)
        {
            if (_loading || !go.activeInHierarchy) return;
            foreach (var component in go.components.ToList())
            {
                if (component.destroyed || !go.activeInHierarchy) continue;
                if (!component.awoken) Awaken(component);
                else if (component is Behaviour behaviour) SyncEnabled(behaviour);
            }
            foreach (var child in go.transform.children.ToList())
                if (child.gameObject.activeSelf) Activate(child.gameObject);
        }

        internal static void Deactivate(GameObject go)
        {
            foreach (var component in go.components.ToList())
            {
                if (component.enabledState)
                {
                    component.enabledState = false;
                    CallMessage(component, "OnDisable");
                }
                if (component is MonoBehaviour mono) StopCoroutines(mono);
            }
            foreach (var child in go.transform.children.ToList()) Deactivate(child.gameObject);
        }

        internal static void SyncEnabled(Behaviour behaviour)
        {
            bool want = behaviour.enabled && behaviour.gameObject.activeInHierarchy;
            if (want == behaviour.enabledState) return;
            behaviour.enabledState = want;
            CallMessage(behaviour, want ? "OnEnable" : "OnDisable");
        }

        internal static void QueueDestroy(Object target)
        {
            if (target is null) return;
            // An asset has no scene objects to tear down: it reads as null at once.
            if (target is ScriptableObject) target.destroyed = true;
            else DestroyQueue.Add(target);
        }

        private static void DestroyNow(Object target)
        {
            if (target == null) return;
            // A Transform falls through to the whole-object path below, so destroying one destroys
            // its GameObject; Unity refuses to destroy a Transform and logs an error instead.
            if (target is Component component && !(target is Transform))
            {
                DestroyComponent(component);
                component.gameObject.components.Remove(component);
                return;
            }

            var go = target as GameObject ?? ((Component)target).gameObject;
            foreach (var child in go.transform.children.ToList()) DestroyNow(child.gameObject);
            foreach (var each in go.components.ToList()) DestroyComponent(each);
            go.transform.SetParentSilently(null);
            go.destroyed = true;
            Objects.Remove(go);
        }

        private static void DestroyComponent(Component component)
        {
            if (component.destroyed) return;
            if (component.enabledState)
            {
                component.enabledState = false;
                CallMessage(component, "OnDisable");
            }
            if (component is MonoBehaviour mono) StopCoroutines(mono);
            if (component.awoken) CallMessage(component, "OnDestroy");
            component.destroyed = true;
        }

        /// <summary>Calls a callback found by name, private or inherited, as Unity finds it.</summary>
        internal static object CallMessage(object target, string message)
        {
            var type = target.GetType();
            if (!Messages.TryGetValue((type, message), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                        null, Type.EmptyTypes, null);
                Messages[(type, message)] = method;
            }
            // An exception from a callback leaves this call and the rest of the frame; Unity would
            // log it and go on with the next script.
            try
            {
                return method?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        // ---- coroutines ----------------------------------------------------------------------

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            Coroutines.Add(coroutine);
            coroutine.Step(true);
            return coroutine;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (var coroutine in Coroutines.Where(c => c.owner == (object)owner)) coroutine.stopped = true;
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private object _waitingOn;
        private float _resumeAt;
        internal bool stopped;
        internal bool done => stopped || _stack.Count == 0;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            _stack.Push(routine);
        }

        /// <summary>Runs the routine up to its next yield, if what it waits on is over.</summary>
        internal void Step(bool first)
        {
            if (done) return;
            if (!first)
            {
                if (_waitingOn is WaitForSeconds && Time.time < _resumeAt) return;
                if (_waitingOn is WaitForSecondsRealtime && Time.unscaledTime < _resumeAt) return;
                if (_waitingOn is Coroutine inner && !inner.done) return;
            }
            while (!done)
            {
                var top = _stack.Peek();
                if (!top.MoveNext())
                {
                    _stack.Pop();
                    continue;
                }
                if (done) return;
                _waitingOn = top.Current;
                switch (_waitingOn)
                {
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    case Coroutine inner when inner.done:
                        continue;
                    case WaitForSeconds wait:
                        _resumeAt = Time.time + wait.seconds;
                        break;
                    case WaitForSecondsRealtime wait:
                        _resumeAt = Time.unscaledTime + wait.seconds;
                        break;
                }
                return;
            }
        }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }

    /// <summary>
    /// Unity derives this from CustomYieldInstruction, with a waitTime property and keepWaiting;
    /// here it is a plain YieldInstruction that Coroutine.Step checks against Time.unscaledTime.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) => seconds = time;
    }

    /// <summary>
    /// Only completed exists here: there is no isDone, progress or allowSceneActivation.
    /// </summary>
    public sealed class AsyncOperation
    {
        /// <summary>
        /// A handler added after the operation has completed is never called here, whereas Unity
        /// calls one added late at once.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete() => completed?.Invoke(this);
    }
}
