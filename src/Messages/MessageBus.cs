/*
 * Routes messages by reflection. For each receiver type, the public instance methods marked
 * Message with exactly one parameter are found once. They are cached in a static table that every
 * bus shares. A message goes to each such method whose parameter type it can be assigned to.
 * Receivers are kept in a list without duplicates.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Messages
{
    /// <summary>
    /// Delivers each message at once to every receiver method that accepts it, in the order the
    /// receivers were added.
    /// </summary>
    public class MessageBus
    {
        static Dictionary<Type, MethodInfo[]> handlersByType = new Dictionary<Type, MethodInfo[]>();

        List<object> receivers = new List<object>();

        public void Add(object receiver)
        {
            if (receiver != null && !receivers.Contains(receiver))
            {
                receivers.Add(receiver);
            }
        }

        public void Remove(object receiver)
        {
            receivers.Remove(receiver);
        }

        public void SendMessage(Message message)
        {
            if (message == null)
            {
                return;
            }

            var type = message.GetType();
            var arguments = new object[] { message };
            // A copy, so handlers may add, remove and send while this message is delivered.
            foreach (var receiver in receivers.ToArray())
            {
                foreach (var method in GetHandlers(receiver.GetType()))
                {
                    // Because assignability decides, a handler for a base type also gets its
                    // subclasses; a method taking Message receives every message.
                    if (method.GetParameters()[0].ParameterType.IsAssignableFrom(type))
                    {
                        // DoNotWrapExceptions passes a handler's exception to the sender as
                        // thrown, and the remaining receivers then miss this message.
                        method.Invoke(receiver, BindingFlags.DoNotWrapExceptions, null, arguments, null);
                    }
                }
            }
        }

        static MethodInfo[] GetHandlers(Type type)
        {
            MethodInfo[] handlers;
            if (!handlersByType.TryGetValue(type, out handlers))
            {
                var found = new List<MethodInfo>();
                // Only public methods are searched, so a private method marked Message is never
                // called.
                foreach (var method in type.GetMethods(BindingFlags.Public | BindingFlags.Instance))
                {
                    if (method.IsDefined(typeof(MessageAttribute), true) && method.GetParameters().Length == 1)
                    {
                        found.Add(method);
                    }
                }
                handlers = found.ToArray();
                handlersByType[type] = handlers;
            }
            return handlers;
        }
    }
}
