// Stand-in for the Unity engine: what Object.Instantiate does. Fresh objects of the same types,
// then the serialized fields copied by Unity's rules.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        // Nested serializable values deeper than this are not copied (Unity stops too).
        const int MaxDepth = 10;

        internal static Object Clone(Object original)
        {
            if (original is null || original.destroyed)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }

            // Original to copy, for every object and component of the cloned hierarchy.
            var map = new Dictionary<Object, Object>();

            if (original is ScriptableObject)
            {
                Object asset = (Object)Activator.CreateInstance(original.GetType(), true);
                map[original] = asset;
                CopyFields(original, asset, map, 0);
                asset.name = original.name + "(Clone)";
                return asset;
            }

            GameObject root = original as GameObject ?? ((Component)original).gameObject;
            var pairs = new List<KeyValuePair<Component, Component>>();
            GameObject copy = CopyTree(root, null, map, pairs);
            copy.name = root.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map, 0);
            }
            Host.AwakeTree(copy);
            return map[original];
        }

        // Objects and components without Awake; the copy of the root is a root scene object.
        static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy.active = source.active;
            map[source] = copy;
            map[source.transform] = copy.transform;

            Transform t = copy.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            if (parent is not null)
            {
                Host.roots.Remove(copy);
                t.parentTransform = parent;
                parent.children.Add(t);
            }

            foreach (Component component in source.components)
            {
                if (component is Transform || component.destroyed)
                {
                    continue;
                }
                Component fresh = copy.AddComponent(component.GetType(), false);
                map[component] = fresh;
                pairs.Add(new KeyValuePair<Component, Component>(component, fresh));
            }

            foreach (Transform child in source.transform.children)
            {
                CopyTree(child.go, t, map, pairs);
            }
            return copy;
        }

        // Public or [SerializeField] instance fields, not [NonSerialized], readonly or delegates.
        static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
            for (Type type = source.GetType(); type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(flags))
                {
                    if (field.IsInitOnly || field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    object value;
                    if (TryCopy(field.GetValue(source), field.FieldType, map, depth, out value))
                    {
                        field.SetValue(target, value);
                    }
                }
            }
        }

        // False when the type is not serialized: the fresh object keeps its own value.
        static bool TryCopy(object value, Type type, Dictionary<Object, Object> map, int depth, out object copy)
        {
            copy = value;
            // Every struct is copied here, even one without [Serializable], which Unity would
            // leave at the fresh object's own value.
            if (type.IsValueType || type == typeof(string))
            {
                return true;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object inside;
                if (value is Object && map.TryGetValue((Object)value, out inside))
                {
                    copy = inside;
                }
                return true;
            }

            Type element = ElementType(type);
            if (element != null)
            {
                if (!IsSerializedElement(element) || depth >= MaxDepth)
                {
                    return false;
                }
                // A null list or array stays null in the copy, whereas Unity's serializer gives
                // the clone an empty one.
                if (value == null)
                {
                    return true;
                }
                IList items = (IList)value;
                IList list = type.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
                for (int i = 0; i < items.Count; i++)
                {
                    object item;
                    TryCopy(items[i], element, map, depth + 1, out item);
                    if (type.IsArray)
                    {
                        list[i] = item;
                    }
                    else
                    {
                        list.Add(item);
                    }
                }
                copy = list;
                return true;
            }

            if (!IsSerializableClass(type) || depth >= MaxDepth)
            {
                return false;
            }
            // A null field of a serializable class stays null here, whereas Unity's serializer
            // gives the clone a new default instance.
            if (value != null)
            {
                // The copy takes the value's runtime type, so a derived instance stays derived;
                // Unity serializes by the field's declared type and would drop the derived part.
                Type actual = value.GetType();
                object fresh = actual.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(actual, true)
                    : RuntimeHelpers.GetUninitializedObject(actual);
                CopyFields(value, fresh, map, depth + 1);
                copy = fresh;
            }
            return true;
        }

        // The element type of a List<T> or a one-dimensional array, else null.
        static Type ElementType(Type type)
        {
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                return type.GetElementType();
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return type.GetGenericArguments()[0];
            }
            return null;
        }

        static bool IsSerializedElement(Type type)
        {
            return type.IsValueType || type == typeof(string) || typeof(Object).IsAssignableFrom(type) || IsSerializableClass(type);
        }

        // A [Serializable] class of the game's own (the framework's collections don't count).
        static bool IsSerializableClass(Type type)
        {
            string space = type.Namespace ?? "";
            return type.IsClass && !type.IsAbstract && type.IsDefined(typeof(SerializableAttribute), false)
                && !typeof(Delegate).IsAssignableFrom(type) && !typeof(Object).IsAssignableFrom(type)
                && space != "System" && !space.StartsWith("System.");
        }
    }
}
