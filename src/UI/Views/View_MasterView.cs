/*
 * A frame view around the other screens. It shows or hides the back and close buttons according to
 * its UI flags and shows the app info text, with a prefix when demo mode is on. Its home, imprint
 * and logo buttons forward to the controller. A system menu opens on a double click of its button.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.SystemAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.BusinessLogic;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_MasterView : ViewBase
    {
        [SerializeField]
        private GameObject lblAppInfo;

        [SerializeField]
        private Button btnBack;

        [SerializeField]
        private Button btnClose;

        /// <summary>
        /// Time of the previous system menu click. MinValue means the very first click can never
        /// count as the second click of a pair.
        /// </summary>
        private System.DateTime lastAppSystemMenuClick = System.DateTime.MinValue;

        public View_MasterView()
        {
        }

        protected override void Start()
        {
            base.Start();

            this.ApplyUIFlags();
            this.Reload();
        }

        public override void ApplyUIFlags()
        {
            base.ApplyUIFlags();

            this.btnBack.gameObject.SetActive(Enums.FlagContains(this.UIFlags, Enums.UIFlags.BackButton));
            // Close depends on the back button's state as updated on the line above, so the back
            // button must be updated first. When both flags are set, the back button normally
            // wins.
            this.btnClose.gameObject.SetActive(!this.btnBack.IsActive() && Enums.FlagContains(this.UIFlags, Enums.UIFlags.CloseButton));
        }

        public override void Reload()
        {
            bool bIsRootMenu = this.Controller.IsRootMenu;
            bool bIsDemoModeEnabled = AppManager.Instance.IsDemoModeEnabled;

            this.lblAppInfo.GetComponent<Text>().text =  (bIsDemoModeEnabled ? "Demo-Modus - " : string.Empty) + Config.AppInfoString;
        }

        public void btnNavHome_Clicked()
        {
            this.Controller.ShowProjects();
        }

        public void btnImpressum_Clicked()
        {
            this.Controller.ShowImpressum();
        }

        public void btnLogo_Clicked()
        {
            this.Controller.OpenCustomizedWebsite();
        }

        public void btnAppSystemMenu_Clicked()
        {
            // Two clicks less than half a second apart open the menu: clicks at 10.0 s and 10.3 s
            // open it, clicks at 10.0 s and 10.6 s do not. The time is stored on every click, so
            // each further quick click opens it again.
            if (DateTime.UtcNow - this.lastAppSystemMenuClick < TimeSpan.FromSeconds(0.5))
            {
                this.Controller.ShowAppSystemMenu();
            }
            this.lastAppSystemMenuClick = DateTime.UtcNow;
        }
    }
}
