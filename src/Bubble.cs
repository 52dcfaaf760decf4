/*
 * Represents one bubble in a physics scene. Setup adds a child physics proxy, sets the mass, shows
 * the normal or lock visual depending on whether the body is pinned, and registers with the
 * injected BubbleSystem. Neighbor links are kept on both bubbles, and each pair is tied by a
 * single spring joint. Wall hits, floor hits and Pop calls are queued on the system rather than
 * handled here. PopBubble runs a coroutine that removes the physics components, shrinks the bubble
 * to nothing (holding while paused) and then destroys it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Larva;
using UnityEngine;

namespace DragonPop
{
    public class Bubble : MessageBehaviour
    {
        public BubbleColor color;
        public GameObject visual;
        public GameObject lockVisual;
        public UnityEngine.Color pointsColor = UnityEngine.Color.red;
        public float mass = 1.0f;
        public float shotMass = 2.0f;

        /// <summary>
        /// Built in the constructor and readonly, so each bubble keeps one metadata object bound to
        /// itself for its whole life.
        /// </summary>
        private readonly BubbleSystem.BubbleMetadata metadata;
        private bool isPopping = false;
        private bool isShot = false;
        private Vector2 shotVelocity;
        private HashSet<Bubble> neighbors = new HashSet<Bubble>();
        private GameObject physicsProxy = null;

        public Bubble()
        {
            this.metadata = new BubbleSystem.BubbleMetadata(this);
        }

        [Inject]
        public BubbleSystem System { get; set; }
        [Inject]
        public Coroutines Coroutines { get; set; }
        [Inject]
        public PauseController PauseController { get; set; }

    	// Components
        public BubbleSystem.BubbleMetadata Metadata { get { return this.metadata; } }

        // Properties
        public bool IsPinned { get { return this.rigidbody2D.isKinematic; } }
        public bool IsShot { get { return this.isShot; } }
        public Vector2 ShotVelocity { get { return this.shotVelocity; } }
        public bool IsPopping { get { return this.isPopping; } }
        public BubbleColor Color { get { return this.color; } }
        public UnityEngine.Color PointsColor { get { return this.pointsColor; } }
        public HashSet<Bubble> Neighbors { get { return this.neighbors; } }

        // Methods
        public override void Setup()
        {
            base.Setup();

    		// Setting up the bubble's physics proxy
            Utility.SetLayerRecursively(this.gameObject, Layers.GetLayer(Layer.Bubble));
            // Only a circle collider gets a proxy. With any other collider, physicsProxy stays
            // null, which DoPopBubble checks for.
            CircleCollider2D circleCollider = this.collider2D as CircleCollider2D;
            if ( circleCollider != null )
            {
                GameObject proxy = new GameObject("physics-proxy");
                proxy.transform.parent = this.transform;
                proxy.transform.localPosition = Vector3.zero;
                proxy.transform.localRotation = Quaternion.identity;
                BubbleProxy bubbleProxy = proxy.AddComponent<BubbleProxy>();
                // The proxy radius is the collider radius scaled by the system's fudge factor, not
                // the raw radius.
                bubbleProxy.Setup(this, circleCollider.radius * BubbleSystem.ColliderFudgeFactor);
                this.physicsProxy = proxy;
            }
            // Setting up the physics
            if (this.rigidbody2D != null)
            {
                this.rigidbody2D.mass = this.mass;
            }
            // Setting up the visuals
            if (this.visual != null)
            {
                // A pinned bubble is one with a kinematic body. It shows only the lock visual, and
                // a free bubble shows only the normal visual.
                this.visual.SetActive(!this.IsPinned);
            }
            // Setting up the lock visual
            if (this.lockVisual != null)
            {
                this.lockVisual.SetActive(this.IsPinned);
            }
            // Registering for metadata
            if (this.System != null)
            {
                this.System.RegisterComponent(this);
            }
        }

        public override void OnDestroy()
        {
            if (this.System != null)
            {
                this.System.UnregisterComponent(this);
            }
            base.OnDestroy();
        }

        /// <summary>
        /// Only Wall and Floor components matter here. An object carrying both would queue two
        /// collisions.
        /// </summary>
        public void OnCollisionEnter2D(Collision2D collision)
        {
            if (this.System == null)
            {
                return;
            }

            Wall wall = collision.gameObject.GetComponent<Wall>();
            if (wall != null)
            {
                this.System.AddPendingCollision(new BubbleSystem.WallCollision(this, wall));
            }

            Floor floor = collision.gameObject.GetComponent<Floor>();
            if (floor != null)
            {
                this.System.AddPendingCollision(new BubbleSystem.FloorCollision(this, floor));
            }
        }

        public bool IsNeighbor(Bubble other)
        {
            return this.neighbors.Contains(other);
        }

        /// <summary>
        /// The already-neighbor check is what stops the mutual recursion in AddNeighbor. Null, self
        /// and popping bubbles are refused as well.
        /// </summary>
        public bool CanConnect(Bubble other)
        {
            return other != null &&
                   other != this &&
                   !this.IsPopping &&
                   !other.IsPopping &&
                   !this.IsNeighbor(other);
        }

        public void AddNeighbor(Bubble other)
        {
            if (!this.CanConnect(other))
            {
                return;
            }

            this.neighbors.Add(other);
            // Only the bubble with the lower instance ID adds the joint, so each pair gets exactly
            // one. For IDs 5 and 9, bubble 5 owns a joint to 9's body, and bubble 9's reciprocal
            // call skips this block.
            if ( this.GetInstanceID() < other.GetInstanceID() )
            {
                SpringJoint2D joint = this.gameObject.AddComponent<SpringJoint2D>();
                CircleCollider2D myCollider = this.collider2D as CircleCollider2D;
                CircleCollider2D otherCollider = other.collider2D as CircleCollider2D;
                // The rest distance is the sum of both radii. For example, 0.5 + 0.5 gives 1.0,
                // which holds the two centers at touching distance.
                float separation = myCollider.radius + otherCollider.radius;

                joint.connectedBody = other.rigidbody2D;
                joint.anchor = Vector2.zero;
                joint.connectedAnchor = Vector2.zero;
                joint.distance = separation;
                // In Unity, a frequency of 0 makes the spring fully stiff instead of springy.
                joint.frequency = 0.0f;
                joint.collideConnected = false;
            }
            // This reciprocal call adds the reverse link. It returns at once when it calls back
            // here, because CanConnect then sees the link already exists.
            other.AddNeighbor(this);
        }

        public bool CanDisconnect(Bubble other)
        {
            return other != null &&
                   other != this &&
                   this.IsNeighbor(other);
        }

        public void RemoveNeighbor(Bubble other)
        {
            if (!this.CanDisconnect(other))
            {
                return;
            }

            this.neighbors.Remove(other);

            // The joint sits on only one bubble of the pair. Because the recursion runs this
            // search on both sides, the owner's copy is found and destroyed.
            SpringJoint2D[] joints = this.GetComponents<SpringJoint2D>();
            foreach (SpringJoint2D joint in joints)
            {
                if (joint.connectedBody == other.rigidbody2D)
                {
                    Destroy(joint);
                }
            }
            // This recursion stops once both sets have dropped the link, because CanDisconnect
            // then fails.
            other.RemoveNeighbor(this);
        }

        public void RemoveAllNeighbors()
        {
            // The set is copied first because each RemoveNeighbor call removes entries from it
            // during the loop.
            List<Bubble> neighborList = this.neighbors.ToList();
            foreach (Bubble neighbor in neighborList)
            {
                this.RemoveNeighbor(neighbor);
            }
            this.neighbors.Clear();
        }

    	// Behavior Methods
        public void Pop()
        {
            // Pop only queues the request. Without an injected system it does nothing.
            if (this.System != null)
            {
                this.System.AddPendingPop(this);
            }
        }

        public void PopBubble()
        {
            if (this.Coroutines != null)
            {
                this.Coroutines.Add(this.DoPopBubble());
            }
        }

        private IEnumerator DoPopBubble()
        {
            // A second pop coroutine exits here, so teardown and the shrink run once per bubble.
            if (this.isPopping)
            {
                yield break;
            }
            this.isPopping = true;

            // The proxy, body and collider are removed before the animation, so the shrinking
            // bubble no longer takes part in physics.
            if (this.physicsProxy != null)
            {
                Destroy(physicsProxy);
                physicsProxy = null;
            }
            if (this.rigidbody2D != null)
            {
                Destroy(this.rigidbody2D);
            }
            if (this.collider2D != null)
            {
                Destroy(this.collider2D);
            }

            Func<float> getDeltaTime = () =>
            {
                // While paused, the step is zero, so the shrink holds and resumes where it left
                // off.
                return this.PauseController != null && this.PauseController.Paused ?
                    0.0f :
                    Time.deltaTime;
            };
            Action<float> action = value =>
            {
                this.transform.localScale = new Vector3(value, value, value);
            };

            // The scale eases from 1 to 0 over PopDelay seconds using SmoothStep. The object is
            // destroyed only after the interpolation finishes.
            yield return Actions.Interpolate<float>(1.0f, 0.0f, BubbleSystem.PopDelay, getDeltaTime, Mathf.SmoothStep, action);

            Destroy(this.gameObject);
        }

        public void Shoot(Vector2 shotVelocity)
        {
            // A shot bubble uses shotMass and ignores gravity until EndShot.
            this.shotVelocity = shotVelocity;
            if (this.rigidbody2D != null)
            {
                this.rigidbody2D.mass = this.shotMass;
                this.rigidbody2D.gravityScale = 0.0f;
            }
            this.isShot = true;
        }

        public void EndShot()
        {
            if (this.rigidbody2D != null)
            {
                this.rigidbody2D.mass = this.mass;
                // Gravity scale is set to 1.0 and the mass goes back to the rest mass.
                this.rigidbody2D.gravityScale = 1.0f;
            }
            this.isShot = false;
        }
    }
}
