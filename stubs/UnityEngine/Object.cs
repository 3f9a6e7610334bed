// Stand-in for the Unity engine (not Unity's code): the object model — Object, GameObject,
// Component, Behaviour, MonoBehaviour, ScriptableObject — written from how the game's scripts call it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None }

    public class Object
    {
        private string _name;
        internal bool destroyed;

        public virtual string name { get => _name ?? ""; set => _name = value; }

        private static bool Alive(Object o) => !ReferenceEquals(o, null) && !o.destroyed;

        // A destroyed object reads as null, as in Unity.
        public static bool operator ==(Object a, Object b) => Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !Alive(this);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>
        /// Uses the short type name, as "Cube (GameObject)", where Unity's ToString gives the full
        /// one, as "Cube (UnityEngine.GameObject)".
        /// </summary>
        public override string ToString() => $"{name} ({GetType().Name})";

        public static T Instantiate<T>(T original) where T : Object => Instantiate(original, null, false);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent = null) where T : Object
        {
            var clone = Instantiate(original, parent, false);
            var transform = (clone as GameObject)?.transform ?? (clone as Component)?.transform;
            if (transform != null)
            {
                transform.position = position;
                transform.rotation = rotation;
            }
            return clone;
        }

        /// <summary>
        /// worldPositionStays is never read in this stub: the clone keeps its local position under
        /// the new parent whatever is passed, unlike Unity, where true keeps the original's world
        /// position.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is ScriptableObject)
            {
                var copy = (T)Cloner.NewInstance(original.GetType());
                Cloner.CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var source = original as GameObject ?? ((Component)(object)original).gameObject;
            var map = new Dictionary<object, object>();
            var root = Cloner.CloneHierarchy(source, map);
            root.name = source.name + "(Clone)";
            root.transform.SetParentSilently(parent);
            if (parent == null) root.SceneOf = SceneManagement.SceneManager.ActiveSceneData;
            Engine.Activate(root);
            return (T)map[original];
        }

        public static void Destroy(Object obj) => Engine.QueueDestroy(obj);

        /// <summary>
        /// Any object, even a deep child, moves its whole root hierarchy into the persistent scene
        /// here, whereas Unity applies DontDestroyOnLoad only to root objects and logs a warning
        /// for others.
        /// </summary>
        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.SceneOf = Engine.DontDestroyScene;
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>(FindObjectsInactive inactive) where T : Object
            => Engine.Find<T>(inactive == FindObjectsInactive.Include).FirstOrDefault();

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sort) where T : Object
            => Engine.Find<T>(false).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive inactive, FindObjectsSortMode sort) where T : Object
            => Engine.Find<T>(inactive == FindObjectsInactive.Include).ToArray();
    }

    public class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal SceneManagement.SceneData SceneOf;
        private bool _active = true;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            SceneOf = SceneManagement.SceneManager.ActiveSceneData;
            Engine.Register(this);
            AddRaw(components.Any(t => typeof(RectTransform).IsAssignableFrom(t)) ? new RectTransform() : new Transform());
            foreach (var type in components)
                if (!typeof(Transform).IsAssignableFrom(type)) AddComponent(type);
        }

        internal GameObject(bool bare) { }

        internal void AddRaw(Component component)
        {
            component.gameObject = this;
            this.components.Add(component);
        }

        public Transform transform => (Transform)components[0];
        public string tag { get; set; } = "Untagged";
        public SceneManagement.Scene scene => new SceneManagement.Scene(transform.root.gameObject.SceneOf);
        public bool activeSelf => _active;
        public bool activeInHierarchy => _active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);
        internal bool IsAsset => transform.root.gameObject.SceneOf == Engine.AssetScene;

        public void SetActive(bool value)
        {
            if (_active == value) return;
            bool was = activeInHierarchy;
            _active = value;
            if (!was && activeInHierarchy) Engine.Activate(this);
            else if (was && !activeInHierarchy) Engine.Deactivate(this);
        }

        internal void SetActiveSilently(bool value) => _active = value;

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            // Only the first type named in each RequireComponent is added, while Unity also adds
            // the second and third.
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (GetComponent(require.m_Type0) == null) AddComponent(require.m_Type0);
            if (type == typeof(RectTransform) && !(transform is RectTransform))
                return transform.BecomeRect();
            var component = (Component)Cloner.NewInstance(type);
            AddRaw(component);
            if (activeInHierarchy) Engine.Awaken(component);
            return component;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => components.FirstOrDefault(c => !c.destroyed && type.IsInstanceOfType(c));
        public bool TryGetComponent<T>(out T component) => (component = GetComponent<T>()) != null;
        public T[] GetComponents<T>() => components.Where(c => !c.destroyed).OfType<T>().ToArray();
        public T GetComponentInChildren<T>(bool includeInactive = false) => transform.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => transform.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => transform.GetComponentInParent<T>(includeInactive);
        /// <summary>
        /// A plain string comparison, so an undefined tag simply gives false here, where Unity
        /// reports an error for it.
        /// </summary>
        public bool CompareTag(string value) => tag == value;
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;
        [NonSerialized] internal bool awoken, started, enabledState;

        public GameObject gameObject { get => gameObjectField; internal set => gameObjectField = value; }
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (var t = transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                var found = t.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var result = new List<T>();
            void Walk(Transform t)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) return;
                result.AddRange(t.gameObject.GetComponents<T>());
                foreach (var child in t.children.ToList()) Walk(child);
            }
            Walk(transform);
            return result.ToArray();
        }

        public bool CompareTag(string value) => gameObject.CompareTag(value);
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (gameObject != null && gameObject.activeInHierarchy && awoken) Engine.SyncEnabled(this);
            }
        }

        public bool isActiveAndEnabled => _enabled && gameObject != null && gameObject.activeInHierarchy && awoken;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{gameObject.name}' is inactive!");
                return null;
            }
            return Engine.StartCoroutine(this, routine);
        }

        public void StopCoroutine(Coroutine routine) { if (routine != null) routine.stopped = true; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            var instance = (ScriptableObject)Cloner.NewInstance(type);
            instance.name = "";
            Engine.CallMessage(instance, "Awake");
            Engine.CallMessage(instance, "OnEnable");
            return instance;
        }
    }
}
