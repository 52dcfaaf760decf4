/*
 * Walls add and remove themselves through RegisterComponent and UnregisterComponent, which keep a
 * list without duplicates. GetFloatingWallCount and KillFloatingWalls filter that list for
 * FloatingWall. KillFloatingWalls is a coroutine: after each wait it sends a KillWalls scripted
 * event for the wall, when a bus is injected, and then destroys that wall.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Components;
using Messages;

namespace DragonPop
{
    /// <summary>
    /// Tracks the level's walls, which register with it as bubbles do with the BubbleSystem, and
    /// removes the floating ones after a win.
    /// </summary>
    public class WallSystem : ComponentSystem, IManuallyInitialized
    {
        [Larva.Inject]
        public MessageBus MessageBus { get; set; }

        private List<Wall> walls = new List<Wall>();

        /// <summary>
        /// Until this injection runs, MessageBus can be null, and KillFloatingWalls then destroys
        /// walls without sending events.
        /// </summary>
        public void Setup()
        {
            if (World != null)
            {
                Larva.Injector.Inject(this, World.transform);
            }
        }

        public override void GetRequiredPhases(ref List<Phase> phases)
        {
        }

        public override void GetComponentTypesProvided(ref List<Type> types)
        {
            AddTypeAndSubTypes(typeof(Wall), ref types);
        }

        public override void RegisterComponent(MonoBehaviour component)
        {
            Wall wall = component as Wall;
            if (wall != null && !walls.Contains(wall))
            {
                walls.Add(wall);
            }
        }

        public override void UnregisterComponent(MonoBehaviour component)
        {
            // A wall that is not listed, or a component that is not a Wall and casts to null,
            // leaves the list unchanged.
            walls.Remove(component as Wall);
        }

        public int GetFloatingWallCount()
        {
            return walls.FindAll(wall => wall is FloatingWall).Count;
        }

        /// <summary>
        /// Removes the floating walls one by one, delay seconds apart.
        /// </summary>
        public IEnumerator KillFloatingWalls(float delay)
        {
            // FindAll iterates a snapshot, so walls that unregister from OnDestroy during the
            // coroutine do not break the loop.
            foreach (Wall wall in walls.FindAll(wall => wall is FloatingWall))
            {
                // The first wall waits too: three floating walls with delay 0.5 take three waits,
                // 1.5 seconds in all.
                yield return new WaitForTime(delay);

                if (MessageBus != null)
                {
                    MessageBus.SendMessage(new ScriptedEventMessage(ScriptedEvent.KillWalls, wall.transform));
                }
                UnityEngine.Object.Destroy(wall.gameObject);
            }
        }
    }
}
