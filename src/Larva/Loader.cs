using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using DragonPop;

namespace Larva
{
    /// <summary>
    /// Starts hierarchies: bindings, then injection, then setup, then begin, each pass top-down.
    /// </summary>
    public static class Loader
    {
        static ConditionalWeakTable<Component, object> started = new ConditionalWeakTable<Component, object>();

        public static bool IsStarted(Component component)
        {
            object value;
            return started.TryGetValue(component, out value);
        }

        /// <summary>
        /// Components added by one pass, such as the controllers a context adds in MapBindings,
        /// take part in the passes after it. Each component is started once.
        /// </summary>
        public static void StartPrefab(GameObject go)
        {
            if (go == null)
            {
                return;
            }

            var components = new List<Component>();

            Collect(go, components);
            foreach (var component in components)
            {
                var context = component as Context;
                if (context != null)
                {
                    context.MapBindings();
                }
            }

            Collect(go, components);
            foreach (var component in components)
            {
                if (component != null)
                {
                    Injector.Inject(component, component.transform);
                }
            }

            Collect(go, components);
            foreach (var component in components)
            {
                if (component is Context)
                {
                    (component as Context).Setup();
                }
                else if (component is MessageBehaviour)
                {
                    (component as MessageBehaviour).Setup();
                }
            }

            Collect(go, components);
            foreach (var component in components)
            {
                var context = component as Context;
                if (context != null)
                {
                    context.Begin();
                }
            }
        }

        /// <summary>
        /// Appends, top-down, the components under go that are not started yet, and marks them.
        /// </summary>
        static void Collect(GameObject go, List<Component> components)
        {
            foreach (var component in go.GetComponentsInChildren<Component>())
            {
                if (!IsStarted(component))
                {
                    started.Add(component, null);
                    components.Add(component);
                }
            }
        }

        /// <summary>
        /// Returns null for a null prefab. Objects still on the default layer take the given layer.
        /// </summary>
        public static GameObject InstantiatePrefab(Object prefab, Transform parent, int layer, bool start = true)
        {
            if (prefab == null)
            {
                return null;
            }

            var clone = Object.Instantiate(prefab);
            var go = clone is Component ? (clone as Component).gameObject : clone as GameObject;
            if (go == null)
            {
                return null;
            }

            go.transform.parent = parent;
            Utility.SetLayerRecursivelyIfDefault(go, layer);

            if (start)
            {
                StartPrefab(go);
            }

            return go;
        }
    }
}
