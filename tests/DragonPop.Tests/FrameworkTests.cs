/*
 * Tests for the message bus, Larva's binding, injection and start passes, the routine runner and
 * the prefab pool. Receiver<T> is the bus receiver for the bus tests. LoggingContext and
 * LoggingBehaviour append to one shared list, so a test can compare the whole order of passes
 * across a root context, a child context and their behaviours. Tests move time with Host.Frame at
 * Game.FrameTime. Run steps a routine once after each frame, as Coroutines does, and counts how
 * many frames it took.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Larva;
using Messages;
using Pooling;
using Play;
using Xunit;

namespace DragonPop.Tests
{
    /// <summary>
    /// A bus receiver of the messages that T accepts: it keeps them and calls Handler, if any,
    /// while each is delivered.
    /// </summary>
    public class Receiver<T> where T : Message
    {
        /// <summary>
        /// Each message is added here before Handler runs, so a handler that sends again finds its
        /// trigger already recorded.
        /// </summary>
        public readonly List<T> Received = new List<T>();
        public Action<T> Handler;

        /// <summary>
        /// The bus test expects Unmarked.On, which has the same signature but lacks this attribute,
        /// never to be called.
        /// </summary>
        [Message]
        public void On(T message)
        {
            Received.Add(message);
            if (Handler != null)
            {
                Handler(message);
            }
        }
    }

    /// <summary>
    /// The message bus, Larva's injection and start order, the routines and the prefab pool.
    /// </summary>
    public class FrameworkTests : GameTest
    {
        class Ping : Message
        {
        }

        /// <summary>
        /// Derives from Ping, so Receiver&lt;Ping&gt; and Receiver&lt;Message&gt; both accept it.
        /// The injection test also binds one under its own type, to show that a binding is matched
        /// by exact type.
        /// </summary>
        class LoudPing : Ping
        {
        }

        class Unmarked
        {
            public int Calls;

            public void On(Ping message)
            {
                Calls++;
            }
        }

        /// <summary>
        /// No context in the injection test binds a string, so Label keeps the value the test set
        /// before starting.
        /// </summary>
        class Injected : MonoBehaviour
        {
            [Inject]
            public MessageBus Bus { get; set; }

            [Inject]
            public Message Note { get; set; }

            [Inject]
            public string Label { get; set; }
        }

        /// <summary>
        /// Logs its passes; the root one adds a behaviour in MapBindings, as RootContext does.
        /// </summary>
        class LoggingContext : Context
        {
            public List<string> Log;
            /// <summary>
            /// When set, MapBindings adds a LoggingBehaviour, so the start-order tests check that a
            /// behaviour added during bindings still gets injection and Setup, right after its own
            /// context's Setup.
            /// </summary>
            public bool AddsBehaviour;

            public override void MapBindings()
            {
                Log.Add("map " + name);
                if (AddsBehaviour)
                {
                    var added = gameObject.AddComponent<LoggingBehaviour>();
                    added.Log = Log;
                    added.Label = "added";
                }
            }

            public override void Setup()
            {
                Log.Add("setup " + name);
            }

            public override void Begin()
            {
                Log.Add("begin " + name);
            }
        }

        class LoggingBehaviour : MessageBehaviour
        {
            public List<string> Log;
            public string Label;

            public override void Setup()
            {
                base.Setup();
                // Logged after base.Setup, so the entry shows whether Messages was non-null by
                // then. The start-order tests expect " with bus" for both behaviours, although
                // only the root context binds a MessageBus.
                Log.Add("setup " + Label + (Messages == null ? "" : " with bus"));
            }
        }

        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            // Parenting through the transform is what puts the child below its ancestors, which is
            // where the nearest-binding lookup searches.
            go.transform.parent = parent.transform;
            return go;
        }

        /// <summary>
        /// A root context over a child context with a behaviour, all logging into log.
        /// </summary>
        static GameObject Hierarchy(List<string> log)
        {
            var root = new GameObject("root");
            var context = root.AddComponent<LoggingContext>();
            context.Log = log;
            context.AddsBehaviour = true;
            context.Bind(new MessageBus());

            var child = Child(root, "child");
            child.AddComponent<LoggingContext>().Log = log;
            var behaviour = child.AddComponent<LoggingBehaviour>();
            behaviour.Log = log;
            behaviour.Label = "behaviour";
            return root;
        }

        /// <summary>
        /// Steps the routine once a frame, as Coroutines does; returns the frames it took.
        /// </summary>
        static int Run(IRoutine routine)
        {
            int frames = 0;
            while (!routine.Done)
            {
                // Fails the test instead of looping forever when a routine never finishes.
                Assert.True(frames < 100, "routine never ended");
                Host.Frame(Game.FrameTime);
                routine.Step();
                frames++;
            }
            return frames;
        }

        /// <summary>
        /// Logs name1 through name+count and yields after each entry. A routine over it therefore
        /// needs count + 1 steps to finish: the last step only runs off the end.
        /// </summary>
        static IEnumerator Steps(List<string> log, string name, int count)
        {
            for (int i = 1; i <= count; i++)
            {
                log.Add(name + i);
                yield return null;
            }
        }

        [Fact]
        public void BusDeliversToMarkedHandlersThatAcceptTheTypeInReceiverOrder()
        {
            var bus = new MessageBus();
            var log = new List<string>();
            var pings = new Receiver<Ping>();
            var all = new Receiver<Message>();
            var others = new Receiver<GameOverMessage>();
            var unmarked = new Unmarked();
            pings.Handler = message => log.Add("ping");
            all.Handler = message => log.Add("message");
            others.Handler = message => log.Add("other");
            bus.Add(pings);
            bus.Add(others);
            bus.Add(all);
            // Ping's receiver is added twice, yet the first send logs "ping" only once. The single
            // Remove below is then enough to stop it.
            bus.Add(pings);
            bus.Add(unmarked);

            // A LoudPing reaches pings and all in the order they were added. It does not reach
            // others, whose type it isn't.
            bus.SendMessage(new LoudPing());

            Assert.Equal(new[] { "ping", "message" }, log);
            Assert.Equal(0, unmarked.Calls);

            bus.Remove(pings);
            bus.SendMessage(new LoudPing());
            Assert.Equal(new[] { "ping", "message", "message" }, log);
        }

        [Fact]
        public void BusHandlerMayAddRemoveAndSendDuringASend()
        {
            var bus = new MessageBus();
            var log = new List<string>();
            var first = new Receiver<Ping>();
            var second = new Receiver<Ping>();
            var late = new Receiver<Ping>();
            var nested = new Receiver<GameOverMessage>();
            first.Handler = message =>
            {
                log.Add("first");
                if (message is LoudPing)
                {
                    bus.Remove(second);
                    bus.Add(late);
                    bus.SendMessage(new GameOverMessage());
                }
            };
            second.Handler = message => log.Add("second");
            late.Handler = message => log.Add("late");
            nested.Handler = message => log.Add("nested");
            // Order is first, nested, second. During the LoudPing send, first removes second and
            // adds late, yet second still gets that send and late doesn't.
            bus.Add(first);
            bus.Add(nested);
            bus.Add(second);

            // The send goes over the receivers as they were when it began; the nested send is
            // delivered at once.
            bus.SendMessage(new LoudPing());
            Assert.Equal(new[] { "first", "nested", "second" }, log);

            log.Clear();
            bus.SendMessage(new Ping());
            // On the next send, second is gone and late, added last, comes after first.
            Assert.Equal(new[] { "first", "late" }, log);
        }

        [Fact]
        public void InjectionTakesTheNearestBindingOfExactlyThePropertyType()
        {
            var rootBus = new MessageBus();
            var nearBus = new MessageBus();
            var rootNote = new Ping();
            var root = new GameObject("root");
            var rootContext = root.AddComponent<Context>();
            rootContext.Bind(rootBus);
            // The explicit type argument binds rootNote under Message. Without it, the binding
            // would be under Ping.
            rootContext.Bind<Message>(rootNote);

            var near = Child(root, "near");
            var nearContext = near.AddComponent<Context>();
            nearContext.Bind(nearBus);
            nearContext.Bind(new LoudPing());

            // Two levels below near, with no context at middle, so the lookup must go past middle
            // to reach nearContext.
            var deep = Child(Child(near, "middle"), "deep").AddComponent<Injected>();
            deep.Label = "kept";
            var side = Child(root, "side").AddComponent<Injected>();

            Loader.StartPrefab(root);

            Assert.Same(nearBus, deep.Bus);
            Assert.Same(rootBus, side.Bus);
            // A LoudPing is bound under its own type, so the Message property looks further up.
            Assert.Same(rootNote, deep.Note);
            Assert.Equal("kept", deep.Label);
        }

        [Fact]
        public void StartPrefabRunsBindingsInjectionSetupAndBeginTopDownOnce()
        {
            var log = new List<string>();
            var root = Hierarchy(log);

            Loader.StartPrefab(root);

            // Every MapBindings runs first, over the whole hierarchy. Then come the Setups,
            // top-down, each context before its own behaviours, and then the Begins.
            Assert.Equal(new[]
            {
                "map root", "map child",
                "setup root", "setup added with bus", "setup child", "setup behaviour with bus",
                "begin root", "begin child"
            }, log);

            // Starting the root again, starting the child on its own, and a further frame must add
            // no entries: the count stays at the 8 above.
            Loader.StartPrefab(root);
            Loader.StartPrefab(root.transform.GetChild(0).gameObject);
            Host.Frame(Game.FrameTime);
            Assert.Equal(8, log.Count);
        }

        [Fact]
        public void ContextThatNothingStartedStartsItsHierarchyOnUnityStart()
        {
            var log = new List<string>();
            Hierarchy(log);

            // Nothing calls StartPrefab here. The passes come only from frames and must match the
            // StartPrefab order exactly, with nothing repeated.
            Host.Frame(Game.FrameTime);
            Host.Frame(Game.FrameTime);

            Assert.Equal(new[]
            {
                "map root", "map child",
                "setup root", "setup added with bus", "setup child", "setup behaviour with bus",
                "begin root", "begin child"
            }, log);
        }

        [Fact]
        public void RoutinesRunNestedAndAreSteppedAtMostOnceAFrame()
        {
            var coroutines = new GameObject("routines").AddComponent<Coroutines>();
            var log = new List<string>();
            int[] counted = { 0 };

            IEnumerator Inner()
            {
                log.Add("inner 1");
                yield return null;
                log.Add("inner 2");
            }

            IEnumerator Outer()
            {
                log.Add("outer 1");
                yield return Inner();
                log.Add("outer 2");
            }

            IEnumerator Count()
            {
                while (true)
                {
                    counted[0]++;
                    yield return null;
                }
            }

            IRoutine shared = null;

            IEnumerator WaitFor()
            {
                yield return shared;
                log.Add("waited");
            }

            // Frame 1 logs "outer 1" and then starts Inner in the same frame, logging "inner 1".
            // Frame 2 finishes Inner and resumes Outer, which ends.
            var outer = coroutines.Add(Outer());
            Host.Frame(Game.FrameTime);
            Assert.Equal(new[] { "outer 1", "inner 1" }, log);
            Host.Frame(Game.FrameTime);
            Assert.Equal(new[] { "outer 1", "inner 1", "inner 2", "outer 2" }, log);
            Assert.True(outer.Done);

            // Yielded by one routine and run by Coroutines too, it still steps once a frame.
            log.Clear();
            var waiter = coroutines.Add(WaitFor());
            // shared is assigned after waiter is added. WaitFor only reads shared when first
            // stepped, during the next Host.Frame, so it sees this routine and not null.
            shared = coroutines.Add(Count());
            for (int i = 0; i < 5; i++)
            {
                Host.Frame(Game.FrameTime);
            }
            // Count is stepped by Coroutines and also waited on by waiter, yet it runs once per
            // frame: five frames give 5.
            Assert.Equal(5, counted[0]);
            Assert.False(waiter.Done);

            // After Kill, Count is not stepped again. It reports Done, and within the two frames
            // waiter resumes, logs "waited" and finishes.
            shared.Kill();
            Host.Frame(Game.FrameTime);
            Host.Frame(Game.FrameTime);
            Assert.Equal(5, counted[0]);
            Assert.True(shared.Done);
            Assert.Equal(new[] { "waited" }, log);
            Assert.True(waiter.Done);
        }

        [Fact]
        public void SequenceRunsRoutinesInTurnAndSplitSideBySide()
        {
            var inTurn = new List<string>();
            var sideBySide = new List<string>();
            var sequence = new WaitForSequence(new List<IRoutine> { new MethodRoutine(Steps(inTurn, "a", 2)), new MethodRoutine(Steps(inTurn, "b", 3)) });
            var split = new WaitForSplit(new List<IRoutine> { new MethodRoutine(Steps(sideBySide, "a", 2)), new MethodRoutine(Steps(sideBySide, "b", 3)) });

            // The next routine starts in the frame the one before it ends.
            Assert.Equal(6, Run(sequence));
            Assert.Equal(new[] { "a1", "a2", "b1", "b2", "b3" }, inTurn);

            // Done when the longest is done.
            Assert.Equal(4, Run(split));
            Assert.Equal(new[] { "a1", "b1", "a2", "b2", "b3" }, sideBySide);
        }

        [Fact]
        public void PrefabPoolHandsOutItsInstancesThenNull()
        {
            var prefab = new GameObject("points");
            // The prefab is registered as an asset before the pool copies it, and the pool hands
            // out copies, never the prefab itself.
            Host.MakeAsset(prefab);
            var pool = new GameObject("pool").AddComponent<PrefabPool>();
            var reset = new List<GameObject>();
            pool.Setup(new PrefabPool.Settings { prefab = prefab, size = 2, resetter = go => reset.Add(go) });

            var first = pool.Allocate();
            var second = pool.Allocate();
            Assert.NotNull(first);
            Assert.NotNull(second);
            Assert.NotSame(first, second);
            Assert.NotSame(prefab, first);
            // Both of the 2 instances are out, so a third request gets null instead of a new
            // instance.
            Assert.Null(pool.Allocate());

            pool.Reclaim(first);
            // Reclaim passes the instance to the resetter. The same instance is then the next one
            // handed out.
            Assert.Same(first, reset[reset.Count - 1]);
            Assert.Same(first, pool.Allocate());
        }
    }
}
