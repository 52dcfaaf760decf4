using System;
using System.Collections.Generic;
using UnityEngine;

namespace Larva
{
    /// <summary>
    /// Holds the bindings, type to object, that the components at or below this object are
    /// injected from. A later bind of the same type replaces the earlier one.
    /// </summary>
    public class Context : MonoBehaviour
    {
        Dictionary<Type, object> bindings = new Dictionary<Type, object>();

        public void Bind(object value)
        {
            if (value != null)
            {
                Bind(value.GetType(), value);
            }
        }

        public void Bind<T>(T value)
        {
            Bind(typeof(T), value);
        }

        public void Bind(Type type, object value)
        {
            bindings[type] = value;
        }

        public bool TryGetBinding(Type type, out object value)
        {
            return bindings.TryGetValue(type, out value);
        }

        public virtual void MapBindings()
        {
        }

        public virtual void Setup()
        {
        }

        public virtual void Begin()
        {
        }

        /// <summary>
        /// A context that nothing has started yet, such as the root of the first scene, starts its
        /// own hierarchy.
        /// </summary>
        public void Start()
        {
            if (!Loader.IsStarted(this))
            {
                Loader.StartPrefab(gameObject);
            }
        }
    }
}
