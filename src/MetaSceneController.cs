/*
 * Replaces the whole set of loaded Unity scenes with a new metascene behind a fade overlay. A
 * transition clones the transition prefab under the transitions object and fades it in. It then
 * destroys the current scenes object and loads each scene of the metascene additively, adjusting
 * its layers and cameras. Next it adds a Larva.Context bound with the given settings and activates
 * and starts the loaded roots, then fades out and destroys the overlay. The transitioning flag
 * makes any request that arrives during a transition do nothing.
 */
namespace DragonPop
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using Larva;

    public class MetaSceneController : MessageBehaviour
    {
        static string sceneName = "/scene";
        static string rootName = "/root/";
        static string scenesName = "/root/scenes/";
        static string transitionsName = "/root/transitions/";
        static float animationDelay = 0.4f;

        [Inject]
        public Coroutines Coroutines { get; set; }

        /// <summary>
        /// Prefab cloned for each transition; it must carry a MetaSceneTransition component, or no
        /// load happens.
        /// </summary>
        public Object transition = null; // <-- how to assign a prefab
        GameObject scenes = null;
        GameObject transitions = null;
        bool transitioning = false;

        public static string RootName { get { return MetaSceneController.rootName; } }
        public static string SceneName { get { return MetaSceneController.sceneName; } }
        public static string ScenesName { get { return MetaSceneController.scenesName; } }
        public static string TransitionsName { get { return MetaSceneController.transitionsName; } }
        public static float AnimationDelay { get { return MetaSceneController.animationDelay; }}
        public bool Transitioning { get { return transitioning; } }

        public void Awake()
        {
            // Both objects are looked up by path once; transitions is needed because each overlay
            // is parented under it.
            scenes = GameObject.Find(scenesName);
            transitions = GameObject.Find(transitionsName);
        }

        public void TransitionToMetaScene(MetaSceneData metascene, object setting = null)
        {
            if(Coroutines != null)
            {
                Coroutines.Add(DoTransitionToMetaScene(metascene, setting));
            }
        }

        public void TransitionToMetaScene(MetaSceneData metascene, List<object> settings)
        {
            if (Coroutines != null)
            {
                Coroutines.Add(DoTransitionToMetaScene(metascene, settings));
            }
        }

        /// <summary>
        /// Wraps a single setting in a list; a null setting gives a null list, so no bindings are
        /// made.
        /// </summary>
        IEnumerator DoTransitionToMetaScene(MetaSceneData metascene, object setting)
        {
            System.Collections.Generic.List<object> settings = null;
            if (setting != null)
            {
                settings = new System.Collections.Generic.List<object>();
                settings.Add(setting);
            }
            yield return DoTransitionToMetaScene(metascene, settings);
        }

        IEnumerator DoTransitionToMetaScene(MetaSceneData metascene, List<object> settings)
        {
            // A second request during a transition is dropped, not queued.
            if(transitioning)
            {
                yield break;
            }
            transitioning = true;

            GameObject go = Instantiate(transition) as GameObject;
            // If the clone is not a GameObject or has no MetaSceneTransition, nothing is loaded
            // and only the transitioning flag is reset.
            if(go != null)
            {
                var overlay = go.GetComponent<MetaSceneTransition>();
                if (overlay != null)
                {
                    go.transform.parent = transitions.transform;
                    yield return overlay.FadeIn(animationDelay);

                    yield return LoadMetaScene(metascene, settings);

                    yield return overlay.FadeOut(animationDelay);
                }

                Destroy(go);
            }

            transitioning = false;
        }

        IEnumerator LoadMetaScene(MetaSceneData metascene, List<object> settings)
        {
            // The old scenes root is destroyed before the message goes out; a fresh empty root is
            // then made under this object to hold the new scenes.
            Destroy(scenes);
            this.SendMessage(new MetaSceneTransitionMessage());

            scenes = new GameObject();
            scenes.transform.parent = base.transform;
            scenes.name = "scenes";

            yield return LoadScenes(metascene, settings);

            // Runs after the new scenes are in place, so the assets that only the old scenes
            // referenced can be freed.
            yield return Resources.UnloadUnusedAssets();
        }

        IEnumerator LoadScenes(MetaSceneData metascene, List<object> settings)
        {
            // Scenes load one after another in the listed order, each finishing before the next
            // starts.
            foreach(var scene in metascene.Scenes)
            {
                yield return LoadScene(scene);
            }

            // The context is added and bound before any root is activated or started.
            LoadSettings(metascene, settings);

            var transform = scenes.transform;
            for(int i = 0, size = transform.childCount; i < size; i++)
            {
                transform.GetChild(i).gameObject.SetActive(true);
            }

            Loader.StartPrefab(scenes);
        }

        void LoadSettings(MetaSceneData metascene, List<object> settings)
        {
            Larva.Context context = null;
            // When no Context name is given, or the added component is not a Larva.Context, a
            // plain Larva.Context is added below.
            if (metascene.Context != string.Empty)
            {
                var contextType = Utility.TypeAsUnityType(metascene.Context);
                context = scenes.AddComponent(contextType) as Larva.Context;
            }

            if(context == null)
            {
                context = scenes.AddComponent<Larva.Context>();
            }

            if (settings != null)
            {
                foreach (var setting in settings)
                {
                    // Each setting is bound under its own runtime type, not under a base or
                    // interface type.
                    context.Bind(setting.GetType(), setting);
                }
            }
        }

        IEnumerator LoadScene(MetaSceneData.Scene scene)
        {
            AsyncOperation async = Application.LoadLevelAdditiveAsync(scene.Name);
            yield return async;

            // The newest child of the scenes root is taken as this scene's root.
            var go = scenes.transform.GetChild(scenes.transform.childCount - 1).gameObject;
            if(go != null)
            {
                // Activated so that GetComponentsInChildren, which skips inactive objects by
                // default, finds the cameras; it is switched off again below until LoadScenes
                // activates all roots together.
                go.SetActive(true);

                // set layers to true layers
                Utility.SetLayerRecursivelyIfDefault(go, scene.Layer);

                // fix up cameras
                Camera[] cameras = go.GetComponentsInChildren<Camera>();
                foreach (var camera in cameras)
                {
                    // Higher RenderOrder values give a higher camera depth, so that scene draws on
                    // top.
                    camera.depth = scene.RenderOrder;
                    camera.cullingMask = scene.CullingMask;
                    camera.clearFlags = scene.ClearFlags;
                }

                // fix up ui cameras
                UICamera[] uicameras = go.GetComponentsInChildren<UICamera>();
                foreach(var uicamera in uicameras)
                {
                    uicamera.eventType = UICamera.EventType.UI_3D;	
                    // UI events are limited to this scene's layer; for example, layer 8 gives mask
                    // 256.
                    uicamera.eventReceiverMask = (1 << scene.Layer);
                }

                go.SetActive(false);
            }
        }
    }
}
