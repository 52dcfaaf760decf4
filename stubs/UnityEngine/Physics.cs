// Stand-in for the Unity engine: plain 2D physics (gravity; rigid joints, so that a body linked by
// a chain of joints to a kinematic body stays still and a linked group that none holds falls
// together; bodies move by their velocity; overlaps send trigger and collision messages, and a new
// contact stops a moving body or, where the pair has a bounciness, reflects it; no other forces),
// 2D queries and 3D box raycasts.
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

    public class PhysicsMaterial2D : Object
    {
        public float bounciness;
    }

    // Belongs to the nearest Rigidbody2D at or above it in the hierarchy; none means static.
    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;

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

    // Holds its own object's body and connectedBody rigidly together: the game makes only
    // frequency-0 joints, so distance and frequency are data only.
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
            return (round.center - box.Nearest(round.center)).magnitude < round.radius;
        }

        // The box's point nearest to the given one.
        Vector2 Nearest(Vector2 point)
        {
            return new Vector2(Mathf.Clamp(point.x, center.x - half.x, center.x + half.x), Mathf.Clamp(point.y, center.y - half.y, center.y + half.y));
        }

        // The unit normal of a contact with other, pointing from other toward this shape: between
        // the centres of circles, from the box's nearest point to a circle's centre, else along the
        // axis of least overlap.
        public Vector2 Normal(Shape other)
        {
            Vector2 away = circle && !other.circle ? center - other.Nearest(center)
                : !circle && other.circle ? Nearest(other.center) - other.center
                : center - other.center;
            if ((circle || other.circle) && away.magnitude > 1e-5f)
            {
                return away.normalized;
            }
            Vector2 apart = center - other.center;
            Vector2 reach = Extents() + other.Extents();
            return reach.x - Math.Abs(apart.x) < reach.y - Math.Abs(apart.y)
                ? new Vector2(apart.x < 0f ? -1f : 1f, 0f)
                : new Vector2(0f, apart.y < 0f ? -1f : 1f);
        }

        Vector2 Extents() => circle ? new Vector2(radius, radius) : half;

        public bool Contains(Vector2 point)
        {
            return circle
                ? (point - center).magnitude <= radius
                : Math.Abs(point.x - center.x) <= half.x && Math.Abs(point.y - center.y) <= half.y;
        }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0f, -9.81f);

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
            return Colliders(Host.SceneComponents(), layerMask).FindAll(collider => probe.Overlaps(collider.WorldShape())).ToArray();
        }

        // The ray runs along z: the first collider whose shape holds the ray's (x, y), the nearest
        // ahead along the ray if several; a hit with a null collider when there is none.
        public static RaycastHit2D GetRayIntersection(Ray ray, float distance, int layerMask)
        {
            var point = new Vector2(ray.origin.x, ray.origin.y);
            Collider2D first = null;
            Collider2D nearest = null;
            float nearestDistance = float.PositiveInfinity;
            foreach (Collider2D collider in Colliders(Host.SceneComponents(), layerMask))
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

        // The enabled live colliders among the components in the mask's layers, whose body (if any)
        // is live and simulated.
        static List<Collider2D> Colliders(List<Component> components, int layerMask)
        {
            var result = new List<Collider2D>();
            foreach (Component component in components)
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

        // One step: the live simulated bodies, in groups linked by live joints, move (see Move),
        // then overlapping pairs of different bodies send their messages (layers are not filtered
        // here).
        internal static void Step(float deltaTime)
        {
            var links = new Dictionary<Rigidbody2D, List<Rigidbody2D>>();
            List<Component> components = Host.SceneComponents();
            foreach (Component component in components)
            {
                if (component is Rigidbody2D body && Host.IsLive(body) && body.simulated)
                {
                    links[body] = new List<Rigidbody2D>();
                }
            }
            foreach (Component component in components)
            {
                if (component is SpringJoint2D joint && Host.IsLive(joint) && joint.connectedBody is not null && links.ContainsKey(joint.connectedBody))
                {
                    Rigidbody2D own = joint.go.GetComponent<Rigidbody2D>();
                    if (own is not null && links.ContainsKey(own))
                    {
                        links[own].Add(joint.connectedBody);
                        links[joint.connectedBody].Add(own);
                    }
                }
            }
            var grouped = new HashSet<Rigidbody2D>();
            foreach (Rigidbody2D body in links.Keys)
            {
                if (grouped.Add(body))
                {
                    var group = new List<Rigidbody2D> { body };
                    for (int i = 0; i < group.Count; i++)
                    {
                        group.AddRange(links[group[i]].FindAll(grouped.Add));
                    }
                    Move(group, deltaTime);
                }
            }

            List<Collider2D> colliders = Colliders(components, -1);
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
                        float bounciness = Math.Max(Bounciness(first), Bounciness(second));
                        Vector2 normal = shapes[i].Normal(shapes[j]);
                        Bounce(a, normal, bounciness);
                        Bounce(b, -normal, bounciness);
                        sends.Add(() => Collide(first, a, second, b));
                        sends.Add(() => Collide(second, b, first, a));
                    }
                }
            }
            contacts = touching;
            sends.ForEach(send => send());
        }

        static bool IsMoving(Rigidbody2D body) => body is not null && !body.isKinematic;

        // A group that a kinematic body holds stays still; any other gains gravity and moves, a
        // linked one together, with the momentum of its members.
        static void Move(List<Rigidbody2D> group, float deltaTime)
        {
            if (group.Exists(body => body.isKinematic))
            {
                group.FindAll(body => !body.isKinematic).ForEach(body => body.velocity = Vector2.zero);
                return;
            }
            Vector2 momentum = Vector2.zero;
            float mass = 0f;
            foreach (Rigidbody2D body in group)
            {
                body.velocity += gravity * body.gravityScale * deltaTime;
                momentum += body.velocity * body.mass;
                mass += body.mass;
            }
            foreach (Rigidbody2D body in group)
            {
                if (group.Count > 1)
                {
                    body.velocity = momentum / mass;
                }
                body.transform.position += (Vector3)(body.velocity * deltaTime);
            }
        }

        static float Bounciness(Collider2D collider) => collider.sharedMaterial is null ? 0f : collider.sharedMaterial.bounciness;

        // A moving body reflects its velocity about the contact normal, scaled by the bounciness,
        // or stops where there is none.
        static void Bounce(Rigidbody2D body, Vector2 normal, float bounciness)
        {
            if (IsMoving(body))
            {
                float along = body.velocity.x * normal.x + body.velocity.y * normal.y;
                body.velocity = bounciness > 0f ? (body.velocity - normal * (2f * along)) * bounciness : Vector2.zero;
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
