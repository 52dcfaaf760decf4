// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, MonoBehaviour,
// Transform, ScriptableObject and the serialization attributes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class HideInInspector : Attribute
    {
    }

    // A destroyed object equals null and tests false. Destroy takes effect at the end of the frame.
    public class Object
    {
        static int lastInstanceId;

        readonly int instanceId = ++lastInstanceId;
        string objectName = "";

        // Gone for good: reads as null.
        internal bool destroyed;

        // Destroy was called: gone at the end of the frame.
        internal bool doomed;

        // A component's name is its GameObject's.
        public string name
        {
            get { return this is Component c ? c.go.name : objectName; }
            set
            {
                if (this is Component c)
                {
                    c.go.name = value;
                }
                else
                {
                    objectName = value;
                }
            }
        }

        public int GetInstanceID() => instanceId;

        // Clones a GameObject with its children, a component's whole GameObject (returning the
        // copy's matching component) or a ScriptableObject.
        public static Object Instantiate(Object original) => Cloner.Clone(original);

        public static void Destroy(Object obj) => Host.Destroy(obj, 0f);

        public static void Destroy(Object obj, float delay) => Host.Destroy(obj, delay);

        // The live objects or components of type T on active scene objects.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var result = new List<T>();
            foreach (GameObject go in Host.SceneObjects(false))
            {
                if (go is T && !go.IsDoomed)
                {
                    result.Add(go as T);
                }
                foreach (Component component in go.components)
                {
                    if (component is T && Host.IsLive(component))
                    {
                        result.Add(component as T);
                    }
                }
            }
            return result.ToArray();
        }

        static bool IsNull(Object obj) => obj is null || obj.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object obj) => !IsNull(obj);

        // Equal only to itself, and to null once destroyed.
        public override bool Equals(object other) => other is null ? destroyed : ReferenceEquals(this, other);

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";
    }

    public sealed class GameObject : Object
    {
        // In the order added; the Transform first.
        internal readonly List<Component> components = new List<Component>();

        // The root of a prefab asset (Host.MakeAsset).
        internal bool assetRoot;

        internal bool active = true;

        public int layer;

        public GameObject()
            : this("New Game Object")
        {
        }

        // A new object is an active scene object at the root.
        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform { go = this };
            components.Add(transform);
            Host.roots.Add(this);
        }

        public Transform transform { get; private set; }

        public Renderer renderer => GetComponent<Renderer>();

        public bool activeInHierarchy => active && (transform.parentTransform is null || transform.parentTransform.go.activeInHierarchy);

        // Becoming active in the hierarchy wakes the components that had no Awake yet.
        public void SetActive(bool value)
        {
            if (active != value)
            {
                active = value;
                Host.AwakeTree(this);
            }
        }

        // Part of a prefab asset: no messages, not found by lookups.
        internal bool IsAsset
        {
            get
            {
                Transform t = transform;
                while (t.parentTransform is not null)
                {
                    t = t.parentTransform;
                }
                return t.go.assetRoot;
            }
        }

        // Destroyed, or Destroy called on it or on an ancestor.
        internal bool IsDoomed
        {
            get
            {
                for (Transform t = transform; t is not null; t = t.parentTransform)
                {
                    if (t.go.doomed || t.go.destroyed)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        // An active object by path: "/a/b/" starts at a root object, "a/b" anywhere. Objects
        // pending destruction are skipped.
        public static GameObject Find(string path)
        {
            string[] parts = (path ?? "").Split('/', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return null;
            }
            foreach (GameObject start in path.StartsWith("/") ? new List<GameObject>(Host.roots) : Host.SceneObjects(true))
            {
                GameObject found = Match(start, parts, 0);
                if (found is not null)
                {
                    return found;
                }
            }
            return null;
        }

        static GameObject Match(GameObject go, string[] parts, int index)
        {
            if (go.name != parts[index] || go.IsDoomed)
            {
                return null;
            }
            if (index == parts.Length - 1)
            {
                return go.activeInHierarchy ? go : null;
            }
            foreach (Transform child in go.transform.children)
            {
                GameObject found = Match(child.go, parts, index + 1);
                if (found is not null)
                {
                    return found;
                }
            }
            return null;
        }

        public Component AddComponent(Type componentType) => AddComponent(componentType, true);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T), true);

        // Constructor and field initialisers run; Awake at once if asked, on an active scene object.
        internal Component AddComponent(Type type, bool awake)
        {
            if (destroyed || type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type == typeof(Transform))
            {
                Debug.LogError("AddComponent: can't add " + type + " to " + name);
                return null;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            component.go = this;
            components.Add(component);
            if (awake && activeInHierarchy && !IsAsset)
            {
                Host.Awake(component);
            }
            return component;
        }

        public T GetComponent<T>()
        {
            T[] found = GetComponents<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public Component GetComponent(Type type) => components.Find(type.IsInstanceOfType);

        public T[] GetComponents<T>() => Pick<T>(new List<GameObject> { this });

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        // This object first, then its children depth-first.
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var objects = new List<GameObject>();
            CollectTree(objects, includeInactive);
            return Pick<T>(objects);
        }

        static T[] Pick<T>(List<GameObject> objects)
        {
            var result = new List<T>();
            foreach (GameObject go in objects)
            {
                foreach (Component component in go.components)
                {
                    if (component is T match)
                    {
                        result.Add(match);
                    }
                }
            }
            return result.ToArray();
        }

        // This object and its descendants, depth-first; inactive ones only if asked.
        internal void CollectTree(List<GameObject> objects, bool includeInactive)
        {
            if (includeInactive || activeInHierarchy)
            {
                objects.Add(this);
                foreach (Transform child in transform.children)
                {
                    child.go.CollectTree(objects, includeInactive);
                }
            }
        }

        // Calls the named parameterless method, public or not, on each component that has one.
        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                if (!component.destroyed)
                {
                    Host.Call(component, methodName, null, null);
                }
            }
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        internal bool awoken;
        internal bool started;

        public GameObject gameObject => go;

        public Transform transform => go.transform;

        // The object's first 2D collider.
        public Collider2D collider2D => go.GetComponent<Collider2D>();

        public Rigidbody2D rigidbody2D => go.GetComponent<Rigidbody2D>();

        public T GetComponent<T>() => go.GetComponent<T>();

        public T[] GetComponents<T>() => go.GetComponents<T>();

        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
    }

    public class Behaviour : Component
    {
        [SerializeField]
        bool isEnabled = true;

        // A disabled behaviour gets no Start, Update, FixedUpdate or LateUpdate.
        public bool enabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
    }

    // Position and scale along the parent chain; rotation is stored, not applied.
    public class Transform : Component
    {
        internal Transform parentTransform;

        // In the order they were parented.
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Vector3 localPosition { get; set; }

        public Quaternion localRotation { get; set; } = Quaternion.identity;

        public Vector3 localScale { get; set; } = Vector3.one;

        // Setting the parent keeps the local values.
        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value); }
        }

        // The parent's world position plus the parent's world scale times the local position.
        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.position + Multiply(parentTransform.WorldScale(), localPosition); }
            set { localPosition = parentTransform is null ? value : Divide(value - parentTransform.position, parentTransform.WorldScale()); }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Vector3 InverseTransformPoint(Vector3 point) => Divide(point - position, WorldScale());

        // True for this transform itself and for its descendants.
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t is not null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, parent))
                {
                    return true;
                }
            }
            return false;
        }

        internal Vector3 WorldScale() => parentTransform is null ? localScale : Multiply(parentTransform.WorldScale(), localScale);

        void SetParent(Transform value)
        {
            if (ReferenceEquals(value, parentTransform) || (value is not null && value.IsChildOf(this)))
            {
                return;
            }
            if (parentTransform is not null)
            {
                parentTransform.children.Remove(this);
            }
            else
            {
                Host.roots.Remove(go);
            }
            parentTransform = value;
            if (value is not null)
            {
                value.children.Add(this);
            }
            else if (!go.assetRoot && !go.destroyed)
            {
                Host.roots.Add(go);
            }
            Host.AwakeTree(go);
        }

        static Vector3 Multiply(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);

        // A zero scale gives zero, not infinity.
        static Vector3 Divide(Vector3 a, Vector3 b) => new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);
    }

    // A data asset: not a scene object, no messages.
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
    }
}
