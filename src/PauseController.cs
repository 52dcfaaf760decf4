/*
 * Counts nested pause requests: the game is paused while any Increment is still unmatched by a
 * Decrement. Decrement never takes the count below zero, and Clear resets it.
 */
namespace DragonPop
{
    using UnityEngine;
    using Messages;
    using Larva;

    public class PauseController : MessageBehaviour
    {
        [Inject]
        public Messages.MessageBus MessageBus { get; set; }

        int pauseCount = 0;

        public bool Paused { get { return pauseCount > 0; } }

        public void Increment()
        {
            pauseCount++;
        }

        public void Decrement()
        {
            pauseCount--;
            if (pauseCount < 0)
            {
                pauseCount = 0;
            }
        }

        public void Clear()
        {
            pauseCount = 0;
        }
    }
}
