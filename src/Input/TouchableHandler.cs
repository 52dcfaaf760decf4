/*
 * Input handler that casts a ray from the screen point through the game camera. When the ray hits
 * a 2D collider in the mask, it sends a Touched2DColliderMessage naming the hit object and reports
 * the event as handled.
 */
using UnityEngine;
using Messages;
using Larva;

namespace DragonPop.Input
{
public class TouchableHandler : IInputHandler
{
    private MessageBus messages = null;
    private Camera     camera   = null;

    /// <summary>
    /// Defaults to the touchable layer; the Mask setter can widen or narrow what touches can hit.
    /// </summary>
    private int mask = Layers.GetLayerMask(Layer.Touchable);

    public TouchableHandler(MessageBus messages, Camera camera)
    {
        this.messages = messages;
        this.camera   = camera;
    }

    public int Priority
    {
        get { return 2; }
    }

    public int Mask
    {
        get { return mask; }
        set { mask     = value; }
    }

    public bool Handle(InputEvent inputEvent)
    {
        if (messages == null || camera == null)
        {
            return false;
        }

        Ray ray = camera.ScreenPointToRay(inputEvent.mousePosition);
        RaycastHit2D hit2D = Physics2D.GetRayIntersection(ray, float.PositiveInfinity, mask);

        if (hit2D.collider != null)
        {
            messages.SendMessage(new Touched2DColliderMessage(inputEvent, hit2D.collider.gameObject, hit2D));

            return true;
        }

        return false;
    }
}

}
