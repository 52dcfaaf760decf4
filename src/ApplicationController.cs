/*
 * Turns Unity's pause, resume and quit callbacks into ApplicationChangedMessage broadcasts, so
 * other components learn of them through the message system.
 */
using UnityEngine;


namespace DragonPop
{
    public class ApplicationController : MessageBehaviour
    {
        public enum State
        {
            Suspend,
            Resume,
            Quit
        }

        public void OnApplicationPause(bool status)
        {
            SendMessage(new ApplicationChangedMessage(status ? State.Suspend : State.Resume));
        }

        public void OnApplicationQuit()
        {
            SendMessage(new ApplicationChangedMessage(State.Quit));
        }
    }
}
