// Stand-in for the Unity engine: Application, Resources, Time, Input, Debug, and the small
// components Animator, Renderer, SpriteRenderer and AudioListener.
using System;
using System.IO;

namespace UnityEngine
{
    // Loads finish at once, so every operation is done.
    public class AsyncOperation
    {
        internal AsyncOperation()
        {
        }

        public bool isDone => true;
    }

    public static class Application
    {
        // Where saved data goes; the host sets it.
        public static string persistentDataPath { get; set; } = Path.GetTempPath();

        public static int targetFrameRate { get; set; } = -1;

        // Runs the builder the host registered under that name, at once.
        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            Action build;
            if (name != null && Host.scenes.TryGetValue(name, out build))
            {
                build();
            }
            else
            {
                Debug.Log("Scene '" + name + "' couldn't be loaded: it is not registered");
            }
            return new AsyncOperation();
        }

        public static void OpenURL(string url)
        {
            Console.WriteLine("[url] " + url);
        }
    }

    public static class Resources
    {
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
    }

    // Advanced by Host.Frame.
    public static class Time
    {
        public static int frameCount { get; internal set; }

        public static float time { get; internal set; }

        // The frame's time; Time.fixedDeltaTime inside FixedUpdate and the physics step.
        public static float deltaTime { get; internal set; }

        public static float fixedDeltaTime { get; set; } = 0.02f;
    }

    // Mouse button 0, as the host set it before the frame.
    public static class Input
    {
        static bool hostDown;
        static bool frameDown;
        static bool wentDown;
        static bool wentUp;

        public static Vector3 mousePosition { get; private set; }

        public static bool multiTouchEnabled { get; set; } = true;

        public static bool GetMouseButtonDown(int button) => button == 0 && wentDown;

        public static bool GetMouseButton(int button) => button == 0 && frameDown;

        public static bool GetMouseButtonUp(int button) => button == 0 && wentUp;

        internal static void Set(Vector3 position, bool down)
        {
            mousePosition = position;
            hostDown = down;
        }

        internal static void BeginFrame()
        {
            wentDown = hostDown && !frameDown;
            wentUp = !hostDown && frameDown;
            frameDown = hostDown;
        }

        internal static void Reset()
        {
            hostDown = frameDown = wentDown = wentUp = false;
            mousePosition = Vector3.zero;
        }
    }

    // Writes to the console.
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine("[log] " + message);

        public static void LogError(object message) => Console.WriteLine("[error] " + message);
    }

    // Plays nothing: the current state is whatever the host puts in state.
    public class Animator : Behaviour
    {
        public string state = "";

        // Neither changes the state.
        public void SetTrigger(string name)
        {
        }

        public void SetInteger(string name, int value)
        {
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo { name = state };
    }

    public struct AnimatorStateInfo
    {
        internal string name;

        public bool IsName(string name) => this.name == name;
    }

    public class Renderer : Component
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }

    public class AudioListener : Behaviour
    {
    }
}
