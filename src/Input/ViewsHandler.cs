/*
 * Input handler that reports an event as handled when a 3D ray from the UI camera hits something
 * on that camera's culling mask, or reports every event as handled while input is blocked.
 */
using UnityEngine;
using Messages;
using Larva;

namespace DragonPop.Input
{
public class ViewsHandler : IInputHandler
{
    private bool blockInput = false;
    private Camera uiCamera = null;

    public ViewsHandler(Camera uiCamera)
    {
        this.uiCamera = uiCamera;
    }

    public int Priority
    {
        get { return 1; }
    }

    public bool BlockInput
    {
        get { return blockInput; }
        set { blockInput     = value; }
    }

    public bool Handle(InputEvent inputEvent)
    {
        if (blockInput)
        {
            return true;
        }

        if (uiCamera == null)
        {
            return false;
        }

        Ray ray = uiCamera.ScreenPointToRay(inputEvent.mousePosition);

        // A hit only reports the event handled; no message is sent.
        return Physics.Raycast(ray.origin, ray.direction, float.PositiveInfinity, uiCamera.cullingMask);
    }
}

}
