// Stand-in for Unity's Application, SystemInfo, Screen and AudioListener: the app runs as on an Android phone.
using System;
using System.IO;
using System.Net.NetworkInformation;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        IPhonePlayer = 8,
        Android = 11,
        WebGLPlayer = 17
    }

    public enum NetworkReachability
    {
        NotReachable = 0,
        ReachableViaLocalAreaNetwork = 2
    }

    public static partial class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceivedThreaded;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceivedThreaded?.Invoke(condition, stackTrace, type);
        }

        /// <summary>
        /// Fixed to Android here, unlike Unity, which reports the platform the player runs on.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        public static bool isEditor { get { return false; } }
        public static bool isMobilePlatform { get { return true; } }
        public static bool isConsolePlatform { get { return false; } }
        public static string unityVersion { get { return "2019.4.40f1"; } }

        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                Directory.CreateDirectory(Engine.PersistentDataPath);
                return Engine.PersistentDataPath;
            }
        }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        /// <summary>The machine's network state; the setting STANDIN_OFFLINE=1 plays a device without network.</summary>
        public static NetworkReachability internetReachability
        {
            get
            {
                // Never gives ReachableViaCarrierDataNetwork, which Unity reports when a device is
                // on mobile data.
                bool online = !Engine.Offline && NetworkInterface.GetIsNetworkAvailable();
                return online ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
            }
        }

        public static void OpenURL(string url)
        {
            // Only prints the link, unlike Unity, which opens it in the system's browser.
            Console.WriteLine("[OpenURL] " + url);
        }

        public static void Quit() { Engine.QuitRequested = true; }
    }

    public enum BatteryStatus
    {
        Unknown = 0,
        Discharging = 2
    }

    public static class SystemInfo
    {
        /// <summary>
        /// Every value here except batteryLevel is fixed, unlike Unity, which reads them from the
        /// device.
        /// </summary>
        public static string deviceModel { get { return "Android Phone"; } }
        public static string operatingSystem { get { return "Android OS 10 / API-29"; } }
        public static bool supportsGyroscope { get { return true; } }
        public static bool supportsComputeShaders { get { return true; } }
        public static float batteryLevel { get { return Engine.BatteryLevel; } }
        public static BatteryStatus batteryStatus { get { return BatteryStatus.Discharging; } }
    }

    public enum ScreenOrientation
    {
        Portrait = 1,
        LandscapeLeft = 3
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }
}
