/*
 * A test screen that reads a company id and a project id from two input fields and asks the
 * controller to launch with them.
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
    public class View_LaunchTestMenu : ViewBase
    {
        [SerializeField]
        private InputField txtCompanyId;

        [SerializeField]
        private InputField txtProjectId;

        public View_LaunchTestMenu()
        {
        }

        public void btnLaunch_Clicked()
        {
            int companyId = 0;
            int projectId = 0;

            // TryParse sets the value to 0 when the text is empty or not an integer, and its
            // result flag is ignored, so entering "abc" launches with 0.
            int.TryParse(txtCompanyId.text, out companyId);
            int.TryParse(txtProjectId.text, out projectId);
            this.Controller.Launch(companyId, projectId);
        }
    }
}
