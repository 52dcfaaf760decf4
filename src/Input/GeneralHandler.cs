/*
 * Input handler that turns every press, hold or release into a TouchedScreenMessage on the bus and
 * reports the event as handled.
 */
using UnityEngine;
using Messages;
using Larva;

namespace DragonPop.Input
{

public class GeneralHandler : IInputHandler
{
    private MessageBus messages = null;

    public GeneralHandler(MessageBus messages)
    {
        this.messages = messages;
    }

    public int Priority
    {
        get { return 3; }
    }

    public bool Handle(InputEvent inputEvent)
    {
        if (messages == null)
        {
            // Without a bus nothing is sent, and false reports the event as not handled.
            return false;
        }

        // Any other input state falls through and returns false.
        bool handled = false;
        switch (inputEvent.state)
        {
            case InputState.Press:
            case InputState.Hold:
            case InputState.Release:
            {
                messages.SendMessage(new TouchedScreenMessage(inputEvent));
                handled = true;
                break;
            }
        }

        return handled;
    }
}

}
