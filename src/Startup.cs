/*
 * Applies startup configuration in a fixed order: it turns live logging on, initializes Config
 * with the service base address, switches on the listed navigation and profiling report flags, and
 * then initializes the string table. _Process.Awake calls it.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App
{
    public static class Startup
    {
        public static void Initialize()
        {
            // Default Env
            Config.IsLiveLoggingEnabled = true;

            // Config is initialized before any flags are set, and the string table is initialized
            // last.
            Config.Initialize("https://svc-v0.vrviewer.example");

            // Event tracking configuration
            // event tracking for navigation events
            Config.Report_NavView = true;
            Config.Report_NavOpenProject = true;
            Config.Report_NavDeleteCache = true;
            Config.Report_NavDemoMode = true;
            Config.Report_NavCapturePanorama = true;
            Config.Report_NavShareCapturedPanorama = true;
            Config.Report_NavIntroEvaluationOk = true;

            // profiling events
            Config.Report_ProfilingProjectWalkthrough = true;

            DataAccess.StringTable.Initialize();
        }
    }
}
