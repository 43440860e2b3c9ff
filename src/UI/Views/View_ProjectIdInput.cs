/*
 * A project id entry screen. Reload prefills the id once from a pending launch id, and shows a
 * link panel when a customized theme provides both a URL and link text. The send button checks the
 * id and the optional access code before asking the controller to launch the project.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_ProjectIdInput : ViewBase
    {
        [SerializeField]
        private InputField txtProjectId;

        [SerializeField]
        private InputField txtAccessCode;

        [SerializeField]
        private GameObject pnlMyHouseLink;

        [SerializeField]
        private Text lblMyHouseLinkText;

        private int projectId;

        public View_ProjectIdInput()
        {
        }

        protected override void Start()
        {
            base.Start();
            this.Reload();
        }

        public override void Reload()
        {
            // A launch id above 0 is used once: it is copied into the field, the code is cleared,
            // and the stored id is reset to 0 so later reloads keep the user's input.
            if (DataManager.Instance.LaunchProjectId > 0)
            {
                this.txtProjectId.text = DataManager.Instance.LaunchProjectId.ToString();
                this.txtAccessCode.text = string.Empty;
                DataManager.Instance.LaunchProjectId = 0;
            }

            // Without a customized theme, the panel's active state is left unchanged.
            if (PresentationManager.Instance.IsCustomized)
            {
                string myHouseURL = PresentationManager.Instance.Theme.MyHouseURL;

                string myHouseLinkText = PresentationManager.Instance.Theme.MyHouseLinkText;

                if (!string.IsNullOrEmpty(myHouseURL) && !string.IsNullOrEmpty(myHouseLinkText))
                {
                    this.lblMyHouseLinkText.text = myHouseLinkText;
                    this.pnlMyHouseLink.SetActive(true);
                }
                else
                    this.pnlMyHouseLink.SetActive(false);
            }
        }

        public void btnSend_Clicked()
        {
            string projectIdInput = this.txtProjectId.text;
            string accessCodeInput = this.txtAccessCode.text;

            // The id must parse as an int, so "123" passes while "12a" and "99999999999" fail;
            // parsing writes into the projectId field. The access code may be empty or exactly 4
            // characters of any kind.
            if (string.IsNullOrEmpty(projectIdInput) || !int.TryParse(projectIdInput, out this.projectId))
                SystemMessage.Show(Str.Validation_ProjectIdRequired);
            else if (!string.IsNullOrEmpty(accessCodeInput) && accessCodeInput.Length != 4)
                SystemMessage.Show(Str.Validation_AccessCodeRequired);
            else
                this.Controller.LaunchProject(this.projectId, accessCodeInput);
        }

        public void btnMyHouse_Clicked()
        {
            this.Controller.OpenMyHouse();
        }
    }
}
