/*
 * A project detail screen. Start loads the selected project and shows its name and company, plus
 * admin-only debug info and a bundle version field. It also toggles the VR button, the
 * not-supported panel and the captured panorama button from Config. Both start buttons store the
 * chosen style and bundle version, then ask the controller to load the project in touch or VR
 * walkthrough mode. A style change only updates the label; the style itself is stored when
 * starting.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.Utilities;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_Project : ViewBase
    {
        [SerializeField]
        private Text lblProjectName;

        [SerializeField]
        private Text lblCompanyName;

        [SerializeField]
        private StyleList lstStyles;

        [SerializeField]
        private Text lblStyleName;

        [SerializeField]
        private GameObject btnStartVR;

        [SerializeField]
        private GameObject pnlVRNotSupported;

        [SerializeField]
        private GameObject btnCapturedPanorams;

        [SerializeField]
        private InputField txtBundleVersion;

        [SerializeField]
        private Text lblProjectDebugInfo;

        private ProjectModel project;
        private readonly ClassLogger Log = new ClassLogger(typeof(View_Project));

        public View_Project()
        {
        }

        protected override void Start()
        {
            base.Start();


            this.project = DataManager.Instance.GetProject();
            // With no project, the view shows the error and goes back before any label is touched.
            if (this.project == null)
            {
                SystemMessage.Show(Str.Error_SelectedProjectIsNull);
                this.Controller.NavigateBack();
                return;
            }

            this.lblProjectName.text = this.project.projectName;
            this.lblCompanyName.text = this.project.companyName;


            // Admins see the project id and loadable bundle version and can override the version.
            // A selected version of 0 or less leaves the field text unchanged.
            if (DataManager.Instance.UserIsAdmin)
            {
                this.lblProjectDebugInfo.text = Config.InformalProjectIdAndVersionString(this.project.id, this.project.LoadableBundleVersion);

                if (this.project.SelectedBundleVersion > 0)
                    this.txtBundleVersion.text = this.project.SelectedBundleVersion.ToString();

                this.lblProjectDebugInfo.gameObject.SetActive(true);
                this.txtBundleVersion.gameObject.SetActive(true);
            }
            else
            {
                this.lblProjectDebugInfo.gameObject.SetActive(false);
                this.txtBundleVersion.gameObject.SetActive(false);
            }

            this.txtBundleVersion.gameObject.SetActive(DataManager.Instance.UserIsAdmin);
            // Exactly one of the VR button and the not-supported panel is active, chosen by
            // Config.bIsVRSupported.
            this.btnStartVR.SetActive(Config.bIsVRSupported);
            this.pnlVRNotSupported.SetActive(!Config.bIsVRSupported);
            this.btnCapturedPanorams.SetActive(Config.bIsPanoramaCapturingEnabled);
        }

        public void OnStyleSelectionChanged()
        {
            this.lblStyleName.text = StringTable.Get(Str.Text_StyleNameLabel, DataHelper.GetProjectWalkthroughStyleName(this.lstStyles.SelectedStyle));
        }

        private void ApplyStyleSelection()
        {
            DataManager.Instance.SelectedStyle = this.lstStyles.SelectedStyle; 
        }

        /// <summary>
        /// Non-admins always store 0, and so does an admin with empty or non-numeric text. For
        /// example, "12" stores 12 only for an admin, so SelectedBundleVersion is rewritten on
        /// every start.
        /// </summary>
        private void ApplyBundleVersionSelection()
        {
            int bundleVersion = 0;

            if (DataManager.Instance.UserIsAdmin)
                int.TryParse(this.txtBundleVersion.text, out bundleVersion);

            this.project.SelectedBundleVersion = bundleVersion;
        }

        public void btnStart3D_Clicked()
        {
            // Writes the style and bundle version before asking the controller to load, here in
            // touch mode and in the next handler in VR mode.
            this.ApplyStyleSelection();
            this.ApplyBundleVersionSelection();
            this.Controller.LoadSelectedProject(UIController.ProjectVisualizationMode.Walkthrough_Touch);
        }

        public void btnStartVR_Clicked()
        {
            this.ApplyStyleSelection();
            this.ApplyBundleVersionSelection();
            this.Controller.LoadSelectedProject(UIController.ProjectVisualizationMode.Walkthrough_VR);
        }

        public void btnCapturedPanoramas_Clicked()
        {
            this.Controller.ShowCapturedPanoramas();
        }
    }
}
