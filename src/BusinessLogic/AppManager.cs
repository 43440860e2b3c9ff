using System;
using System.Collections;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;
using UnityEngine.XR;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    /// <summary>
    /// App-wide state: quitting and crash handling, the confirmed terms and safety info, feedback,
    /// demo mode, the user-experience points that decide the rating and error-feedback rows, and VR.
    /// </summary>
    public class AppManager : ManagerBase
    {
        private const string VR_DEVICE_NAME = "cardboard";

        private readonly ClassLogger Log = new ClassLogger(typeof(AppManager));
        public static AppManager Instance { get; private set; }

        public event Action OnQuittingApp;
        public event Action OnFeedbackSent;

        public AppManager()
        {
            if (Instance != null)
            {
                throw new Exception("AppManager constructor called but Singleton is already set!");
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // A later instance, e.g. after a scene reload, can then set the singleton again.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        #region Quit and crash

        public bool IsQuitting { get; private set; }

        /// <summary>
        /// Shows the quit screen through OnQuittingApp, then quits after Config.QUIT_DELAY.
        /// </summary>
        public void Quit()
        {
            if (IsQuitting)
                return;

            IsQuitting = true;
            if (OnQuittingApp != null)
            {
                OnQuittingApp();
            }
            StartCoroutine(QuitDelayed());
        }

        private IEnumerator QuitDelayed()
        {
            yield return new WaitForSeconds(Config.QUIT_DELAY);
            Application.Quit();
        }

        /// <summary>
        /// A clean end of the app clears the running flag that HandleCrash checks.
        /// </summary>
        private void OnApplicationQuit()
        {
            SysDataStore.AppRunning = false;
        }

        /// <summary>
        /// Called at start: when the last run did not quit cleanly, its log file goes to the service
        /// (a new one is started after sending) and the crash counts as negative experience.
        /// </summary>
        public void HandleCrash()
        {
            if (SysDataStore.AppRunning)
            {
                Log.Warning("The app did not quit cleanly on its last run.");
                AddNegativeUserExperience(Config.USERXP_NEG_CRASH);
                LogFileManager.Instance.SendLogFileToServer();
            }
            SysDataStore.AppRunning = true;
        }

        public void _FORCE_CRASH()
        {
            Log.Error("Forced crash");
            UnityEngine.Diagnostics.Utils.ForceCrash(UnityEngine.Diagnostics.ForcedCrashCategory.Abort);
        }

        public void ClearLogFile()
        {
            LogFileManager.Instance.ClearLogFile();
        }

        #endregion

        #region Confirmations

        public bool IsGDPRInfoConfirmed
        {
            get { return SysDataStore.GDPRInfoConfirmed; }
            set { SysDataStore.GDPRInfoConfirmed = value; }
        }

        public bool SafetyInfoConfirmed
        {
            get { return SysDataStore.SafetyInfoConfirmed; }
            set { SysDataStore.SafetyInfoConfirmed = value; }
        }

        #endregion

        #region Feedback

        /// <summary>
        /// The unsent draft of the feedback form (kept in memory only).
        /// </summary>
        public FeedbackFormModel FeedbackFormData { get; set; }

        /// <summary>
        /// Sends the form, with the log file when attachLogFile is set, and shows the outcome.
        /// </summary>
        public void SendFeedback(FeedbackFormModel data)
        {
            byte[] logFile = null;
            if (data.attachLogFile)
            {
                LogFileManager.Instance.CloseLogFile();
                logFile = FileSystem.ReadFileBytes(Config.LogFilePath) ?? new byte[0];
                LogFileManager.Instance.StartLogFile();
            }

            IsBussyLoading = true;
            Service.SendFeedback(data, logFile,
                () =>
                {
                    IsBussyLoading = false;
                    FeedbackFormData = null;
                    SystemMessage.Show(StringTable.Str.Message_SendingFeedbackSucceeded, null, true);
                    if (OnFeedbackSent != null)
                    {
                        OnFeedbackSent();
                    }
                },
                (error, errorParams) =>
                {
                    IsBussyLoading = false;
                    Log.Error("Sending feedback failed: {0}", error);
                    SystemMessage.Show(StringTable.Str.Error_SendingFeedbackFailed, null, true);
                });
        }

        #endregion

        #region Demo mode

        public bool IsDemoModeEnabled { get; private set; }

        public void EnableDemoMode()
        {
            IsDemoModeEnabled = true;
        }

        /// <summary>
        /// Demo mode ends only with the signed-in user's password (its hash is kept in the session);
        /// without a stored password any input ends it.
        /// </summary>
        public bool DisableDemoMode(string password)
        {
            Session session = UserDataStore.IsSessionAvailable ? UserDataStore.Session : null;
            if (session != null && !string.IsNullOrEmpty(session.pw) && session.pw != PasswordHash.HashPassword(password))
            {
                return false;
            }

            IsDemoModeEnabled = false;
            return true;
        }

        #endregion

        #region User experience

        public int PositiveUserExperience { get { return SysDataStore.PositiveUserExperience; } }
        public int NegativeUserExperience { get { return SysDataStore.NegativeUserExperience; } }

        /// <summary>
        /// The points already answered by the rating or error-feedback row.
        /// </summary>
        public int PositiveUserExperienceConfirmed
        {
            get { return SysDataStore.PositiveUserExperienceConfirmed; }
            set { SysDataStore.PositiveUserExperienceConfirmed = value; }
        }

        public int NegativeUserExperienceConfirmed
        {
            get { return SysDataStore.NegativeUserExperienceConfirmed; }
            set { SysDataStore.NegativeUserExperienceConfirmed = value; }
        }

        public int AppRatingDenialCount
        {
            get { return SysDataStore.AppRatingDenialCount; }
            set { SysDataStore.AppRatingDenialCount = value; }
        }

        public void AddPositiveUserExperience(int points)
        {
            SysDataStore.PositiveUserExperience += points;
        }

        public void AddNegativeUserExperience(int points)
        {
            SysDataStore.NegativeUserExperience += points;
        }

        /// <summary>
        /// Offered once Config.UserXP_Delta new positive points have come together, or when forced.
        /// </summary>
        public bool IsAppRatingDialogEnabled
        {
            get { return Config.bForceDisplayAppRatingDialog || PositiveUserExperience - PositiveUserExperienceConfirmed >= Config.UserXP_Delta; }
        }

        /// <summary>
        /// Offered once Config.USERXP_DELTA_FOR_ERROR new negative points have come together, or
        /// when forced.
        /// </summary>
        public bool IsAppErrorFeedbackDialogEnabled
        {
            get { return Config.bForceDisplayAppFeedbackDialog || NegativeUserExperience - NegativeUserExperienceConfirmed >= Config.USERXP_DELTA_FOR_ERROR; }
        }

        #endregion

        #region VR

        public float LastVRDeviceSwitchTime { get; private set; }

        public void EnableVRDevice()
        {
            if (XRSettings.loadedDeviceName != VR_DEVICE_NAME)
            {
                LastVRDeviceSwitchTime = Time.realtimeSinceStartup;
                XRSettings.LoadDeviceByName(VR_DEVICE_NAME);
            }
        }

        public void EnableVRMode()
        {
            XRSettings.enabled = true;
        }

        public void DisableVR()
        {
            if (XRSettings.enabled || !string.IsNullOrEmpty(XRSettings.loadedDeviceName))
            {
                LastVRDeviceSwitchTime = Time.realtimeSinceStartup;
                XRSettings.enabled = false;
                XRSettings.LoadDeviceByName(string.Empty);
            }
        }

        /// <summary>
        /// With bAutoSleep false the screen stays on.
        /// </summary>
        public void UpdateSystemSleepTimeout(bool bAutoSleep)
        {
            Screen.sleepTimeout = bAutoSleep ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
        }

        #endregion
    }
}
