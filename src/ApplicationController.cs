using UnityEngine;

using Messages = DragonPop.Messages;

namespace DragonPop
{
    public class ApplicationController : Messages.MessageBehaviour
    {
        public enum State
        {
            Suspend,
            Resume,
            Quit
        }

        /// <summary>
        /// Unity passes true on pause, which maps to Suspend, and false on resume.
        /// </summary>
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
