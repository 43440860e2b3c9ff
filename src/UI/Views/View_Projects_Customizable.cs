/*
 * Project list variant whose header follows DataManager and the presentation theme, refreshed
 * after every list update. The back button shows when other projects are available and
 * btnImpressum shows otherwise. The title falls back to a fixed default text when the theme has
 * none. The catalog panel appears only when both a catalog URL and a link text are set.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_Projects_Customizable : View_Projects
    {
        #region Inspector data

        [SerializeField]
        private Button btnBack = null;
        
        [SerializeField]
        private Button btnImpressum = null;

        [SerializeField]
        private GameObject pnlCatalog = null;
        
        [SerializeField]
        private Text lblTitleText = null;

        [SerializeField]
        private Text lblCatalogLinkText = null;

        #endregion

        protected override void UpdateList(bool bFromServer)
        {
            // The base call comes first and may return early, but the header below is still
            // refreshed on every call.
            base.UpdateList(bFromServer);
            
            bool bOtherProjectsAvailable = DataManager.Instance.OtherProjectsAvailable;
            this.btnBack.gameObject.SetActive(bOtherProjectsAvailable);
            this.btnImpressum.gameObject.SetActive(!bOtherProjectsAvailable);
            
            // Update texts:
            string sTitleText = PresentationManager.Instance.Theme.ProjectListTitle;
            this.lblTitleText.text = string.IsNullOrEmpty(sTitleText) ? "Meine Häuser" : sTitleText;
            
            // Update catalog link presentation:
            string sCatalogUrl = PresentationManager.Instance.Theme.CatalogURL;
            string sCatalogLinkText = PresentationManager.Instance.Theme.CatalogLinkText;
            if (!string.IsNullOrEmpty(sCatalogUrl) && !string.IsNullOrEmpty(sCatalogLinkText))
            {
                this.lblCatalogLinkText.text = sCatalogLinkText;
                this.pnlCatalog.SetActive(true);
            }
            else
            {
                this.pnlCatalog.SetActive(false);
            }
        }
    }
}
