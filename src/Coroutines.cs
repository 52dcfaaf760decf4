using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DragonPop
{
    /// <summary>
    /// A routine that can be killed and tells when it is done. Step advances it, at most once a
    /// frame.
    /// </summary>
    public interface IRoutine
    {
        bool Done { get; }
        void Step();
        void Kill();
    }

    /// <summary>
    /// Runs routines, stepping each once a frame until it is done or killed.
    /// </summary>
    public class Coroutines : MonoBehaviour
    {
        List<IRoutine> routines = new List<IRoutine>();

        public IRoutine Add(IEnumerator enumerator)
        {
            var routine = new MethodRoutine(enumerator);
            routines.Add(routine);
            return routine;
        }

        public void Update()
        {
            foreach (var routine in routines.ToArray())
            {
                routine.Step();
            }
            routines.RemoveAll(routine => routine.Done);
        }
    }

    /// <summary>
    /// Steps an enumerator once a frame. What it yields: null waits a frame, an IEnumerator runs
    /// nested, an IRoutine is stepped here until done, an AsyncOperation is waited on.
    /// </summary>
    public class MethodRoutine : IRoutine
    {
        Stack<IEnumerator> stack = new Stack<IEnumerator>();
        object waiting;
        bool done;
        int steppedFrame = -1;

        public MethodRoutine(IEnumerator enumerator)
        {
            SetEnumerator(enumerator);
        }

        protected MethodRoutine()
        {
        }

        public bool Done
        {
            get { return done; }
        }

        public void SetEnumerator(IEnumerator enumerator)
        {
            stack.Clear();
            if (enumerator != null)
            {
                stack.Push(enumerator);
            }
        }

        public void Kill()
        {
            done = true;
        }

        public void Step()
        {
            if (done || steppedFrame == Time.frameCount)
            {
                return;
            }
            steppedFrame = Time.frameCount;

            while (!done)
            {
                if (!DoneWaiting())
                {
                    return;
                }

                if (stack.Count == 0)
                {
                    done = true;
                }
                else if (!stack.Peek().MoveNext())
                {
                    stack.Pop();
                }
                else
                {
                    var current = stack.Peek().Current;
                    if (current == null)
                    {
                        return;
                    }

                    if (current is IEnumerator)
                    {
                        stack.Push(current as IEnumerator);
                    }
                    else
                    {
                        waiting = current;
                    }
                }
            }
        }

        /// <summary>
        /// Steps what the routine waits on; true once that is over.
        /// </summary>
        bool DoneWaiting()
        {
            var routine = waiting as IRoutine;
            if (routine != null)
            {
                routine.Step();
                if (!routine.Done)
                {
                    return false;
                }
            }

            var operation = waiting as AsyncOperation;
            if (operation != null && !operation.isDone)
            {
                return false;
            }

            waiting = null;
            return true;
        }
    }

    public class WaitForTime : MethodRoutine
    {
        public WaitForTime(float seconds) : base(Wait(seconds))
        {
        }

        static IEnumerator Wait(float seconds)
        {
            for (float elapsed = 0f; elapsed < seconds; elapsed += Time.deltaTime)
            {
                yield return null;
            }
        }
    }

    public class WaitForFrames : MethodRoutine
    {
        public WaitForFrames(int frames) : base(Wait(frames))
        {
        }

        static IEnumerator Wait(int frames)
        {
            for (int i = 0; i < frames; i++)
            {
                yield return null;
            }
        }
    }

    public class WaitForPredicate : MethodRoutine
    {
        public WaitForPredicate(Func<bool> predicate) : base(Wait(predicate))
        {
        }

        static IEnumerator Wait(Func<bool> predicate)
        {
            while (!predicate())
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// Runs the routines one after another.
    /// </summary>
    public class WaitForSequence : MethodRoutine
    {
        public WaitForSequence(List<IRoutine> routines) : base(Wait(routines))
        {
        }

        static IEnumerator Wait(List<IRoutine> routines)
        {
            foreach (var routine in routines)
            {
                yield return routine;
            }
        }
    }

    /// <summary>
    /// Runs the routines side by side until all are done.
    /// </summary>
    public class WaitForSplit : MethodRoutine
    {
        public WaitForSplit(List<IRoutine> routines) : base(Wait(routines))
        {
        }

        static IEnumerator Wait(List<IRoutine> routines)
        {
            while (true)
            {
                bool done = true;
                foreach (var routine in routines)
                {
                    routine.Step();
                    done &= routine.Done;
                }

                if (done)
                {
                    yield break;
                }
                yield return null;
            }
        }
    }

    /// <summary>
    /// Waits for a routine that someone else runs; a null routine is done at once.
    /// </summary>
    public class WaitForExternalRoutine : MethodRoutine
    {
        public WaitForExternalRoutine(IRoutine routine) : base(Wait(routine))
        {
        }

        static IEnumerator Wait(IRoutine routine)
        {
            while (routine != null && !routine.Done)
            {
                yield return null;
            }
        }
    }

    /// <summary>
    /// The routine of a modal, which also exposes the modal once it is shown.
    /// </summary>
    public class WaitForModal : MethodRoutine
    {
        public IModalView Modal { get; set; }
    }
}
