/*
 * A login form. Start and Reload fill both fields with the test credentials from Config, and the
 * login button checks the input before handing the email and password to the controller.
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
    public class View_Login : ViewBase
    {
        [SerializeField]
        private InputField txtEmail;

        [SerializeField]
        private InputField txtPassword;

        public View_Login()
        {
        }

        protected override void Start()
        {
            base.Start();

            this.Reload();
        }

        public override void Reload()
        {
            // Overwrites whatever the user typed with these configured values each time the view
            // reloads.
            this.txtEmail.text = Config.TestUsername;
            this.txtPassword.text = Config.TestPassword;
        }

        public void btnLogin_Clicked()
        {
            // The trimmed email is written back into the field, so the field shows exactly what
            // gets validated.
            if (!string.IsNullOrEmpty(this.txtEmail.text))
                this.txtEmail.text = this.txtEmail.text.Trim();

            string email = this.txtEmail.text;
            string password = this.txtPassword.text;

            // These are shape checks only. An email must be non-empty, contain @, have no inner
            // spaces and be at most 50 characters, so "a b@c" fails. A password must be 1 to 100
            // characters long.
            if (string.IsNullOrEmpty(email) || email.Contains(" ") || !email.Contains("@") || email.Length > 50)
                SystemMessage.Show(Str.Validation_EmailRequired);
            else if (string.IsNullOrEmpty(password) || password.Length > 100)
                SystemMessage.Show(Str.Validation_PasswordRequired);
            else
                this.Controller.Login(email, password);
        }
    }
}
