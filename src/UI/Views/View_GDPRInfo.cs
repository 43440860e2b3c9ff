/*
 * Shows a consent screen. On start it fills the info text from a text asset, replacing size and
 * color placeholders with values from the default theme, and keeps the OK button disabled until
 * the accept toggle is selected. On OK it records the confirmation on the app manager and
 * navigates back. When consent was already confirmed, the toggle is preselected and locked at
 * once; otherwise only the close button flag is set. The remaining handlers each open one fixed
 * privacy page in the external browser.
 */
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.Utilities;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using QUARALIX.GALVEFEN_App.SystemAccess;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_GDPRInfo : ViewBase
    {
        [SerializeField]
        private CustomToggleButton chkAccept;

        [SerializeField]
        private Button btnOk;

        [SerializeField]
        private Text txtInfo;

        [SerializeField]
        private TextAsset textAsset;

        public View_GDPRInfo()
        {
        }

        protected override void Start()
        {
            base.Start();

            // Stays disabled until chkAccept_Selected runs, so OK cannot confirm anything before
            // the toggle is set.
            btnOk.interactable = false;

            // The embedded default theme is used here, not the active one, for both colors below.
            PresentationManager.PresentationData theme = EmbeddedThemes.DefaultTheme;

            StringBuilder sb = new StringBuilder(this.textAsset.text);
            // Replaces every [SIZE] and [COLOR] token. The color is written as # followed by eight
            // RGBA hex digits, so opaque white becomes #FFFFFFFF.
            sb = sb.Replace("[SIZE]", "60");
            sb = sb.Replace("[COLOR]", "#" + ColorUtility.ToHtmlStringRGBA(theme.DefaultColor));

            this.txtInfo.color = theme.LowlightColor;

            this.txtInfo.text = sb.ToString();

            // Already confirmed: this reuses the selected handler so the toggle is locked and OK
            // is enabled, and no close button flag is set.
            if (AppManager.Instance.IsGDPRInfoConfirmed)
            {
                this.chkAccept.IsSelected = true;
                this.chkAccept_Selected();
            }
            else
                this.SetUIFlags(Enums.UIFlags.CloseButton);
        }

        public void btnOk_Clicked()
        {
            // Does nothing unless the toggle is selected. The confirmation is stored before
            // navigating back.
            if (this.chkAccept.IsSelected)
            {
                AppManager.Instance.IsGDPRInfoConfirmed = true;
                this.Controller.NavigateBack();
            }
        }

        public void chkAccept_Selected()
        {
            // Selection is one-way: the toggle component is disabled so it cannot be cleared
            // again, and OK becomes clickable.
            this.chkAccept.IsSelected = true;
            this.chkAccept.enabled = false;

            this.btnOk.interactable = true;
        }

        public void btnGDPR_Clicked()
        {
            // Each of these handlers opens one fixed privacy page in the system browser.
            BrowserAccess.OpenExternalBrowser("https://www.galvefen.net/datenschutz");
        }

        public void btnUnityAnalytics_Clicked()
        {
            BrowserAccess.OpenExternalBrowser("https://unity.com/solutions/analytics");
        }

        public void btnBranch_Clicked()
        {
            BrowserAccess.OpenExternalBrowser("https://branch.io");
        }

        public void btnAppleAppStore_Clicked()
        {
            BrowserAccess.OpenExternalBrowser("https://www.apple.com/legal/privacy/de-ww/");
        }

        public void btnGooglePlayStore_Clicked()
        {
            BrowserAccess.OpenExternalBrowser("https://policies.google.com/privacy?hl=de&gl=at");
        }
    }
}
