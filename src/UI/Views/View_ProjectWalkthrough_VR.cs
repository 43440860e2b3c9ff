using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.VR.Scripts;

using UnityEngine;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    /// <summary>
    /// VR variant: it claims the VR device before loading, keeps the screen awake during the
    /// walkthrough, and releases both afterwards.
    /// </summary>
    public class View_ProjectWalkthrough_VR : View_ProjectWalkthrough
    {
        protected override void Start()
        {
            AppManager.Instance.EnableVRDevice();

            // VR keeps the loading screen up for at least 2 seconds, where the touch view uses 1.
            this.minLoadingScreenSeconds = 2f;

            // Base method:
            base.Start();

            // Disable app's auto sleep time since VR is a special use case expecting no user interactions for longer periods...
            AppManager.Instance.UpdateSystemSleepTimeout(false);
        }

        protected override void OnSceneLoaded()
        {
            // Notify application controller and monitoring, that VR mode is about to be enabled:
            AppManager.Instance.EnableVRMode();

            // Base method:
            base.OnSceneLoaded();
        }

        protected override void OnViewerSpawned()
        {
            // Base method:
            base.OnViewerSpawned();

            var hud = this.Viewer.GetComponent<VRHUD>();
            if (hud != null)
            {
                hud.VRHUDEnabled = false;
            }
        }

        protected override bool OnUnloadView()
        {
            // Release VR device:
            AppManager.Instance.DisableVR();

            // Base method:
            return base.OnUnloadView();
        }

        protected override void OnDestroy()
        {
            if (AppManager.Instance != null)
            {
                // Releasing VR as soon as possible, since application handling may cause issues with VR otherwise (e.g., OnPause issue on older Samsung SM-G920F)
                AppManager.Instance.DisableVR();

                // Enable app's auto sleep time since VR usage has finished, now...
                AppManager.Instance.UpdateSystemSleepTimeout(true);
            }

            // Base method:
            base.OnDestroy();
        }
    }
}
