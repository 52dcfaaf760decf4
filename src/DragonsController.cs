/*
 * Plays the end-of-level reactions of the dragon and its babies. Win and Lose each start a
 * coroutine on the injected Coroutines. That coroutine gathers the routine of every non-null
 * creature and sends a happy or sad scripted event when there is at least one. It then waits for
 * all of the creature routines together, plus a short pause. Both methods return null when no
 * Coroutines was injected, so a caller waiting on the result gets nothing to wait for.
 */
namespace DragonPop
{
    using UnityEngine;
    using System.Collections;
    using System.Collections.Generic;
    using Larva;

    public class DragonsController : MessageBehaviour
    {
        [Inject]
        public Coroutines Coroutines { get; set; }

        public Dragon dragon = null;
        public List<BabyDragon> babies = new List<BabyDragon>();

        public IRoutine Win()
        {
            // Returns the handle so a caller such as GameController can wait on it through
            // WaitForExternalRoutine.
            return (Coroutines == null) ? null : Coroutines.Add(DoWin());
        }
        
        IEnumerator DoWin()
        {
            var routines = new List<IRoutine>();

            foreach (var baby in babies)
            {
                if (baby != null)
                {
                    routines.Add(new MethodRoutine(baby.Win()));
                }
            }

            if (dragon != null)
            {
                routines.Add(new MethodRoutine(dragon.Win()));
            }

            // With no dragon and no babies the coroutine ends at once: no event is sent and there
            // is no 0.3 second pause.
            if (routines.Count > 0)
            {
                if (this.Messages != null)
                {
                    // The dragon's transform goes along as the event data; when only babies exist
                    // it is null.
                    var userdata = (dragon == null) ? null : dragon.gameObject.transform;
                    this.Messages.SendMessage(new ScriptedEventMessage(ScriptedEvent.HappyDragons, userdata));
                }
                // The creature routines run together rather than one after another, so this wait
                // lasts as long as the slowest of them.
                yield return new WaitForSplit(routines);
                yield return new WaitForTime(0.3f);
            }
        }

        public IRoutine Lose()
        {
            return (Coroutines == null) ? null : Coroutines.Add(DoLose());
        }

        IEnumerator DoLose()
        {
            var routines = new List<IRoutine>();

            foreach (var baby in babies)
            {
                if (baby != null)
                {
                    routines.Add(new MethodRoutine(baby.Lose()));
                }
            }

            if (dragon != null)
            {
                routines.Add(new MethodRoutine(dragon.Lose()));
            }

            if (routines.Count > 0)
            {
                if (this.Messages != null)
                {
                    var userdata = (dragon == null) ? null : dragon.gameObject.transform;
                    this.Messages.SendMessage(new ScriptedEventMessage(ScriptedEvent.SadDragons, userdata));
                }
                yield return new WaitForSplit(routines);
                yield return new WaitForTime(0.3f);
            }
        }
    }
}
