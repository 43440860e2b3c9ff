/*
 * Keeps a debug panel's visibility in step with Controller.IsDebugViewVisible. It syncs once at
 * Start and again on every OnDebugViewToggled event. The handler is removed again in OnDestroy.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.UI.Views.Development
{
    public class View_Debug : ViewBase
    {
        [SerializeField]
        private GameObject DebugPanel;
        
        protected override void Start()
        {
            base.Start();
            UpdateDisplay();

            Controller.OnDebugViewToggled += UpdateDisplay;
        }

        void UpdateDisplay()
        {
            DebugPanel.SetActive(Controller.IsDebugViewVisible);
        }

        protected override void OnDestroy()
        {
            // The controller may already be gone during teardown, so the handler is only removed
            // when it still exists.
            if (Controller != null)
            {
                Controller.OnDebugViewToggled -= UpdateDisplay;
            }
            base.OnDestroy();
        }
    }
}
