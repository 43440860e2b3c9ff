/*
 * Maps Unity's runtime platform to a display name and to a numeric id from the Platform enum, and
 * names the asset bundle output folder. The public methods read Application.platform and pass it
 * to private switches.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.Utilities
{
    public class PlatformInfo
    {
        public const string AssetBundlesOutputPath = "AssetBundles";

        public static string GetPlatformName()
        {
            return GetPlatformName(Application.platform);
        }

        public static int GetSupportedPlatformId()
        {
            return GetSupportedPlatformId(Application.platform);
        }

        /// <summary>
        /// Returns null for any platform not listed, the editor included.
        /// </summary>
        private static string GetPlatformName(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return "Android";
                case RuntimePlatform.IPhonePlayer:
                    return "iOS";
                case RuntimePlatform.WebGLPlayer:
                    return "WebGL";
                case RuntimePlatform.WindowsPlayer:
                    return "Windows";
                case RuntimePlatform.OSXPlayer:
                    return "OSX";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only Android and iPhone players map to supported ids; every other runtime, WebGL and
        /// desktop included, gets Platform.Unknown.
        /// </summary>
        private static int GetSupportedPlatformId(RuntimePlatform platform)
        {
            switch (platform)
            {
                case RuntimePlatform.Android:
                    return (int)Platform.Android;
                case RuntimePlatform.IPhonePlayer:
                    return (int)Platform.Ios;
                default:
                    return (int)Platform.Unknown;
            }
        }

        public static float GetSystemVersion()
        {
            float deviceVersion = 0.0f;

            if (Application.isEditor)
            {
                return 0;
            }

            return deviceVersion;
        }
    }
}
