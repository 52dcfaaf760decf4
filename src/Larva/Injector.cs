using System;
using System.Reflection;
using UnityEngine;

namespace Larva
{
    /// <summary>
    /// Marks a property that is set from the nearest binding of exactly its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InjectAttribute : Attribute
    {
    }

    public static class Injector
    {
        const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

        /// <summary>
        /// Looks at the contexts on from's object, then on each parent up to the root; a property
        /// with no binding keeps its value.
        /// </summary>
        public static void Inject(object target, Transform from)
        {
            foreach (var property in target.GetType().GetProperties(flags))
            {
                if (!property.IsDefined(typeof(InjectAttribute), true) || !property.CanWrite)
                {
                    continue;
                }

                object value;
                if (Find(property.PropertyType, from, out value))
                {
                    property.SetValue(target, value);
                }
            }
        }

        static bool Find(Type type, Transform from, out object value)
        {
            for (var transform = from; transform != null; transform = transform.parent)
            {
                foreach (var context in transform.GetComponents<Context>())
                {
                    if (context.TryGetBinding(type, out value))
                    {
                        return true;
                    }
                }
            }

            value = null;
            return false;
        }
    }
}
