using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using Play;

// The stand-in's world is static: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DragonPop.Tests
{
    /// <summary>
    /// Each test starts from an empty world, with its own data folder and the console captured.
    /// </summary>
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "dragonpop-tests", Guid.NewGuid().ToString("N"));
        readonly StringWriter console = new StringWriter();
        readonly TextWriter stdout = Console.Out;

        protected GameTest()
        {
            Directory.CreateDirectory(DataPath);
            Console.SetOut(console);
            Host.Reset();
            StoreBilling.Reset();
            Application.persistentDataPath = DataPath;
        }

        public void Dispose()
        {
            Console.SetOut(stdout);
            Directory.Delete(DataPath, true);
        }

        /// <summary>
        /// What the stand-ins wrote to the console so far.
        /// </summary>
        protected string Output
        {
            get { return console.ToString(); }
        }

        protected Game Start(string scene = null, int seed = 0)
        {
            return new Game(DataPath, seed, scene);
        }

        /// <summary>
        /// Runs frames until the condition holds, or fails after the given seconds.
        /// </summary>
        protected static void RunUntil(Game game, Func<bool> condition, float seconds = 10f)
        {
            for (float time = 0f; !condition(); time += Game.FrameTime)
            {
                Assert.True(time < seconds, "timed out");
                game.Run(Game.FrameTime);
            }
        }

        /// <summary>
        /// The first live component of that type in the scene.
        /// </summary>
        protected static T Find<T>() where T : UnityEngine.Object
        {
            return UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault();
        }
    }
}
