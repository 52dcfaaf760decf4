using UnityEngine;
using Messages;

namespace DragonPop.Input
{
    public enum InputState
    {
        None,
        Press,
        Hold,
        Release
    }

    /// <summary>
    /// Handlers are tried by ascending Priority; the first that returns true consumes the event.
    /// </summary>
    public interface IInputHandler
    {
        int Priority { get; }
        bool Handle(InputEvent inputEvent);
    }

    /// <summary>
    /// A touch that no view or touchable object took. The event is shared, so read it during the
    /// send.
    /// </summary>
    public class TouchedScreenMessage : Message
    {
        public readonly InputEvent inputEvent;

        public TouchedScreenMessage(InputEvent inputEvent)
        {
            this.inputEvent = inputEvent;
        }
    }

    /// <summary>
    /// A touch on a 2D collider of the Touchable layer.
    /// </summary>
    public class Touched2DColliderMessage : Message
    {
        public readonly InputEvent inputEvent;
        public readonly GameObject gameObject;
        public readonly RaycastHit2D hit;

        public Touched2DColliderMessage(InputEvent inputEvent, GameObject gameObject, RaycastHit2D hit)
        {
            this.inputEvent = inputEvent;
            this.gameObject = gameObject;
            this.hit = hit;
        }
    }
}
