/*
 * An info screen with no state of its own. Its three button handlers only forward to the
 * controller, which opens the website, shows the feedback view or shows the privacy information
 * view.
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
    public class View_Impressum : ViewBase
    {
        public View_Impressum()
        {
        }

        public void btnWebsite_Clicked()
        {
            this.Controller.OpenGalveFenWebsite();
        }

        public void btnFeedback_Clicked()
        {
            this.Controller.ShowFeedback();
        }

        public void btnGDPRInfo_Clicked()
        {
            this.Controller.ShowDGPRInfo();
        }
    }
}
