using UnityEngine;
using Messages;
using Larva;

namespace DragonPop
{
    /// <summary>
    /// A component that receives the messages of the injected bus once it is set up, until it is
    /// destroyed.
    /// </summary>
    public class MessageBehaviour : MonoBehaviour
    {
        [Inject]
        public MessageBus Messages { get; set; }

        public void SendMessage(Message message)
        {
            if (Messages != null)
            {
                Messages.SendMessage(message);
            }
        }

        public virtual void Setup()
        {
            if (Messages != null)
            {
                Messages.Add(this);
            }
        }

        public virtual void OnDestroy()
        {
            if (Messages != null)
            {
                Messages.Remove(this);
            }
        }
    }

    /// <summary>
    /// A context that receives the messages of the injected bus once it is set up, until it is
    /// destroyed.
    /// </summary>
    public class MessageContext : Context
    {
        [Inject]
        public MessageBus Messages { get; set; }

        public void SendMessage(Message message)
        {
            if (Messages != null)
            {
                Messages.SendMessage(message);
            }
        }

        public override void Setup()
        {
            base.Setup();

            if (Messages != null)
            {
                Messages.Add(this);
            }
        }

        public virtual void OnDestroy()
        {
            if (Messages != null)
            {
                Messages.Remove(this);
            }
        }
    }
}
