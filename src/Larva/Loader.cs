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

            var owned = new HashSet<Component>(ReferenceEqualityComparer.Instance);

            foreach (var component in Claim(go, owned))
            {
                var context = component as Context;
                if (context != null)
                {
                    context.MapBindings();
                }
            }

            foreach (var component in Claim(go, owned))
            {
                if (component != null)
                {
                    Injector.Inject(component, component.transform);
                }
            }

            foreach (var component in Claim(go, owned))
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

            foreach (var component in Claim(go, owned))
            {
                var context = component as Context;
                if (context != null)
                {
                    context.Begin();
                }
            }
        }

        /// <summary>
        /// The components of this start, top-down: those it claimed before and those under go
        /// that nothing has started yet, which it claims now.
        /// </summary>
        static List<Component> Claim(GameObject go, HashSet<Component> owned)
        {
            var components = new List<Component>();
            foreach (var component in go.GetComponentsInChildren<Component>())
            {
                if (!IsStarted(component))
                {
                    started.Add(component, null);
                    owned.Add(component);
                }
                if (owned.Contains(component))
                {
                    components.Add(component);
                }
            }
            return components;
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
