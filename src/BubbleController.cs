/*
 * Creates bubble objects from the prefabs listed in a named BubbleData. Setup looks the data up by
 * the configured name, and FindBubbleByColor picks the first prefab whose Bubble component has the
 * requested color. The two public methods instantiate that prefab on the bubble layer, either as a
 * full bubble or as a stripped-down preview.
 */
using UnityEngine;
using Larva;

namespace DragonPop
{
    public class BubbleController : MessageBehaviour
    {
        public class Settings
        {
            public string bubbleDataName = null;
        }

        [Inject]
        public Settings Defaults { get; set; }

        [Inject]
        public DataController DataController { get; set; }

        private string bubbleDataName;
        private BubbleData bubbleData;

        public override void Setup()
        {
            base.Setup();

            if (Defaults != null)
            {
                bubbleDataName = Defaults.bubbleDataName;
            }

            if (DataController != null)
            {
                bubbleData = DataController.Get<BubbleData>(bubbleDataName);
            }
        }

        /// <summary>
        /// Scans the prefabs in list order and returns the first match. Returns null when the data
        /// is missing or no bubble has that color.
        /// </summary>
        private GameObject FindBubbleByColor(BubbleColor color)
        {
            if (bubbleData != null)
            {
                foreach (var item in bubbleData.Bubbles)
                {
                    var bubble = item == null ? null : item.GetComponent<Bubble>();
                    if (bubble != null && bubble.Color == color)
                    {
                        return item;
                    }
                }
            }

            return null;
        }

        public GameObject InstantiateBubble(GameObject parent, BubbleColor color)
        {
            return Loader.InstantiatePrefab(FindBubbleByColor(color), parent == null ? null : parent.transform, Layers.GetLayer(Layer.Bubble));
        }

        public GameObject InstantiatePreview(GameObject parent, BubbleColor color)
        {
            // The preview is created with false and loses its Bubble, collider and rigidbody
            // components; only then is it passed to Loader.StartPrefab. The result shows the
            // bubble without its gameplay components.
            var preview = Loader.InstantiatePrefab(FindBubbleByColor(color), parent == null ? null : parent.transform, Layers.GetLayer(Layer.Bubble), false);

            if (preview != null)
            {
                GameObject.Destroy(preview.GetComponent<Bubble>());
                GameObject.Destroy(preview.GetComponent<CircleCollider2D>());
                GameObject.Destroy(preview.GetComponent<Rigidbody2D>());

                Loader.StartPrefab(preview);
            }

            return preview;
        }
    }
}
