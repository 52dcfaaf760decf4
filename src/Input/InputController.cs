/*
 * Turns the left mouse button into one input event per frame and passes it to registered handlers
 * in priority order until one claims it. Handlers come from the injected Settings at Setup or
 * through AddHandler. They are kept in a set, so each handler is held once. Update refreshes one
 * shared InputEvent and skips frames with no button activity. It then tries the handlers in
 * ascending Priority and stops at the first whose Handle returns true.
 */
namespace DragonPop.Input
{
    using UnityEngine;
    using System.Collections.Generic;
    using System.Linq;
    using Larva;

    public class InputEvent
    {
        public InputState state = InputState.None;
        public Vector3 mousePosition = Vector3.zero;
    }

    public class InputController : MessageBehaviour
    {
        [Inject]
        public Settings Defaults { get; set; }

        public class Settings 
        {
            public HashSet<IInputHandler> handlers = new HashSet<IInputHandler>();
        }

        HashSet<IInputHandler> handlers = new HashSet<IInputHandler>();

        /// <summary>
        /// One instance is reused every frame, so a handler that keeps a reference sees it
        /// overwritten on the next frame.
        /// </summary>
        InputEvent inputEvent = new InputEvent();

        public override void Setup()
        {
            base.Setup();

            if (Defaults != null && Defaults.handlers != null)
            {
                foreach (var handler in Defaults.handlers)
                {
                    AddHandler(handler);
                }
            }
        }

        public void AddHandler(IInputHandler handler)
        {
            if (handler != null)
            {
                handlers.Add(handler);
            }
        }

        public void RemoveHandler(IInputHandler handler)
        {
            if (handlers.Contains(handler))
            {
                handlers.Remove(handler);
            }
        }

        public T GetHandlerByType<T>() where T : class
        {
            foreach (var handler in handlers)
            {
                // Returns the first match in set enumeration order, which is not defined; with
                // several handlers of one type, any of them may be returned.
                if (handler is T)
                {
                    return (handler as T);
                }
            }
            return null;
        }

        #region Private Implementation

        void RefreshInputEvent()
        {
            // Checked in this order: the frame the button goes down reports Press rather than
            // Hold, and Release shows only on the frame the button comes up.
            if (UnityEngine.Input.GetMouseButtonDown(0))
            {
                inputEvent.state = InputState.Press;
            }
            else if (UnityEngine.Input.GetMouseButton(0))
            {
                inputEvent.state = InputState.Hold;
            }
            else if (UnityEngine.Input.GetMouseButtonUp(0))
            {
                inputEvent.state = InputState.Release;
            }
            else
            {
                inputEvent.state = InputState.None;
            }

            if (inputEvent.state == InputState.None)
            {
                // The position is zeroed on idle frames; on other frames z is always zero.
                inputEvent.mousePosition = Vector3.zero;
            }
            else
            {
                inputEvent.mousePosition = new Vector3(UnityEngine.Input.mousePosition.x, UnityEngine.Input.mousePosition.y, 0f);
            }
        }

        #endregion

        #region Loop

        public void Update()
        {
            RefreshInputEvent();

            if (inputEvent.state == InputState.None)
            {
                return;
            }

            // A copied list is sorted and walked, so the set itself is left unsorted and a handler
            // can add or remove handlers during dispatch without breaking the loop.
            var handlers = (from e in this.handlers select e).ToList();
            // The lowest Priority value goes first.
            handlers.Sort(delegate(IInputHandler a, IInputHandler b) { return a.Priority.CompareTo(b.Priority) ; });

            foreach (var handler in handlers)
            {
                if(handler.Handle(inputEvent))
                {
                    break;
                }
            }
        }

        #endregion
    }
}
