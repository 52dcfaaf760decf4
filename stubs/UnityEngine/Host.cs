// Stand-in for the Unity engine: the player loop. Host is not Unity's: it is how the start program
// and the tests drive the one static world (objects, frames, messages, destruction).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Host
    {
        // Scene objects at the root, in the order they became roots.
        internal static readonly List<GameObject> roots = new List<GameObject>();

        // Prefab assets, outside the scene.
        static readonly List<GameObject> assets = new List<GameObject>();

        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();

        // Destroy called: gone at the end of the frame.
        static readonly List<Object> doomed = new List<Object>();

        // Destroy called with a delay: each object with the time it goes.
        static readonly List<KeyValuePair<Object, float>> delayed = new List<KeyValuePair<Object, float>>();

        static readonly Dictionary<(Type, string, Type), MethodInfo> messages = new Dictionary<(Type, string, Type), MethodInfo>();

        static double fixedTimeOwed;

        // An empty world: every scene object and asset is forgotten without messages; registered
        // scenes, time, mouse, screen, random seed and physics contacts are reset.
        public static void Reset()
        {
            var all = new List<GameObject>();
            foreach (GameObject go in roots.ToArray())
            {
                go.CollectTree(all, true);
            }
            foreach (GameObject go in assets)
            {
                go.CollectTree(all, true);
            }
            foreach (GameObject go in all)
            {
                go.destroyed = true;
                go.components.ForEach(component => component.destroyed = true);
            }
            roots.Clear();
            assets.Clear();
            scenes.Clear();
            doomed.Clear();
            delayed.Clear();
            fixedTimeOwed = 0;
            Time.frameCount = 0;
            Time.time = 0f;
            Time.deltaTime = 0f;
            Time.fixedDeltaTime = 0.02f;
            Input.Reset();
            Screen.width = 640;
            Screen.height = 960;
            Random.seed = 0;
            Physics2D.ForgetContacts();
        }

        // The builder that Application.LoadLevelAdditiveAsync(name) runs.
        public static void RegisterScene(string name, Action build)
        {
            scenes[name] = build;
        }

        // Takes the object and its children out of the scene as a prefab asset: no messages, not
        // found by lookups or physics; it counts as active, so that its clones are.
        public static void MakeAsset(GameObject prefab)
        {
            if (prefab.transform.parentTransform is not null)
            {
                prefab.transform.parentTransform.children.Remove(prefab.transform);
                prefab.transform.parentTransform = null;
            }
            roots.Remove(prefab);
            prefab.assetRoot = true;
            prefab.active = true;
            if (!assets.Contains(prefab))
            {
                assets.Add(prefab);
            }
        }

        // The mouse (button 0) as it is for the next frame.
        public static void SetMouse(Vector3 position, bool down)
        {
            Input.Set(position, down);
        }

        // One frame: Starts, the fixed steps (FixedUpdate, then physics), Update, LateUpdate, then
        // the destroys that are due.
        public static void Frame(float deltaTime)
        {
            Time.frameCount++;
            Input.BeginFrame();
            RunStarts();

            fixedTimeOwed += deltaTime;
            float step = Time.fixedDeltaTime;
            while (step > 0f && fixedTimeOwed >= step - 1e-6)
            {
                fixedTimeOwed -= step;
                Time.deltaTime = step;
                Broadcast("FixedUpdate");
                Physics2D.Step(step);
            }

            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Broadcast("Update");
            Broadcast("LateUpdate");
            EndOfFrame();
        }

        // OnApplicationPause(paused) on every component of the active scene objects.
        public static void Pause(bool paused)
        {
            SceneComponents().ForEach(component => CallIfLive(component, "OnApplicationPause", typeof(bool), paused));
        }

        // OnApplicationQuit() on every component of the active scene objects.
        public static void Quit()
        {
            SceneComponents().ForEach(component => CallIfLive(component, "OnApplicationQuit", null, null));
        }

        // Scene objects depth-first from the roots; inactive ones only if asked.
        internal static List<GameObject> SceneObjects(bool includeInactive)
        {
            var objects = new List<GameObject>();
            foreach (GameObject root in roots.ToArray())
            {
                root.CollectTree(objects, includeInactive);
            }
            return objects;
        }

        // The components of the active scene objects, as they are now.
        internal static List<Component> SceneComponents()
        {
            var components = new List<Component>();
            SceneObjects(false).ForEach(go => components.AddRange(go.components));
            return components;
        }

        // Neither destroyed nor about to be.
        internal static bool IsLive(Component component) => !component.destroyed && !component.doomed && !component.go.IsDoomed;

        // Gets Start and the updates: live, on an active object, enabled if a Behaviour.
        static bool IsRunning(Component component) => IsLive(component) && component.go.activeInHierarchy && !(component is Behaviour b && !b.enabled);

        // Until none is left, so that components added by a Start start in this frame too.
        static void RunStarts()
        {
            List<Component> pending;
            while ((pending = SceneComponents().FindAll(c => !c.started && IsRunning(c))).Count > 0)
            {
                foreach (Component component in pending)
                {
                    if (!component.started && IsRunning(component))
                    {
                        if (!component.awoken)
                        {
                            Awake(component);
                        }
                        component.started = true;
                        Call(component, "Start", null, null);
                    }
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (Component component in SceneComponents())
            {
                if (component.started && IsRunning(component))
                {
                    Call(component, message, null, null);
                }
            }
        }

        internal static void Awake(Component component)
        {
            component.awoken = true;
            Call(component, "Awake", null, null);
        }

        // Awake on each component under go that had none yet, if go is an active scene object.
        internal static void AwakeTree(GameObject go)
        {
            if (go.destroyed || go.IsAsset || !go.activeInHierarchy)
            {
                return;
            }
            var objects = new List<GameObject>();
            go.CollectTree(objects, false);
            foreach (GameObject member in objects)
            {
                foreach (Component component in member.components.ToArray())
                {
                    if (!component.awoken && !component.destroyed && member.activeInHierarchy)
                    {
                        Awake(component);
                    }
                }
            }
        }

        internal static void CallIfLive(Component component, string name, Type argType, object arg)
        {
            if (IsLive(component))
            {
                Call(component, name, argType, arg);
            }
        }

        // Calls a message found by name on the component's class or its bases, public or not, with
        // one argument of argType (none if null). An exception is logged, as Unity does, and the
        // caller goes on.
        internal static void Call(Component component, string name, Type argType, object arg)
        {
            var key = (component.GetType(), name, argType);
            MethodInfo method;
            if (!messages.TryGetValue(key, out method))
            {
                Type[] parameters = argType == null ? Type.EmptyTypes : new Type[] { argType };
                BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
                for (Type t = key.Item1; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(name, flags, null, parameters, null);
                }
                messages[key] = method;
            }
            try
            {
                method?.Invoke(component, BindingFlags.DoNotWrapExceptions, null, argType == null ? null : new object[] { arg }, null);
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
        }

        internal static void Destroy(Object obj, float delay)
        {
            if (obj is null || obj.destroyed)
            {
                return;
            }
            if (delay > 0f)
            {
                delayed.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
            }
            else if (!obj.doomed)
            {
                obj.doomed = true;
                doomed.Add(obj);
            }
        }

        static void EndOfFrame()
        {
            foreach (KeyValuePair<Object, float> entry in delayed.FindAll(entry => entry.Value <= Time.time))
            {
                delayed.Remove(entry);
                Destroy(entry.Key, 0f);
            }
            while (doomed.Count > 0)
            {
                Object obj = doomed[0];
                doomed.RemoveAt(0);
                DestroyNow(obj);
            }
        }

        // OnDestroy on the components that had Awake (children too), then they are gone.
        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject go)
            {
                var objects = new List<GameObject>();
                go.CollectTree(objects, true);
                foreach (GameObject member in objects)
                {
                    foreach (Component part in member.components.ToArray())
                    {
                        if (part.awoken && !part.destroyed)
                        {
                            Call(part, "OnDestroy", null, null);
                        }
                    }
                }
                foreach (GameObject member in objects)
                {
                    member.destroyed = true;
                    member.components.ForEach(part => part.destroyed = true);
                }
                go.transform.parentTransform?.children.Remove(go.transform);
                roots.Remove(go);
                assets.Remove(go);
            }
            else if (obj is Transform transform)
            {
                transform.doomed = false;
                Debug.LogError("Can't destroy the Transform of " + transform.name + "; destroy its GameObject");
            }
            else if (obj is Component component)
            {
                if (component.awoken)
                {
                    Call(component, "OnDestroy", null, null);
                }
                component.destroyed = true;
                component.go.components.Remove(component);
            }
            else
            {
                obj.destroyed = true;
            }
        }
    }
}
