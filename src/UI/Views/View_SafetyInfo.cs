/*
 * Safety notice popup that must be accepted before the project visualization opens. Start disables
 * OK and fills the text asset's placeholders with a fixed size and the theme's default colour.
 * Ticking the accept toggle locks it on and enables OK. OK then closes the popup and opens the
 * visualization.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using System.Text;

using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_SafetyInfo : ViewBase
    {
        #region Inspector data

        [SerializeField]
        private CustomToggleButton chkAccept = null;

        [SerializeField]
        private Button btnOk = null;

        [SerializeField]
        private Text txtSafetyInfo = null;

        [SerializeField]
        private TextAsset safetyInfoTextAsset = null;

        #endregion

        protected override void Start()
        {
            // Base method:
            base.Start();

            // Mark button as disabled since initially not accepted:
            btnOk.interactable = false;

            // Format text:
            PresentationManager.PresentationData presentationData = PresentationManager.Instance.Theme;
            StringBuilder sTextBuilder = new StringBuilder(safetyInfoTextAsset.text);
            // Plain text replacement of the placeholders. For example, an opaque red default
            // colour becomes "#FF0000FF" in RGBA hex.
            sTextBuilder = sTextBuilder.Replace("[SIZE]", "60");
            sTextBuilder = sTextBuilder.Replace("[COLOR]", "#" + ColorUtility.ToHtmlStringRGBA(presentationData.DefaultColor));
            txtSafetyInfo.color = presentationData.LowlightColor;
            txtSafetyInfo.text = sTextBuilder.ToString();
        }

        public void btnOk_Clicked()
        {
            if (this.chkAccept.IsSelected)
            {
                this.Controller.ClosePopupView();
                this.Controller.OpenProjectVisualization();
            }
        }

        public void chkAccept_Selected()
        {
            // The toggle is disabled once selected, so acceptance cannot be withdrawn in this
            // view.
            this.chkAccept.IsSelected = true;
            this.chkAccept.enabled = false;

            btnOk.interactable = true;
        }
    }
}
