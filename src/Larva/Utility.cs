using System;
using System.Collections.Generic;
using UnityEngine;

namespace Larva
{
    public static class Utility
    {
        /// <summary>
        /// Finds a type by its full name in any loaded assembly, or returns null.
        /// </summary>
        public static Type TypeAsUnityType(string name)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                var type = assembly.GetType(name);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        public static void SetLayerRecursively(GameObject go, int layer)
        {
            go.layer = layer;
            foreach (Transform child in Children(go))
            {
                SetLayerRecursively(child.gameObject, layer);
            }
        }

        /// <summary>
        /// Only objects still on the default layer, 0, take the new layer.
        /// </summary>
        public static void SetLayerRecursivelyIfDefault(GameObject go, int layer)
        {
            if (go.layer == 0)
            {
                go.layer = layer;
            }
            foreach (Transform child in Children(go))
            {
                SetLayerRecursivelyIfDefault(child.gameObject, layer);
            }
        }

        static List<Transform> Children(GameObject go)
        {
            var children = new List<Transform>();
            for (int i = 0; i < go.transform.childCount; i++)
            {
                children.Add(go.transform.GetChild(i));
            }
            return children;
        }

        public static void Shuffle<T>(ref List<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                T value = list[i];
                list[i] = list[j];
                list[j] = value;
            }
        }

        /// <summary>
        /// The first component of the object that implements T, or null.
        /// </summary>
        public static T GetInterface<T>(this GameObject go) where T : class
        {
            foreach (var component in go.GetComponents<Component>())
            {
                if (component is T)
                {
                    return component as T;
                }
            }
            return null;
        }

        /// <summary>
        /// The world rectangle an orthographic camera sees at the given distance, centred on it.
        /// </summary>
        public static Rect ComputeWorldBounds(this Camera camera, float distance)
        {
            var min = camera.ViewportToWorldPoint(new Vector3(0f, 0f, distance));
            var max = camera.ViewportToWorldPoint(new Vector3(1f, 1f, distance));
            return new Rect(min.x, min.y, max.x - min.x, max.y - min.y);
        }
    }
}
