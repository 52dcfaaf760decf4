/*
 * Setup fills the pool by instantiating the prefab size times and passing each through Reclaim, so
 * every instance is reset before its first use. Allocate takes from the end of the free list, so
 * the last one reclaimed goes out first. Reclaim resets an instance and appends it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Pooling
{
    /// <summary>
    /// A fixed number of instances of one prefab, made once under this object. Allocate returns
    /// null when every instance is out.
    /// </summary>
    public class PrefabPool : MonoBehaviour
    {
        public class Settings
        {
            public GameObject prefab;
            public int size;
            public Action<GameObject> resetter;
        }

        List<GameObject> free = new List<GameObject>();
        Action<GameObject> resetter;

        public void Setup(Settings settings)
        {
            resetter = settings.resetter;
            // A null prefab leaves the pool empty, but the resetter is still kept for later
            // Reclaim calls.
            if (settings.prefab == null)
            {
                return;
            }

            for (int i = 0; i < settings.size; i++)
            {
                var go = Instantiate(settings.prefab) as GameObject;
                go.transform.parent = transform;
                Reclaim(go);
            }
        }

        public GameObject Allocate()
        {
            if (free.Count == 0)
            {
                return null;
            }

            // Taking the last element avoids shifting the list: with three free, index 2 goes out
            // and two remain.
            var go = free[free.Count - 1];
            free.RemoveAt(free.Count - 1);
            return go;
        }

        public void Reclaim(GameObject go)
        {
            if (resetter != null)
            {
                resetter(go);
            }
            free.Add(go);
        }
    }
}
