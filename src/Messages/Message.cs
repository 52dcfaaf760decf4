using System;

namespace Messages
{
    /// <summary>
    /// Base of every message sent through a MessageBus.
    /// </summary>
    public class Message
    {
    }

    /// <summary>
    /// Marks a public method with one parameter as a receiver of the messages that parameter
    /// accepts.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class MessageAttribute : Attribute
    {
    }
}
