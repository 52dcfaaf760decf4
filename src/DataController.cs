/*
 * Loads a data set into a store of copies keyed by name. Setup instantiates every item of the
 * configured DataSet, keeps the source item's name and stores the copy under that name. The lookup
 * methods then query the store by key or by type.
 */
using UnityEngine;
using System.Collections.Generic;
using Larva;

namespace DragonPop
{
    public class DataController : MessageBehaviour
    {
        public class Settings
        {
            public DataSet dataset;
        }

        [Inject]
        public Settings Defaults { get; set; }

        private DataSet dataset = null;
        private Dictionary<string, Data> objects = new Dictionary<string, Data>();

        public override void Setup()
        {
            base.Setup();

            if (Defaults != null)
            {
                dataset = Defaults.dataset;
            }

            if (dataset != null)
            {
                foreach (var item in dataset.Items)
                {
                    var data = Clone<Data>(item);
                    if (data != null)
                    {
                        // Unity's Instantiate adds a "(Clone)" suffix to the copy's name, so the
                        // source name is restored and used as the key. Two items with the same
                        // name make Dictionary.Add throw.
                        data.name = item.name;
                        objects.Add(data.name, data);
                    }
                }
            }
        }

        public T Clone<T>(Data prefab) where T : Data
        {
            // Returns null for a null prefab, or when the copy is not a T.
            return prefab == null ? null : GameObject.Instantiate(prefab) as T;
        }

        public bool Exists<T>(string key) where T : Data
        {
            return objects.ContainsKey(key) && objects[key] is T;
        }

        public T Get<T>(string key) where T : Data
        {
            return objects.ContainsKey(key) ? objects[key] as T : null;
        }

        /// <summary>
        /// Appends matches to items without clearing the list, and returns whether any were found.
        /// The order follows the dictionary's enumeration.
        /// </summary>
        public bool GetByType<T>(ref List<T> items) where T : Data
        {
            bool found = false;
            foreach (var value in objects.Values)
            {
                if (value is T)
                {
                    items.Add(value as T);
                    found = true;
                }
            }

            return found;
        }
    }
}
