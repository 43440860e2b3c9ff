/*
 * System menu view. Start shows the developer entries only to development configs or admin users
 * and offers the launch test menu only in the editor. It also fills the detailed build info line,
 * picks the login or logout caption from the session state, and refreshes every toggle caption.
 * The click handlers either flip a flag in Config or AppManager and then refresh that button's
 * caption, or hand off to Controller or DataManager. Each caption reads the flag's current value,
 * so its Update method has to run after the flag changes.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_AppSystemMenu: ViewBase
    {        
        [SerializeField]
        private GameObject btnForceException;
        [SerializeField]
        private GameObject btnForceCrash;
        [SerializeField]
        private GameObject btnToggleDebugView;
        [SerializeField]
        private GameObject btnTestAppUpdate;
        [SerializeField]
        private GameObject btnTestToggleVRSupport;
        [SerializeField]
        private GameObject btnToggleSafetyInfo;
        [SerializeField]
        private GameObject btnToggleTestSimulateConnectionIssue;
        [SerializeField]
        private GameObject btnToggleCapturePanoramaFeature;
        [SerializeField]
        private GameObject btnShowLaunchTestMenu;

        [SerializeField]
        private Text lblToggleTestSimulateConnectionIssue;
        [SerializeField]
        private Text lblSwitchVRQualityButton;
        [SerializeField]
        private Text lblToggleSafetyInfo;
        [SerializeField]
        private Text lblToggleVRSupport;
        [SerializeField]
        private Text lblToggleCapturePanoramaFeature;
        [SerializeField]
        private Text lblLoginLogout;
        [SerializeField]
        private Text lblFullAppInfo;

        protected override void Start()
        {
            base.Start();
            
            // A development config shows the developer entries even to users who are not admins.
            var bIsAdmin = Config.bIsDevelopmentConfig || DataManager.Instance.UserIsAdmin;

            // hide dev only menu entries
            btnForceException.SetActive(bIsAdmin);
            btnForceCrash.SetActive(bIsAdmin);
            btnToggleDebugView.SetActive(bIsAdmin);
            btnTestAppUpdate.SetActive(bIsAdmin);
            btnToggleTestSimulateConnectionIssue.SetActive(bIsAdmin);
            btnToggleSafetyInfo.SetActive(bIsAdmin);
            btnTestToggleVRSupport.SetActive(bIsAdmin);
            lblFullAppInfo.gameObject.SetActive(bIsAdmin);
            btnToggleCapturePanoramaFeature.gameObject.SetActive(bIsAdmin);

            // Depends only on running in the editor, not on admin rights.
            btnShowLaunchTestMenu.SetActive(Application.isEditor);

            if (bIsAdmin)
            {
                // Lists the config (DEV/LIVE), the build type (Debug/Release), the service URL,
                // the dev version string and the Unity version.
                lblFullAppInfo.text = string.Format("{0} CONFIG ({1} Build) - {2} - V{3} (U{4})",
                    (Config.bIsDevelopmentConfig ? "DEV" : "LIVE"),
                    (Debug.isDebugBuild ? "Debug" : "Release"),
                    Config.ServiceUrl,
                    Version.DevVersionString,
                    Application.unityVersion
                    );
            }
            bool hasSession = DataManager.Instance.IsSessionAvailable;
            // Chosen once at Start; the click handler re-checks the session, so the action always
            // matches the state at click time.
            lblLoginLogout.text = hasSession ? "Logout" : "Login";

            UpdateToggleTestConnectionIssueButtonText();
            UpdateVRQualityButtonText();
            UpdateToggleSafetyInfoButtonText();
            UpdateToggleVRSupportButtonText();
            UpdateToggleCapturePanoramaFeatureText();
        }
             
        public void btnClearCache_Clicked()
        {
            Controller.LogoutAndDeleteCache();
        }

        public void btnDemoMode_Clicked()
        {
            Controller.NavigateBack(); // Close system menu          
            Controller.EnableDemoMode(); // Continue demo mode
        }

        public void btnForceException_Clicked()
        {
            // Throws straight out of the click handler; nothing in this view catches it.
            throw new Exception("Test-Exception by AppSystemMenu");
        }

        public void btnForceCrash_Clicked()
        {
            AppManager.Instance._FORCE_CRASH();
        }

        public void btnToggleDebugView_Clicked()
        {
            Controller.IsDebugViewVisible = !Controller.IsDebugViewVisible;
        }

        public void btnTestAppUpdate_Clicked()
        {
            DataManager.Instance.TestAppVersionError();
            Controller.CloseSystemView();
        }

        public void btnTestConnectionIssue_Clicked()
        {
            Config.bTestConnectionIssue = !Config.bTestConnectionIssue;
            UpdateToggleTestConnectionIssueButtonText();
        }
        
        private void UpdateToggleTestConnectionIssueButtonText()
        {
            // Each toggle caption names the action the next click will perform, so it shows the
            // opposite of the current flag.
            lblToggleTestSimulateConnectionIssue.text = Config.bTestConnectionIssue ? "TEST: Internet-Probleme deaktivieren" : "TEST: Internet-Probleme aktivieren";
        }
        
        public void btnSwitchVRQuality_Clicked()
        {
            // Steps through quality levels 0 to 6 and wraps: level 6 becomes (6 + 1) % 7 = 0.
            Config.OverrideQualityLevelVR((Config.QualityLevel_VR + 1) % 7);
            UpdateVRQualityButtonText();
        }

        private void UpdateVRQualityButtonText()
        {
            lblSwitchVRQualityButton.text = "VR Qualität: " + Config.QualityLevel_VR.ToString();
        }

        public void btnToggleSafetyInfo_Clicked()
        {
            AppManager.Instance.SafetyInfoConfirmed = !AppManager.Instance.SafetyInfoConfirmed;
            UpdateToggleSafetyInfoButtonText();
        }

        private void UpdateToggleSafetyInfoButtonText()
        {
            lblToggleSafetyInfo.text = AppManager.Instance.SafetyInfoConfirmed ? "Sicherheitshinweise aktivieren" : "Sicherheitshinweise deaktivieren";
        }

        public void btnToggleVRSupport_Clicked()
        {
            Config.bIsVRSupported = !Config.bIsVRSupported;
            UpdateToggleVRSupportButtonText();
        }

        private void UpdateToggleVRSupportButtonText()
        {
            lblToggleVRSupport.text = Config.bIsVRSupported ? "VR-Support deaktivieren" : "VR-Support aktivieren";
        }

        public void btnUpdateProjects_Clicked()
        {
            Controller.CloseSystemView();
            // The system view closes before the project update starts.
            DataManager.Instance.UpdateProjects(true);
        }

        public void btnToggleCapturePanoramaFeature_Clicked()
        {
            Config.bIsPanoramaCapturingEnabled = !Config.bIsPanoramaCapturingEnabled;
            // Returns to the main view right after the flag flips; the caption is refreshed
            // afterwards.
            Controller.ShowMain();
            UpdateToggleCapturePanoramaFeatureText();
        }

        private void UpdateToggleCapturePanoramaFeatureText()
        {
            lblToggleCapturePanoramaFeature.text = Config.bIsPanoramaCapturingEnabled ? "Panorama capturing deaktivieren" : "Panorama capturing aktivieren";
        }

        public void btnDisplayAppRatingDialog_Clicked()
        {
            // Only sets the flag and opens the main view; nothing in this view resets the flag.
            Config.bForceDisplayAppRatingDialog = true;
            Controller.ShowMain();
        }

        public void btnLoginLogout_Clicked()
        {
            Controller.CloseSystemView();
            // The session is re-read here rather than taken from the caption set in Start.
            if (DataManager.Instance.IsSessionAvailable)
            {
                Controller.Logout();
            }
            else
            {
                Controller.ShowLogin();
            }
        }

        public void btnFeedback_Clicked()
        {
            Controller.CloseSystemView();
            Controller.ShowFeedback();
        }

        public void btnShowLaunchTestMenu_Clicked()
        {            
            Controller.ShowLaunchTestMenuMenu();
        }

        public void btnQuit_Clicked()
        {
            Controller.Quit();
        }
    }
}
