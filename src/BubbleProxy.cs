/*
 * Gives a bubble a 2D trigger circle on the bubble-proxy layer. It turns each overlap with another
 * proxy into a pending collision on the owner's bubble system, both on entering and on every step
 * the overlap stays.
 */
using UnityEngine;
using Messages;
using Larva;

namespace DragonPop
{
public class BubbleProxy : MessageBehaviour
{
    private Bubble owner;

    public Bubble Owner
    {
        get { return owner; }
    }

    public void Setup(Bubble owner, float radius)
    {
        this.owner = owner;

        CircleCollider2D collider = gameObject.AddComponent<CircleCollider2D>();
        collider.center           = Vector2.zero;
        collider.radius           = radius;
        collider.isTrigger        = true;

        gameObject.layer          = Layers.GetLayer(Layer.BubbleProxy);
    }

    private void AddBubbleCollision(Collider2D collider)
    {
        BubbleProxy proxy = collider.gameObject.GetComponent<BubbleProxy>();

        // Skipped when the other collider has no proxy, either side has no owner yet, or the
        // system is missing.
        if (proxy != null && proxy.Owner != null && owner != null && owner.System != null)
        {
            owner.System.AddPendingCollision(new BubbleSystem.BubbleCollision(owner, proxy.Owner));
        }
    }

    public void OnTriggerEnter2D(Collider2D collider)
    {
        AddBubbleCollision(collider);
    }

    public void OnTriggerStay2D(Collider2D collider)
    {
        AddBubbleCollision(collider);
    }
}

}
