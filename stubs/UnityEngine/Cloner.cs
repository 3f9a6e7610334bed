// Stand-in for the Unity engine (not Unity's code): what Instantiate copies. A clone gets the
// serialized fields of each component (public or [SerializeField], lists and [Serializable] values
// copied deep); references inside the cloned hierarchy point at the clone's own objects.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private static readonly object Skip = new object();

        public static object NewInstance(Type type) => Activator.CreateInstance(type, true);

        public static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var pairs = new List<(Component from, Component to)>();
            var root = CloneObject(source, map, pairs);
            foreach (var (from, to) in pairs) CopyFields(from, to, map);
            return root;
        }

        private static GameObject CloneObject(GameObject source, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var clone = new GameObject(true) { name = source.name, tag = source.tag };
            clone.SetActiveSilently(source.activeSelf);
            clone.SceneOf = SceneManagement.SceneManager.ActiveSceneData;
            Engine.Register(clone);
            map[source] = clone;
            foreach (var component in source.components.Where(c => !c.destroyed))
            {
                var copy = (Component)NewInstance(component.GetType());
                clone.AddRaw(copy);
                map[component] = copy;
                pairs.Add((component, copy));
            }
            foreach (var child in source.transform.children)
                CloneObject(child.gameObject, map, pairs).transform.SetParentSilently(clone.transform);
            return clone;
        }

        public static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            bool ownType = from.GetType().Assembly == typeof(Cloner).Assembly;
            for (var type = from.GetType(); type != null && type != typeof(Object) && type != typeof(object); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (field.IsInitOnly || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType)) continue;
                    bool serialized = ownType || field.IsPublic || field.IsDefined(typeof(SerializeField), true);
                    if (!serialized) continue;
                    var value = CopyValue(field.GetValue(from), map);
                    if (value != Skip) field.SetValue(to, value);
                }
            }
        }

        private static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A null is copied as null, while Unity's serializer gives a clone a fresh
                // instance for a null field of a [Serializable] class type.
                case null:
                    return null;
                case Object unityObject:
                    return map.TryGetValue(unityObject, out var clone) ? clone : unityObject;
                case string _:
                    return value;
                case Array array:
                {
                    var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                    for (var i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
                    return copy;
                }
                case IList list when value.GetType().IsGenericType:
                {
                    var copy = (IList)NewInstance(value.GetType());
                    foreach (var item in list) copy.Add(CopyValue(item, map));
                    return copy;
                }
            }
            var type = value.GetType();
            // Any value type is copied here, even a struct without [Serializable], which Unity's
            // serializer would not copy and would leave at its default in the clone.
            if (type.IsPrimitive || type.IsEnum || (type.IsValueType && !type.IsDefined(typeof(SerializableAttribute), false))) return value;
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return Skip;
            var deep = NewInstance(type);
            CopyFields(value, deep, map);
            return deep;
        }
    }
}
