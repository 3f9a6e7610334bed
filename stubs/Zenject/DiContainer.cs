// Replacement for Zenject (not Zenject's code), written from the game's calls: a container that
// really injects — constructors, [Inject] fields, properties and methods, [InjectOptional] (null
// when unbound), the binding forms the installers use, a parent container, NonLazy, and the
// IInitializable / ITickable / IDisposable lists that a context runs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Zenject
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Parameter)]
    public class InjectAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public sealed class InjectOptionalAttribute : InjectAttribute { }

    public interface IInitializable { void Initialize(); }
    public interface ITickable { void Tick(); }

    public sealed class InjectContext
    {
        internal InjectContext(DiContainer container) => Container = container;
        /// <summary>
        /// Holds only the container, unlike Zenject's InjectContext, which also describes the
        /// object and member being injected, so FromMethod callbacks here can read nothing else.
        /// </summary>
        public DiContainer Container { get; }
    }

    public sealed class ZenjectException : Exception
    {
        public ZenjectException(string message) : base(message) { }
    }

    public class DiContainer
    {
        private readonly List<Binding> _bindings = new List<Binding>();

        public DiContainer(DiContainer parent = null)
        {
            Parent = parent;
            BindInstance(this);
        }

        public DiContainer Parent { get; }

        // ---- binding -------------------------------------------------------------------------

        public ConcreteBinder<T> Bind<T>() => Add(new Binding(typeof(T), new[] { typeof(T) }, this)).As<T>();

        public ConcreteBinder<T> BindInterfacesTo<T>()
            => Add(new Binding(typeof(T), typeof(T).GetInterfaces(), this)).As<T>();

        public ConcreteBinder<T> BindInstance<T>(T instance)
        {
            var binding = Add(new Binding(typeof(T), new[] { typeof(T) }, this));
            binding.Create = _ => instance;
            return binding.As<T>();
        }

        private Binding Add(Binding binding)
        {
            _bindings.Add(binding);
            return binding;
        }

        // ---- resolving -----------------------------------------------------------------------

        public T Resolve<T>() => (T)Resolve(typeof(T));

        public object Resolve(Type contract)
            => TryResolve(contract, out var found) ? found : throw new ZenjectException($"Unable to resolve '{contract.Name}'.");

        private bool TryResolve(Type contract, out object found)
        {
            for (var container = this; container != null; container = container.Parent)
            {
                var matches = container._bindings.Where(b => b.Contracts.Contains(contract)).ToList();
                if (matches.Count > 1) throw new ZenjectException($"Found multiple matches when only one was expected for type '{contract.Name}'.");
                if (matches.Count == 1)
                {
                    found = matches[0].Get();
                    return true;
                }
            }
            found = null;
            return false;
        }

        /// <summary>Every instance this container (not its parent) binds to the contract, in binding order.</summary>
        internal List<T> ResolveOwn<T>()
            => _bindings.Where(b => b.Contracts.Contains(typeof(T))).Select(b => b.Get()).Distinct().Cast<T>().ToList();

        internal void ResolveNonLazy()
        {
            foreach (var binding in _bindings.Where(b => b.NonLazy).ToList()) binding.Get();
        }

        // ---- creating and injecting ----------------------------------------------------------

        public T Instantiate<T>() => (T)Instantiate(typeof(T));

        public object Instantiate(Type type)
        {
            var constructors = type.GetConstructors(BindingFlags.Instance | BindingFlags.Public);
            var constructor = constructors.FirstOrDefault(c => c.IsDefined(typeof(InjectAttribute)))
                              ?? constructors.OrderBy(c => c.GetParameters().Length).FirstOrDefault()
                              ?? throw new ZenjectException($"No public constructor on '{type.Name}'.");
            var instance = constructor.Invoke(Arguments(constructor, type));
            Inject(instance);
            return instance;
        }

        /// <summary>Fills [Inject] fields and properties, then calls [Inject] methods, base classes first.</summary>
        public void Inject(object target)
        {
            var chain = new List<Type>();
            for (var t = target.GetType(); t != null && t != typeof(object); t = t.BaseType) chain.Insert(0, t);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in chain)
            {
                foreach (var field in type.GetFields(flags).Where(f => f.IsDefined(typeof(InjectAttribute))))
                    field.SetValue(target, Value(field.FieldType, field.IsDefined(typeof(InjectOptionalAttribute)), type));
                foreach (var property in type.GetProperties(flags).Where(p => p.IsDefined(typeof(InjectAttribute))))
                    property.SetValue(target, Value(property.PropertyType, property.IsDefined(typeof(InjectOptionalAttribute)), type));
            }
            foreach (var type in chain)
                foreach (var method in type.GetMethods(flags).Where(m => m.IsDefined(typeof(InjectAttribute))))
                    Invoke(method, target, Arguments(method, type));
        }

        private object[] Arguments(MethodBase method, Type owner)
            => method.GetParameters()
                .Select(p => Value(p.ParameterType, p.IsDefined(typeof(InjectOptionalAttribute)) || p.HasDefaultValue, owner, p))
                .ToArray();

        private object Value(Type contract, bool optional, Type owner, ParameterInfo parameter = null)
        {
            if (TryResolve(contract, out var found)) return found;
            if (optional) return parameter != null && parameter.HasDefaultValue ? parameter.DefaultValue : Default(contract);
            throw new ZenjectException($"Unable to resolve '{contract.Name}' while building '{owner.Name}'.");
        }

        private static object Default(Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;

        private static void Invoke(MethodBase method, object target, object[] args)
        {
            try
            {
                method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>
        /// Clones the prefab inactive, injects every MonoBehaviour in the clone, then activates it,
        /// so [Inject] runs before Awake.
        /// </summary>
        public T InstantiatePrefabForComponent<T>(Object prefab, Transform parent = null)
        {
            var source = prefab as GameObject ?? ((Component)prefab).gameObject;
            bool active = source.activeSelf;
            source.SetActive(false);
            GameObject clone;
            try
            {
                clone = Object.Instantiate(source, parent);
            }
            finally
            {
                source.SetActive(active);
            }
            clone.name = source.name;
            InjectGameObject(clone);
            clone.SetActive(active);
            return clone.GetComponentInChildren<T>(true);
        }

        public T InstantiatePrefabForComponent<T>(Object prefab, Vector3 position, Quaternion rotation, Transform parent)
        {
            // The clone is placed only after the inner call has activated it, so its Awake and
            // OnEnable see the prefab's own position, unlike Zenject, which positions it before
            // activation.
            var component = InstantiatePrefabForComponent<T>(prefab, parent);
            ((Component)(object)component).transform.SetPositionAndRotation(position, rotation);
            return component;
        }

        internal void InjectGameObject(GameObject root)
        {
            foreach (var behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
                if (!(behaviour is Context) && !(behaviour is MonoInstaller)) Inject(behaviour);
        }

        internal Component NewComponentOnNewGameObject(Type type, string name)
        {
            var go = new GameObject(name ?? type.Name);
            go.SetActive(false);
            var component = go.AddComponent(type);
            InjectGameObject(go);
            go.SetActive(true);
            return component;
        }
    }

    internal sealed class Binding
    {
        private readonly DiContainer _container;
        private bool _made;
        private object _instance;

        public Binding(Type concrete, Type[] contracts, DiContainer container)
        {
            Concrete = concrete;
            Contracts = contracts;
            _container = container;
            Create = c => c.Container.Instantiate(Concrete);
        }

        public Type Concrete { get; }
        public Type[] Contracts { get; }
        public Func<InjectContext, object> Create { get; set; }
        public string GameObjectName { get; set; }
        public bool NonLazy { get; set; }

        public ConcreteBinder<T> As<T>() => new ConcreteBinder<T>(this);

        /// <summary>Every binding here is AsSingle: made once, on first request.</summary>
        public object Get()
        {
            if (!_made)
            {
                _instance = Create(new InjectContext(_container));
                _made = true;
            }
            return _instance;
        }
    }

    public sealed class ConcreteBinder<T>
    {
        private readonly Binding _binding;
        internal ConcreteBinder(Binding binding) => _binding = binding;

        /// <summary>
        /// Changes nothing because Binding.Get caches every binding; in Zenject a binding without
        /// AsSingle is transient, so code that leaves it out gets one shared instance here but a
        /// new one per request there.
        /// </summary>
        public ConcreteBinder<T> AsSingle() => this;

        public ConcreteBinder<T> NonLazy()
        {
            _binding.NonLazy = true;
            return this;
        }

        public ConcreteBinder<T> WithGameObjectName(string name)
        {
            _binding.GameObjectName = name;
            return this;
        }

        public ConcreteBinder<T> FromMethod(Func<InjectContext, T> method)
        {
            _binding.Create = c => method(c);
            return this;
        }

        public ConcreteBinder<T> FromComponentInHierarchy()
        {
            // Searches every loaded scene and takes the first match in no set order, unlike
            // Zenject, which looks only in the hierarchy of the container's context; with several
            // candidates the pick can differ from Zenject's.
            _binding.Create = _ => Object.FindObjectsByType<Component>(FindObjectsInactive.Include, FindObjectsSortMode.None).OfType<T>().FirstOrDefault()
                                   ?? throw new ZenjectException($"No '{typeof(T).Name}' in the scene hierarchy.");
            return this;
        }

        public ConcreteBinder<T> FromNewComponentOnNewGameObject()
        {
            _binding.Create = c => c.Container.NewComponentOnNewGameObject(typeof(T), _binding.GameObjectName);
            return this;
        }

        public ConcreteBinder<T> FromComponentInNewPrefab(Object prefab)
        {
            _binding.Create = c =>
            {
                var component = c.Container.InstantiatePrefabForComponent<T>(prefab);
                if (_binding.GameObjectName != null) ((Component)(object)component).gameObject.name = _binding.GameObjectName;
                return component;
            };
            return this;
        }
    }
}
