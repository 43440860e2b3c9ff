/*
 * Feedback form view. Start subscribes to AppManager's OnFeedbackSent and refills the form from
 * any input AppManager kept from an earlier visit. btnSend_Clicked validates the input and passes
 * it to AppManager.SendFeedback. The sent event marks success and navigates to the main view.
 * OnDestroy unsubscribes and, if no send succeeded, stores the current input back in AppManager so
 * it reappears next time.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess; 
using QUARALIX.GALVEFEN_App.UI.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{ 
    public class View_Feedback : ViewBase
    {
        [SerializeField]
        private InputField txtFeedback;
        [SerializeField]
        private InputField txtEmail;
        [SerializeField]
        private Toggle chkAttachLogFile;

        private bool bFeedbackSuceeded;

        private FeedbackFormModel GetFeedbackFormDataModel()
        {
            FeedbackFormModel model = new FeedbackFormModel();            
            // Empty fields become null and others are trimmed; a whitespace-only entry trims to
            // "", which the send checks also treat as empty.
            model.email = (!string.IsNullOrEmpty(txtEmail.text)) ? txtEmail.text.Trim() : null;
            model.text = (!string.IsNullOrEmpty(txtFeedback.text)) ? txtFeedback.text.Trim() : null;
            model.attachLogFile = chkAttachLogFile.isOn;
            
            return model;
        }

        protected override void Start()
        {
            base.Start();

            AppManager.Instance.OnFeedbackSent += AppManager_OnFeedbackSent;

            // Display previously entered form data (volatile)
            FeedbackFormModel formData = AppManager.Instance.FeedbackFormData;
            if (formData != null)
            {
                txtEmail.text = formData.email;
                txtFeedback.text = formData.text;
                chkAttachLogFile.isOn = true; 
            }
        }
        
        public void btnSend_Clicked()
        {
            // Reset on every attempt, so only the sent event can leave it true.
            bFeedbackSuceeded = false;
            FeedbackFormModel formData = GetFeedbackFormDataModel();

            // The e-mail address is optional but must validate when given; then text or a log
            // attachment is required.
            if (!string.IsNullOrEmpty(formData.email) && !Utilities.StringUtilities.ValidateEmail(formData.email))
            {
                SystemMessage.Show(StringTable.Str.Validation_EmailRequired, null, true);
            }
            else if (string.IsNullOrEmpty(formData.text) && !formData.attachLogFile)
            {
                SystemMessage.Show(StringTable.Str.Validation_FeedbackDataRequired, null, true);
            }
            else
            {
                AppManager.Instance.SendFeedback(formData);
            }            
        }

        private void AppManager_OnFeedbackSent()
        {
            bFeedbackSuceeded = true;
            Controller.ShowMain();
        }
        
        protected override void OnDestroy()
        {
            if (AppManager.Instance != null)
            {
                AppManager.Instance.OnFeedbackSent -= AppManager_OnFeedbackSent;
            }
            
            // Input is kept only while both managers still exist and no send has succeeded in this
            // view.
            if (DataManager.Instance != null && AppManager.Instance != null && !bFeedbackSuceeded)
            {
                AppManager.Instance.FeedbackFormData = GetFeedbackFormDataModel();
            }

            base.OnDestroy();
        }
    }
}
