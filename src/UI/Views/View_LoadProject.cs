/*
 * A loading screen for the selected project. On start it checks the project, picks a help image by
 * visualization mode and theme customization, subscribes to the controller's asset bundle events
 * and calls Reload. Reload resets the UI and then either asks the controller to initialize the
 * visualization or, for an embedded scene, treats the bundle as ready at once. Progress events
 * update the status text. Readiness opens the visualization when the scene named after the project
 * id can be loaded. Every failure goes through ApplyError, and btnNext_Clicked picks a follow-up
 * by the stored error.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.Utilities;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_LoadProject : ViewBase
    {
        [SerializeField]
        private Image imgHelp;

        [SerializeField]
        private Text lblStatus;

        [SerializeField]
        private Text lblError;

        [SerializeField]
        private GameObject btnNext;

        [SerializeField]
        private GameObject btnClose;

        private ProjectModel project;
        private readonly ClassLogger Log = new ClassLogger(typeof(View_LoadProject));

        /// <summary>
        /// The last error shown, or null while loading. Reload clears it and btnNext_Clicked
        /// branches on it.
        /// </summary>
        private Str? curError = null;

        /// <summary>
        /// Keeps the negative user experience from being counted more than once per view instance,
        /// even across retries.
        /// </summary>
        private bool bNegativeExperienceApplied = false;

        public View_LoadProject()
        {
        }

        protected override void Start()
        {
            base.Start();

            this.project = DataManager.Instance.GetProject();

            // Errors found here return before any event subscription or Reload. A
            // UsedBundleVersion of 0 is reported as a bundle that was not found.
            if (this.project == null)
            {
                this.ApplyError(Str.Error_SelectedProjectIsNull);
                return;
            }

            if (this.project.UsedBundleVersion == 0)
            {
                this.ApplyError(Str.Error_ProjectAssetBundleDownloadFailed_NotFound);
                return;
            }

            this.Log.Info("Loading project {0}-{1}", new object[] { Config.ProjectIdString(this.project.id), this.project.UsedBundleVersion });


            bool bIsCustomized = PresentationManager.Instance.IsCustomized;

            // A help image is set only for the two walkthrough modes; in any other mode imgHelp
            // keeps its current sprite. Customized themes use the BG_Custom_ resource variants.
            if (this.Controller.SelectedVisualizationMode == UIController.ProjectVisualizationMode.Walkthrough_VR)
                this.DisplayImage((bIsCustomized) ? "BG_Custom_Help_VR_Usage" : "BG_Help_VR_Usage");
            else if (this.Controller.SelectedVisualizationMode == UIController.ProjectVisualizationMode.Walkthrough_Touch)
                this.DisplayImage((bIsCustomized) ? "BG_Custom_Help_3D_Control" : "BG_Help_3D_Control");

            // Progress and ready events are only subscribed when the bundle is not embedded; for
            // embedded scenes Reload calls the ready handler directly. The failure event is
            // subscribed in both cases.
            if (!this.project.IsUsedBundleVersionSceneEmbedded)
            {
                this.Controller.OnSelectedProjectAssetBundleProgress += Navigation_OnSelectedProjectAssetBundleProgress;
                this.Controller.OnSelectedProjectAssetBundleReady += Navigation_OnSelectedProjectAssetBundleReady;
            }

            this.Controller.OnSelectedProjectAssetBundleFailed += Navigation_OnSelectedProjectAssetBundleFailed;

            this.Reload();
        }

        private void DisplayImage(string resourceName)
        {
            this.imgHelp.sprite = Resources.Load<Sprite>(resourceName);
        }

        /// <summary>
        /// Puts the screen back into its loading state and starts loading again. Next uses this as
        /// the retry after a missing connection. curError is cleared here but
        /// bNegativeExperienceApplied is not.
        /// </summary>
        public override void Reload()
        {
            this.lblStatus.text = StringTable.Get(Str.Text_LoadingAssetBundle);
            this.lblStatus.gameObject.SetActive(true);
            this.imgHelp.gameObject.SetActive(true);
            this.lblError.gameObject.SetActive(false);

            this.btnNext.SetActive(false);
            this.btnClose.SetActive(false);

            this.curError = null;

            if (!this.project.IsUsedBundleVersionSceneEmbedded)
                this.Controller.InitializeProjectVisualization(this.project);
            else
                this.Navigation_OnSelectedProjectAssetBundleReady();
        }

        /// <summary>
        /// Ignores events while the view is inactive. Progress is a 0..1 fraction shown as a
        /// truncated whole percent, so 0.456 shows 45.
        /// </summary>
        private void Navigation_OnSelectedProjectAssetBundleProgress(ProjectAssetBundleLoader.AssetBundleLoaderStatus status, float progress)
        {
            if (!this.isActiveAndEnabled)
                return;

            switch (status)
            {
                case ProjectAssetBundleLoader.AssetBundleLoaderStatus.LoadingFromLocalFile:
                    this.lblStatus.text = StringTable.Get(Str.Text_LoadingAssetBundleFromLocalFile, (int)(progress * 100));
                    break;
                case ProjectAssetBundleLoader.AssetBundleLoaderStatus.LoadingFromServer:
                    this.lblStatus.text = StringTable.Get(Str.Text_LoadingAssetBundleFromServer, (int)(progress * 100));
                    break;
                default:
                    this.lblStatus.text = StringTable.Get(Str.Text_LoadingAssetBundle);
                    break;
            }
        }

        private void Navigation_OnSelectedProjectAssetBundleReady()
        {
            if (!this.isActiveAndEnabled)
                return;

            // The scene is named by the project id string, the same string logged in Start.
            string sceneName = Config.ProjectIdString(this.project.id);

            // If no scene of that name can be loaded, the case is reported as a scene opening
            // failure instead of opening the visualization.
            if (Application.CanStreamedLevelBeLoaded(sceneName))
            {
                this.lblStatus.text = StringTable.Get(Str.Text_LoadingAssetBundle);
                this.Controller.OpenProjectVisualization();
            }
            else
            {
                this.Log.Error("Failed to load scene '{0}'.", new object[] { sceneName });
                this.ApplyError(Str.Error_ProjectAssetBundleOpeningSceneFailed);
            }
        }

        private void Navigation_OnSelectedProjectAssetBundleFailed(Str error)
        {
            this.ApplyError(error);
        }

        /// <summary>
        /// Does nothing once the view is unloading. Otherwise it replaces the status text and help
        /// image with the error text and shows one of two buttons: Close only for a
        /// load-from-memory failure, Next for every other error.
        /// </summary>
        private void ApplyError(Str error)
        {
            if (this.IsUnloading)
                return;

            this.curError = error;
            this.lblStatus.gameObject.SetActive(false);
            this.imgHelp.gameObject.SetActive(false);

            this.lblError.text = StringTable.Get(error);
            this.lblError.gameObject.SetActive(true);

            bool bOnlyClose = error == Str.Error_ProjectAssetBundleLoadingFailed_LoadFromMemory;

            this.btnClose.SetActive(bOnlyClose);
            this.btnNext.SetActive(!bOnlyClose);

            // A missing connection counts as a minor issue. Any other error adds the public or
            // private project penalty from Config, chosen by the project's isPublic flag.
            if (!this.bNegativeExperienceApplied)
            {
                if (error == Str.Error_ProjectAssetBundleDownloadFailed_NoInternetConnection)
                    AppManager.Instance.AddNegativeUserExperience(Config.USERXP_NEG_MINORISSUE);
                else
                    AppManager.Instance.AddNegativeUserExperience(this.project.isPublic ? Config.USERXP_NEG_ISSUE_PROJECT_PUBLIC : Config.USERXP_NEG_ISSUE_PROJECT_PRIVATE);
            }

            // Set after the first error, so a retry that fails again still shows the error but
            // adds no further penalty.
            this.bNegativeExperienceApplied = true;
        }

        /// <summary>
        /// Maps the stored error to a follow-up. Not found or scene opening failed shows feedback,
        /// no connection retries via Reload, and new app version required opens the update site.
        /// Any other error, or no error at all, returns to the main view.
        /// </summary>
        public void btnNext_Clicked()
        {
            if (this.curError != null)
            {
                switch (this.curError)
                {

                    case Str.Error_ProjectAssetBundleDownloadFailed_NotFound:
                    case Str.Error_ProjectAssetBundleOpeningSceneFailed:
                        this.Controller.ShowFeedback();
                        break;
                    case Str.Error_ProjectAssetBundleDownloadFailed_NoInternetConnection:
                        this.Reload();
                        break;
                    case Str.Error_ProjectAssetBundleDownloadFailed_NewAppVersionRequired:
                        this.Controller.OpenUpdateWebsite();
                        break;
                    default:
                        this.Controller.ShowMain();
                        break;
                }
            }
            else
                this.Controller.ShowMain();
        }

        /// <summary>
        /// Controller is null-checked before the handlers are removed. Removing a handler that was
        /// never added, as after an early error in Start, has no effect.
        /// </summary>
        protected override void OnDestroy()
        {
            if (this.Controller != null)
            {
                this.Controller.OnSelectedProjectAssetBundleProgress -= Navigation_OnSelectedProjectAssetBundleProgress;
                this.Controller.OnSelectedProjectAssetBundleReady -= Navigation_OnSelectedProjectAssetBundleReady;
                this.Controller.OnSelectedProjectAssetBundleFailed -= Navigation_OnSelectedProjectAssetBundleFailed;
            }

            base.OnDestroy();
        }
    }
}
