// Stand-in for the Unity engine: plain 2D physics (bodies move by their velocity; overlaps send
// trigger and collision messages; no gravity, forces or joints), 2D queries and 3D box raycasts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1f;
        public float gravityScale = 1f;
        public bool isKinematic;
        public bool simulated = true;
    }

    // Belongs to the nearest Rigidbody2D at or above it in the hierarchy; none means static.
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;

        internal Rigidbody2D Body()
        {
            for (Transform t = transform; t is not null; t = t.parentTransform)
            {
                Rigidbody2D body = t.go.GetComponent<Rigidbody2D>();
                if (body is not null)
                {
                    return body;
                }
            }
            return null;
        }

        // In the world: at the transform's position plus center, sized by its world scale.
        internal abstract Shape WorldShape();
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        public Vector2 center;

        internal override Shape WorldShape()
        {
            return new Shape
            {
                circle = true,
                center = (Vector2)transform.position + center,
                radius = radius * Math.Abs(transform.WorldScale().x)
            };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);
        public Vector2 center;

        internal override Shape WorldShape()
        {
            Vector3 scale = transform.WorldScale();
            return new Shape
            {
                center = (Vector2)transform.position + center,
                half = new Vector2(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y)) * 0.5f
            };
        }
    }

    // Data only: nothing is simulated.
    public class SpringJoint2D : Component
    {
        public Rigidbody2D connectedBody;
        public Vector2 anchor;
        public Vector2 connectedAnchor;
        public float distance;
        public float frequency;
        public bool collideConnected;
    }

    // What the receiver of OnCollisionEnter2D touched.
    public class Collision2D
    {
        internal Collision2D(Collider2D collider, Rigidbody2D rigidbody)
        {
            this.collider = collider;
            this.rigidbody = rigidbody;
        }

        public Collider2D collider { get; private set; }

        public Rigidbody2D rigidbody { get; private set; }

        // The other body's object, or the other collider's when it has no body.
        public GameObject gameObject => rigidbody is not null ? rigidbody.gameObject : collider.gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }

        public Vector2 point { get; internal set; }

        public Transform transform => collider is null ? null : collider.transform;
    }

    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    // A circle or an axis-aligned box in the plane.
    internal struct Shape
    {
        public bool circle;
        public Vector2 center;
        public float radius;
        public Vector2 half;

        public bool Overlaps(Shape other)
        {
            if (circle && other.circle)
            {
                return (center - other.center).magnitude < radius + other.radius;
            }
            if (!circle && !other.circle)
            {
                return Math.Abs(center.x - other.center.x) < half.x + other.half.x && Math.Abs(center.y - other.center.y) < half.y + other.half.y;
            }
            Shape round = circle ? this : other;
            Shape box = circle ? other : this;
            var nearest = new Vector2(
                Mathf.Clamp(round.center.x, box.center.x - box.half.x, box.center.x + box.half.x),
                Mathf.Clamp(round.center.y, box.center.y - box.half.y, box.center.y + box.half.y));
            return (round.center - nearest).magnitude < round.radius;
        }

        public bool Contains(Vector2 point)
        {
            return circle
                ? (point - center).magnitude <= radius
                : Math.Abs(point.x - center.x) <= half.x && Math.Abs(point.y - center.y) <= half.y;
        }
    }

    public static class Physics2D
    {
        // Collider pairs (lower instance id first) that overlapped at the last step.
        static HashSet<(Collider2D, Collider2D)> contacts = new HashSet<(Collider2D, Collider2D)>();

        internal static void ForgetContacts()
        {
            contacts.Clear();
        }

        // The colliders in the mask's layers that overlap the circle.
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask)
        {
            var probe = new Shape { circle = true, center = point, radius = radius };
            return Colliders(layerMask).FindAll(collider => probe.Overlaps(collider.WorldShape())).ToArray();
        }

        // The ray runs along z: the first collider whose shape holds the ray's (x, y), the nearest
        // ahead along the ray if several; a hit with a null collider when there is none.
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int layerMask)
        {
            var point = new Vector2(ray.origin.x, ray.origin.y);
            Collider2D first = null;
            Collider2D nearest = null;
            float nearestDistance = float.PositiveInfinity;
            foreach (Collider2D collider in Colliders(layerMask))
            {
                if (collider.WorldShape().Contains(point))
                {
                    first = first ?? collider;
                    float along = (collider.transform.position.z - ray.origin.z) * (ray.direction.z < 0f ? -1f : 1f);
                    if (along >= 0f && along <= distance && along < nearestDistance)
                    {
                        nearest = collider;
                        nearestDistance = along;
                    }
                }
            }
            Collider2D hit = nearest ?? first;
            return hit is null ? new RaycastHit2D() : new RaycastHit2D { collider = hit, point = point };
        }

        // Enabled live colliders on active scene objects in the mask's layers, whose body (if any)
        // is live and simulated.
        static List<Collider2D> Colliders(int layerMask)
        {
            var result = new List<Collider2D>();
            foreach (Component component in Host.SceneComponents())
            {
                if (component is Collider2D collider && collider.enabled && Host.IsLive(collider) && ((1 << collider.go.layer) & layerMask) != 0)
                {
                    Rigidbody2D body = collider.Body();
                    if (body is null || (body.simulated && Host.IsLive(body)))
                    {
                        result.Add(collider);
                    }
                }
            }
            return result;
        }

        // One step: bodies move by their velocity, then overlapping pairs of different bodies send
        // their messages (layers are not filtered here).
        internal static void Step(float deltaTime)
        {
            foreach (Component component in Host.SceneComponents())
            {
                if (component is Rigidbody2D body && Host.IsLive(body) && body.simulated && !body.isKinematic)
                {
                    body.transform.position += (Vector3)(body.velocity * deltaTime);
                }
            }

            List<Collider2D> colliders = Colliders(-1);
            List<Rigidbody2D> bodies = colliders.ConvertAll(collider => collider.Body());
            List<Shape> shapes = colliders.ConvertAll(collider => collider.WorldShape());
            var touching = new HashSet<(Collider2D, Collider2D)>();
            var sends = new List<Action>();
            for (int i = 0; i < colliders.Count; i++)
            {
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider2D first = colliders[i];
                    Collider2D second = colliders[j];
                    Rigidbody2D a = bodies[i];
                    Rigidbody2D b = bodies[j];
                    bool trigger = first.isTrigger || second.isTrigger;
                    // As in Unity, static and kinematic colliders don't collide with each other.
                    if (ReferenceEquals(a, b) || (!trigger && !IsMoving(a) && !IsMoving(b)) || !shapes[i].Overlaps(shapes[j]))
                    {
                        continue;
                    }
                    var pair = first.GetInstanceID() < second.GetInstanceID() ? (first, second) : (second, first);
                    bool known = contacts.Contains(pair);
                    touching.Add(pair);
                    if (trigger)
                    {
                        string message = known ? "OnTriggerStay2D" : "OnTriggerEnter2D";
                        sends.Add(() => Trigger(first, second, message));
                        sends.Add(() => Trigger(second, first, message));
                    }
                    else if (!known)
                    {
                        Stop(a);
                        Stop(b);
                        sends.Add(() => Collide(first, a, second, b));
                        sends.Add(() => Collide(second, b, first, a));
                    }
                }
            }
            contacts = touching;
            sends.ForEach(send => send());
        }

        static bool IsMoving(Rigidbody2D body) => body is not null && !body.isKinematic;

        static void Stop(Rigidbody2D body)
        {
            if (IsMoving(body))
            {
                body.velocity = Vector2.zero;
            }
        }

        static void Trigger(Collider2D self, Collider2D other, string message)
        {
            if (Host.IsLive(other))
            {
                Send(self, self.go, message, typeof(Collider2D), other);
            }
        }

        // To the collider's object, and to its body's object when that is another one.
        static void Collide(Collider2D self, Rigidbody2D selfBody, Collider2D other, Rigidbody2D otherBody)
        {
            if (Host.IsLive(other))
            {
                var collision = new Collision2D(other, otherBody);
                Send(self, self.go, "OnCollisionEnter2D", typeof(Collision2D), collision);
                if (selfBody is not null && !ReferenceEquals(selfBody.go, self.go))
                {
                    Send(self, selfBody.go, "OnCollisionEnter2D", typeof(Collision2D), collision);
                }
            }
        }

        static void Send(Collider2D self, GameObject go, string message, Type argType, object arg)
        {
            if (Host.IsLive(self))
            {
                Array.ForEach(go.components.ToArray(), component => Host.CallIfLive(component, message, argType, arg));
            }
        }
    }

    // A 3D box at its transform's position plus center, sized by its world scale.
    public class BoxCollider : Behaviour
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1f, 1f, 1f);
    }

    public static class Physics
    {
        // Whether the ray meets an enabled BoxCollider in the mask's layers within distance.
        public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask)
        {
            foreach (Component component in Host.SceneComponents())
            {
                if (component is BoxCollider box && box.enabled && Host.IsLive(box) && ((1 << box.go.layer) & layerMask) != 0)
                {
                    Vector3 middle = box.transform.position + box.center;
                    Vector3 scale = box.transform.WorldScale();
                    float enter = 0f;
                    float exit = distance;
                    if (Slab(origin.x, direction.x, middle.x, Math.Abs(box.size.x * scale.x) * 0.5f, ref enter, ref exit)
                        && Slab(origin.y, direction.y, middle.y, Math.Abs(box.size.y * scale.y) * 0.5f, ref enter, ref exit)
                        && Slab(origin.z, direction.z, middle.z, Math.Abs(box.size.z * scale.z) * 0.5f, ref enter, ref exit))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Narrows [enter, exit] to where the ray is between the box's two faces on one axis.
        static bool Slab(float origin, float direction, float middle, float half, ref float enter, ref float exit)
        {
            if (Math.Abs(direction) < 1e-8f)
            {
                return Math.Abs(origin - middle) <= half;
            }
            float t1 = (middle - half - origin) / direction;
            float t2 = (middle + half - origin) / direction;
            enter = Math.Max(enter, Math.Min(t1, t2));
            exit = Math.Min(exit, Math.Max(t1, t2));
            return enter <= exit;
        }
    }
}
