/*
 * Startup scene controller. Awake runs the global Startup configuration. Start logs the config,
 * applies menu quality, turns on Branch debug when fresh installs are simulated, and starts a
 * delayed startup coroutine. On iPhone, the coroutine waits a second and forces landscape if
 * needed. It then handles an earlier crash, starts the Branch session outside the editor, and
 * launches the default UI unless a deeplink has already done so. Finally it hides the
 * initialization screen and enables back navigation. The Branch callback turns a deeplink into
 * company and project ids and launches the UI with them.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.Utilities;
using System.Collections;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Scenes
{
    public class _Process : MonoBehaviour
    {
        #region SERIALIZED

        [SerializeField]
        private GameObject InitializationScreen;

        #endregion SERIALIZED

        private readonly ClassLogger Log = new ClassLogger(typeof(_Process));

        /// <summary>
        /// Set at the end of DelaydStartup; until then the Escape key is ignored.
        /// </summary>
        private bool bInitialized;
        /// <summary>
        /// Set by BranchCallback, so the default launch is skipped when a deeplink arrives before
        /// the check in DelaydStartup.
        /// </summary>
        private bool bInitializedByDeeplink;

        #region AWAKE / START / UPDATE

        public void Awake()
        {
            Startup.Initialize();
        }

        private void Start()
        {
            Config.LogConfigInfo();

            Config.ApplyQuality(Config.QualityLevel_Menu);

            if (BranchData.Instance.simulateFreshInstalls)
            {
                Branch.setDebug();
            }

            StartCoroutine(DelaydStartup());
        }

        private IEnumerator DelaydStartup()
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                yield return new WaitForSeconds(1f);

                if (!Application.isEditor && Screen.orientation != ScreenOrientation.LandscapeLeft)
                {
                    Log.Warning("Initial ScreenOrientation: " + Screen.orientation.ToString());

                    yield return ForceAndFixLandscape();
                }
            }

            // One frame passes on every platform before startup continues.
            yield return null;

            AppManager.Instance.HandleCrash();

            if (!Application.isEditor)
            {
                Branch.initSession(BranchCallback);
            }

            if (!bInitializedByDeeplink)
            {
                UIController.Instance.Launch();
            }

            InitializationScreen.SetActive(false);

            bInitialized = true;
        }

        private IEnumerator ForceAndFixLandscape()
        {
            ScreenOrientation prev = ScreenOrientation.Portrait;

            // Three toggles starting from Portrait request LandscapeLeft, Portrait and then
            // LandscapeLeft. Each waits until the reported orientation changes and then half a
            // second more, so the last request is LandscapeLeft.
            for (int i = 0; i < 3; i++)
            {
                // Android fix: Swapping the orientation quickly will force right landscape.
                Screen.orientation = prev == ScreenOrientation.Portrait ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;

                yield return new WaitWhile(() => prev == Screen.orientation);

                prev = Screen.orientation;

                yield return new WaitForSeconds(0.5f);
            }
        }

        private void Update()
        {
            if (bInitialized)
            {
                // Escape also maps to the Android back button, and it drives UI back navigation
                // only after startup has finished.
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    UIController.Instance.NavigateBack();
                }
            }
        }

        #endregion AWAKE / START / UPDATE

        #region DEEPLINK HANDLING

        private void BranchCallback(BranchUniversalObject buo, BranchLinkProperties linkProps, string error)
        {
            if (error != null)
            {
                Log.Error("Deeplink Error: " + error);
            }
            else
            {
                // Only links that carry control parameters are treated as deeplinks; others launch
                // nothing from here.
                if (linkProps.controlParams.Count > 0)
                {
                    // The company id comes from a /C<digits> segment of the referring link, or
                    // else from the cid metadata. The project id comes from a project-<n>
                    // canonical identifier, or else from pid. An id that is still 0 is passed to
                    // Launch unchanged.
                    int comapnyId = GetCompanyIdByUrl(buo);

                    if (comapnyId <= 0)
                    {
                        comapnyId = GetIdByUrlParameter(buo, "cid");
                    }

                    int projectId = GetProjectIdByCanonicalIdentifier(buo);

                    if (projectId <= 0)
                    {
                        projectId = GetIdByUrlParameter(buo, "pid");
                    }

                    bInitializedByDeeplink = true;

                    UIController.Instance.Launch(comapnyId, projectId);
                }
            }
        }

        private int GetIdByUrlParameter(BranchUniversalObject buo, string paramName)
        {
            int result = 0;

            // A missing key or a non-numeric value leaves 0, which the caller treats as not found.
            if (buo.metadata.GetCustomMetadata().ContainsKey(paramName))
            {
                int.TryParse(buo.metadata.GetCustomMetadata()[paramName], out result);
            }

            return result;
        }

        private int GetCompanyIdByUrl(BranchUniversalObject buo)
        {
            int result = 0;

            string url = null;

            string key = "~referring_link";

            if (buo.metadata.GetCustomMetadata().ContainsKey(key))
            {
                url = buo.metadata.GetCustomMetadata()[key];
            }

            if (!string.IsNullOrEmpty(url))
            {
                // Matches "/C" followed by digits, case-insensitive. For ".../C42/..." this gives
                // 42. A "/C" with no digits is passed over; none with digits leaves 0.
                Match m = Regex.Match(url, @"/C([0-9]+)[\?/]?", RegexOptions.IgnoreCase);

                if (m.Success)
                {
                    int.TryParse(m.Groups[1].Value, out result);
                }
            }

            return result;
        }

        private int GetProjectIdByCanonicalIdentifier(BranchUniversalObject buo)
        {
            int result = 0;

            string identifier = buo.canonicalIdentifier;

            Log.Info("Launching content: " + identifier);

            // Example: project-15
            if (!string.IsNullOrEmpty(identifier))
            {
                string[] split = identifier.Split('-');

                // Exactly two parts are required, so project-15 gives 15, while project-15-2 or a
                // bare number gives 0; the prefix check ignores case.
                if (split.Length == 2 && split[0].ToLower() == "project")
                {
                    int.TryParse(split[1], out result);
                }
            }

            return result;
        }

        #endregion DEEPLINK HANDLING
    }
}
