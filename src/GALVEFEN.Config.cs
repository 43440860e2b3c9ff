/*
 * Holds process-wide settings as static members: constants for caching, frame rates and
 * user-experience scoring, plus paths, service addresses and device-dependent quality levels that
 * Initialize fills in at startup. Initialize gives every directory path the same base directory
 * and then appends suffixes for the log file, panorama captures and web asset cache, while JSON
 * data and asset bundles stay at the base. FileSystemAccess builds its paths from these
 * properties. The two private development methods switch addresses and flags and, in the editor,
 * move paths into a subfolder. ApplyQuality and OverrideQualityLevelVR change quality and frame
 * rate at runtime.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App
{
    public static class Config
    {
        private static readonly ClassLogger Log = new ClassLogger(typeof(Config));

        public const int PROJECT_CACHE_TIME_SECONDS = 5 * 60; //5 Minutes
        public const int WEBASSETS_CACHE_TIME_MINUTES = 60; //60 Minutes
		public const int WEBASSETS_CACHE_TIME_MINUTES_DEV = 1; //1 Minute
        public const int SYS_UI_TARGETFRAMERATE = 30;
        public const int SYS_VR_TARGETFRAMERATE = 100; //Need to set this too high to avoid VrSDK C++ error message

        public const float QUIT_DELAY = 0.6f;

		private const int USERXP_DELTA_FOR_RATING_LIVE = 1000; //Change between live and dev!
		private const int USERXP_DELTA_FOR_RATING_DEV = 100;
		/// <summary>
		/// Picks the threshold from bIsDevelopmentConfig, which only the two development config
		/// methods set to true.
		/// </summary>
		public static int UserXP_Delta { get { return bIsDevelopmentConfig ? USERXP_DELTA_FOR_RATING_DEV : USERXP_DELTA_FOR_RATING_LIVE; } }
        public const int USERXP_DELTA_FOR_ERROR = 200;

        public const int USERXP_POS_PROJECT_VIEW_PRIVATE_PERSECOND = 2;
        public const int USERXP_POS_PROJECT_VIEW_PUBLIC_PERSECOND = 1;
        public const int USERXP_POS_PROJECT_MAX_SECONDS = 5 * 60;
        public const int USERXP_POS_PROJECT_PANO_SHARED = 50;
        public const int USERXP_NEG_CRASH = 200;
        public const int USERXP_NEG_MINORISSUE = 50;
        public const int USERXP_NEG_ISSUE_PROJECT_PRIVATE = 100;
        public const int USERXP_NEG_ISSUE_PROJECT_PUBLIC = 30;


        /* NAVIGATION / WALKTHROUGH BY USERXP */
        public static bool Report_NavView = false; //True if user reached VR View (Not used)
        public static bool Report_NavOpenProject = false; //True if user reached any project (Not used)
        public static bool Report_NavDeleteCache = false; //True if user deleted Cache
        public static bool Report_NavDemoMode = false; //True if user viewed private project
        public static bool Report_NavCapturePanorama = false; //True if user captured panorama
        public static bool Report_NavShareCapturedPanorama = false; //True if user shared panorama
		public static bool Report_NavIntroEvaluationOk = false; //True if user used demo mode more than five seconds

        public static bool Report_ProfilingProjectWalkthrough = false; //True: Constantly send positive rating

        public static bool bForceDisplayAppRatingDialog { get; set; }
        public static bool bForceDisplayAppFeedbackDialog { get; set; }

        /// <summary>
        /// Service Url (API): No ending slash!
        /// </summary>
        public static string ServiceUrl { get; private set; }
		public static string WebAssetsRootUrl { get; private set; }

		public static string DataDirectoryPath { get; private set; }
		public static string WebAssetsDirectoryPath { get; private set; }
		public static string AssetBundleDirectoryPath { get; private set; }
		public static string LogFilePath { get; private set; }
		public static string PanoramaCapturePath { get; private set; }

		public static string TestUsername { get; private set; }
		public static string TestPassword { get; private set; }

		public static string AppInfoString { get; private set; }
		/// <summary>
		/// Used in Request Header for both Url and WWW-Requests
		/// </summary>
        public static string AppVersionRequestHeaderString { get; private set; }

        public static bool bIsDevelopmentConfig { get; private set; }
		public static bool IsLiveLoggingEnabled { get; set; }
        public static bool bIsVRSupported { get; set; }
		/// <summary>
		/// Use this to quickly block all server requests
		/// </summary>
		public static bool bTestConnectionIssue { get; set; }
        /// <summary>
        /// Chooses a store link by platform. The editor check comes first, then Android, then iOS,
        /// where the form depends on the system version that PlatformInfo reports. Any other
        /// platform gets null, so callers must handle a missing link.
        /// </summary>
        public static string AppRatingUrl
        {
            get
            {
                if (Application.isEditor)
                    return "https://play.google.com/store/apps/details?id=" + AppConfig.LiveAppIdentifier;
                if (Application.platform == RuntimePlatform.Android)
                    return "market://details?id=" + AppConfig.LiveAppIdentifier;
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    // ios 7 needs the Apple ID while others need the app identifier
                    float systemVersion = PlatformInfo.GetSystemVersion();
                    if (systemVersion >= 7)
                    {
                        return "itms-apps://itunes.apple.com/app/id" + AppConfig.LiveAppAppleID;
                    }
                    return "itms-apps://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?type=Purple+Software&id=" + AppConfig.LiveAppAppleID;
                }
                return null;
            }
        }
        public static bool bIsPanoramaCapturingEnabled { get; set; }
		/// <summary>
		/// 1 for Android, 2 for iOS, 0 for unsupported platforms
		/// </summary>
	    public static int PlatformId { get; private set; }
        /// <summary>
        /// Max Log Seconds: Debug(20), Non-Debug(4)
        /// </summary>
	    public static int MaxLogFramesCount { get; private set; }

        public static int QualityLevel_Menu { get; private set; }
        public static int QualityLevel_VR { get; private set; }
        public static int QualityLevel_Capture { get; private set; }
        public static int QualityLevel_Panorama { get; private set; }


        /// <summary>
        /// Must run before any file access, since all directory properties are only assigned here;
        /// ServiceUrl comes from the argument.
        /// </summary>
        public static void Initialize(string serviceUrl)
        {
            ServiceUrl = serviceUrl;
            WebAssetsRootUrl = "https://webassets-live.example/webassets/";
            // The chained assignment gives all five paths the same base. The suffixes at the end
            // of this method then split off the log file, panorama folder and asset cache.
            WebAssetsDirectoryPath = PanoramaCapturePath = LogFilePath = AssetBundleDirectoryPath = DataDirectoryPath = GetDataDirectoryPath();

            if (Debug.isDebugBuild)
                AppInfoString = "DEVELOPMENT BUILD - " + Version.DevVersionString;
            else
                AppInfoString = Version.LiveVersionString;

            MaxLogFramesCount = Debug.isDebugBuild ? 20 : 4;
            // VR is treated as available on any device with a gyroscope, and always in the editor.
            bIsVRSupported = SystemInfo.supportsGyroscope || Application.isEditor;
            bIsPanoramaCapturingEnabled = true;

            PlatformId = PlatformInfo.GetSupportedPlatformId();
            AudioListener.pause = true;
            AudioListener.volume = 0;

            QualityLevel_Menu = 0;
            // Devices with compute shaders, and every iPhone player, get the higher levels: 3
            // instead of 2 for VR and 8 instead of 7 for capture. These numbers index the
            // project's QualitySettings list, so they must match its defined levels.
            QualityLevel_VR = (SystemInfo.supportsComputeShaders || Application.platform == RuntimePlatform.IPhonePlayer) ? 3 : 2;
            QualityLevel_Capture = (SystemInfo.supportsComputeShaders || Application.platform == RuntimePlatform.IPhonePlayer) ? 8 : 7;
            QualityLevel_Panorama = 9;

            // Joins the version code with the numeric RuntimePlatform value; a code of 12 on
            // Android gives "12-11".
            AppVersionRequestHeaderString = string.Format("{0}-{1}",Version.Code, (int)Application.platform);

            // These suffixes must follow the shared assignment above. For example, in the editor
            // the log becomes the working directory plus "/TestCache/log.txt", while
            // DataDirectoryPath keeps the bare base.
            LogFilePath += "log.txt";
            PanoramaCapturePath += "CapturedPanoramas/";
            WebAssetsDirectoryPath += "AssetCache/";
        }

        public static void LogConfigInfo()
        {
            Log.Info("App Info: V{0} - U{1} - [{2}]\n - Service: {3}\n - DataPath: {4}\n - AssetBundlePath: {5}",Version.DevVersionString, Application.unityVersion, 
				bIsDevelopmentConfig ? "DEVELOPMENT CONFIG" : "Release Config", 
                ServiceUrl, DataDirectoryPath, AssetBundleDirectoryPath);
            Log.Info("Device Info:\n - Platform: {0}\n - Model: {1}\n - OS: {2}\n - ComputeShader: {3}\n - Gyro: {4}", 
                Application.platform, SystemInfo.deviceModel, SystemInfo.operatingSystem, SystemInfo.supportsComputeShaders, SystemInfo.supportsGyroscope);
        }

        private static void ApplyDevelopmentServerConfig()
        {
            // A sleep timeout of -1 keeps the screen from dimming. Setting bIsDevelopmentConfig
            // switches UserXP_Delta to the dev threshold, and in the editor the paths move into a
            // subfolder so development files stay apart from the others.
            Screen.sleepTimeout = -1;
            bIsDevelopmentConfig = true;
            ServiceUrl = "https://service-dev.example";
            WebAssetsRootUrl = "https://webassets-dev.example/webassets/";

            TestUsername = "test.user@test.example";
            TestPassword = "<TEST_PASSWORD>";
            AppInfoString = string.Format("DEVELOPMENT CONFIG ({0} Build) - {1} - V{2} (U{3})",
                Debug.isDebugBuild ? "Debug" : "Release", 
                ServiceUrl, 
				Version.DevVersionString, Application.unityVersion);

            if (Application.isEditor)
                CreateTestCacheStructure("_dev/");
        }
        /// <summary>
        /// Same as the server variant, except that the service points to a local host and the
        /// editor subfolder differs.
        /// </summary>
        private static void ApplyDevelopmentLocalConfig()
        {
            Screen.sleepTimeout = -1;
            bIsDevelopmentConfig = true;
            ServiceUrl = "http://localhost:58405";
            WebAssetsRootUrl = "https://webassets-dev.example/webassets/";

            TestUsername = "test.user@test.example";
            TestPassword = "<TEST_PASSWORD>";
            AppInfoString = string.Format("DEVELOPMENT CONFIG ({0} Build) - {1} - V{2} (U{3})",
                Debug.isDebugBuild ? "Debug" : "Release",
                ServiceUrl,
                Version.DevVersionString, Application.unityVersion);

            if (Application.isEditor)
                CreateTestCacheStructure("_local/");
        }

        public static void ApplyQuality(int qualityLevel)
        {
            // The level is switched only when it differs, with expensive changes applied (second
            // argument true). The frame rate is set on every call: 30 for the menu level and 100
            // for any other level.
            if (QualitySettings.GetQualityLevel() != qualityLevel)
            {
                QualitySettings.SetQualityLevel(qualityLevel, true);
                Log.Info("Quality set: " + qualityLevel);
            }

            Application.targetFrameRate = qualityLevel == QualityLevel_Menu ? SYS_UI_TARGETFRAMERATE : SYS_VR_TARGETFRAMERATE;
        }

        /// <summary>
        /// Clamps the value into 1 to 6 before it replaces the level chosen in Initialize, so 9
        /// becomes 6 and 0 becomes 1.
        /// </summary>
        public static void OverrideQualityLevelVR(int qualityLevel)
        {
            //Plausibility:
            if (qualityLevel > 6)
                qualityLevel = 6;
            else if (qualityLevel < 1)
                qualityLevel = 1;
            Log.Info("QualityLevel_VR overriden: "+qualityLevel);
            QualityLevel_VR = qualityLevel;
        }

        /// <summary>
        /// Appends subDirectory to the data, log, asset bundle and web asset paths, but not to the
        /// panorama path, and creates each of them as a directory if it is absent.
        /// </summary>
        private static void CreateTestCacheStructure(string subDirectory)
        {
            DataDirectoryPath += subDirectory;
            LogFilePath += subDirectory;
            AssetBundleDirectoryPath += subDirectory;
            WebAssetsDirectoryPath += subDirectory;

            if (!System.IO.Directory.Exists(DataDirectoryPath))
                System.IO.Directory.CreateDirectory(DataDirectoryPath);
            if (!System.IO.Directory.Exists(LogFilePath))
                System.IO.Directory.CreateDirectory(LogFilePath);
            if (!System.IO.Directory.Exists(AssetBundleDirectoryPath))
                System.IO.Directory.CreateDirectory(AssetBundleDirectoryPath);
            if (!System.IO.Directory.Exists(WebAssetsDirectoryPath))
                System.IO.Directory.CreateDirectory(WebAssetsDirectoryPath);
        }

		private static string GetDataDirectoryPath()
		{
			if (Application.isEditor)
				return (System.Environment.CurrentDirectory + "/TestCache/").Replace("\\", "/");
			else if (Application.isMobilePlatform || Application.isConsolePlatform)
				return Application.persistentDataPath + "/";
			else
				return "file://" + Application.dataPath + "/";
		}

		/// <summary>
		/// Follows the same three-way platform split and trailing slash as GetDataDirectoryPath,
		/// using the streaming assets folder.
		/// </summary>
		private static string GetStreamingAssetsPath()
		{
			if (Application.isEditor)
				return (System.Environment.CurrentDirectory + "/TestCache/StreamingAssets/").Replace("\\", "/");
			else if (Application.isMobilePlatform || Application.isConsolePlatform)
				return Application.streamingAssetsPath + "/";
			else
				return "file://" + Application.streamingAssetsPath + "/";
		}

        public static string ProjectIdString(int projectId)
        {
            // Zero-pads to six digits, so 42 gives "000042"; ids of zero or below give null.
            return projectId > 0? string.Format("{0:D6}", projectId) : null;
        }

		public static string AssetBundleFileName(int projectId, int version, int platformId)
		{
			// Example: project 42, version 3, platform 1 gives "000042-03-01.galvefen"; longer
			// numbers are not cut down.
			return string.Format("{0:D6}-{1:D2}-{2:D2}.galvefen", projectId, version, platformId);
		}

        /// <summary>
        /// Uses the same padding as AssetBundleFileName without the platform or extension, so
        /// project 42 version 3 gives "000042-03".
        /// </summary>
        public static string InformalProjectIdAndVersionString(int projectId, int version)
        {
            return string.Format("{0:D6}-{1:D2}", projectId, version);
        }
    }
}
