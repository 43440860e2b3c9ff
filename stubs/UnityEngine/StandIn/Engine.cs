// Stand-in for the Unity engine: the part of the player loop that the host drives (frames, input,
// pending work, the host's settings). Not a Unity API; host/ and the other stand-ins call it.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        /// <summary>Seconds of game time a frame takes.</summary>
        public static float FrameStep = 1f / 30f;

        /// <summary>Application.persistentDataPath; the host sets it from its option.</summary>
        public static string PersistentDataPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "galvefen-data");

        /// <summary>Folder that Resources.Load reads (src/Resources copied next to the app).</summary>
        public static string ResourcesPath = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");

        /// <summary>
        /// Components a prefab placeholder must carry, by "DeclaringTypeName.fieldName" (or "OwnerTypeName.fieldName"
        /// where subclasses differ), e.g. "View_Projects.projectListItem" -> TouchProjectListItem; by a component's
        /// type name for the object it is on; "key/Name" adds a child of that name. The host fills it.
        /// </summary>
        public static readonly Dictionary<string, Type[]> PrefabComponents = new Dictionary<string, Type[]>();

        /// <summary>
        /// Resources an asset field of a prefab carries, by "DeclaringTypeName.fieldName"
        /// (e.g. "View_GDPRInfo.textAsset" -> "GDPRInfo"; an array field takes a comma-separated list). The host fills it.
        /// </summary>
        public static readonly Dictionary<string, string> PrefabAssets = new Dictionary<string, string>();

        /// <summary>
        /// Fields ("DeclaringTypeName.fieldName") that a prefab points at an object another component of it
        /// already holds (e.g. a pager's ScrollRect.content); the function gets the field's owner. The host fills it.
        /// </summary>
        public static readonly Dictionary<string, Func<Component, object>> PrefabLinks = new Dictionary<string, Func<Component, object>>();

        /// <summary>
        /// Listeners a prefab wires to its events, by the type name of the component whose placeholders
        /// they join (e.g. a pager's page-changed event calls the view's handler); run once those are
        /// filled. The host fills it.
        /// </summary>
        public static readonly Dictionary<string, Action<Component>> PrefabListeners = new Dictionary<string, Action<Component>>();

        /// <summary>
        /// Fields ("DeclaringTypeName.fieldName") that hold a prefab to instantiate rather than a
        /// part of the view: the placeholder stays inactive, and its clones start active.
        /// </summary>
        public static readonly HashSet<string> PrefabFields = new HashSet<string>();

        /// <summary>Name of the scene that new root objects join (SceneManager.SetActiveScene changes it).</summary>
        public static string ActiveScene = "Main";

        private static int pending;

        /// <summary>A request or async operation starts / ends (thread-safe).</summary>
        public static void BeginWork() { Interlocked.Increment(ref pending); }
        public static void EndWork() { Interlocked.Decrement(ref pending); }

        /// <summary>True while a request or async operation is in flight.</summary>
        public static bool IsBusy { get { return Volatile.Read(ref pending) > 0; } }

        /// <summary>The device has no network (setting STANDIN_OFFLINE=1; the host's network command changes it).</summary>
        public static bool Offline = Environment.GetEnvironmentVariable("STANDIN_OFFLINE") == "1";

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested;

        /// <summary>SystemInfo.batteryLevel of the simulated phone.</summary>
        public static float BatteryLevel = 0.8f;

        /// <summary>Input.mousePosition in screen pixels.</summary>
        public static Vector3 MousePosition;

        internal static double time;
        internal static double levelLoadTime;
        internal static float deltaTime;
        internal static int frameCount;
        private static readonly Stopwatch realClock = Stopwatch.StartNew();
        private static double lastFrameReal = double.NegativeInfinity;

        /// <summary>Time.timeSinceLevelLoad starts again from 0 (SceneManager calls it when a scene is loaded).</summary>
        public static void ResetLevelTime() { levelLoadTime = time; }

        /// <summary>
        /// Runs one whole frame: time, pending Starts, FixedUpdate, Update, coroutines, LateUpdate,
        /// end-of-frame coroutines, destroys. While a request is in flight a frame lasts at least FrameStep of real time.
        /// </summary>
        public static void RunFrame()
        {
            if (IsBusy)
            {
                double wait = FrameStep - (realClock.Elapsed.TotalSeconds - lastFrameReal);
                if (wait > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            lastFrameReal = realClock.Elapsed.TotalSeconds;
            frameCount++;
            deltaTime = Math.Min(FrameStep, Time.maximumDeltaTime);
            time += deltaTime;
            keysDown = keysPressed;
            keysPressed = new HashSet<string>();

            RunStarts();
            RunMessage(LifeCycle.FixedUpdate);
            RunMessage(LifeCycle.Update);
            RunCoroutines(false);
            RunMessage(LifeCycle.LateUpdate);
            RunCoroutines(true);
            RunDestroys();
            keysDown.Clear();
        }

        /// <summary>The player closes: every started behaviour gets OnApplicationQuit.</summary>
        public static void Quit()
        {
            RunMessage(LifeCycle.OnApplicationQuit);
        }

        private static HashSet<string> keysPressed = new HashSet<string>();
        private static HashSet<string> keysDown = new HashSet<string>();
        private static readonly HashSet<string> keysHeld = new HashSet<string>();

        /// <summary>A key or button ("escape", "fire1", "mouse0") is down for exactly the next frame.</summary>
        public static void PressKey(string name) { keysPressed.Add(name.ToLowerInvariant()); }

        /// <summary>A key or button is held from the next frame on (its first frame counts as a press) until released.</summary>
        public static void SetHeld(string name, bool held)
        {
            string key = name.ToLowerInvariant();
            if (held && keysHeld.Add(key))
                keysPressed.Add(key);
            else if (!held)
                keysHeld.Remove(key);
        }

        // Unity's default input axes: button "Fire1" is also mouse button 0.
        private static string Alias(string key) { return key == "fire1" ? "mouse0" : key == "mouse0" ? "fire1" : key; }

        internal static bool IsDown(string name)
        {
            string key = name.ToLowerInvariant();
            return keysDown.Contains(key) || keysDown.Contains(Alias(key));
        }

        internal static bool IsHeld(string name)
        {
            string key = name.ToLowerInvariant();
            return IsDown(key) || keysHeld.Contains(key) || keysHeld.Contains(Alias(key));
        }

        internal static bool AnyHeld { get { return keysDown.Count > 0 || keysHeld.Count > 0; } }
    }
}
