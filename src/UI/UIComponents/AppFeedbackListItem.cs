using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    /// <summary>
    /// A row of the project list that asks yes/no questions: as rating row "enjoying the app?",
    /// then "rate it in the store?" or "tell us your opinion?"; as error row "may we help?".
    /// Every answer confirms the collected points, so the row is not offered again before new
    /// points come together.
    /// </summary>
    public class AppFeedbackListItem : MonoBehaviour
    {
        [SerializeField]
        private Text lblQuestion;

        public bool IsRatingDialog;

        private StringTable.Str question;

        private void Start()
        {
            Ask(IsRatingDialog ? StringTable.Str.Dialog_AskEnjoyment : StringTable.Str.Dialog_AskForErrorFeedback);
        }

        private void Ask(StringTable.Str nextQuestion)
        {
            question = nextQuestion;
            lblQuestion.text = StringTable.Get(question);
        }

        public void btnYes_Clicked()
        {
            switch (question)
            {
                case StringTable.Str.Dialog_AskEnjoyment:
                    Ask(StringTable.Str.Dialog_AskForRating);
                    break;

                case StringTable.Str.Dialog_AskForRating:
                    Confirm();
                    UIController.Instance.DisplayAppRating();
                    break;

                default:
                    Confirm();
                    UIController.Instance.ShowFeedback();
                    break;
            }
        }

        public void btnNo_Clicked()
        {
            switch (question)
            {
                case StringTable.Str.Dialog_AskEnjoyment:
                    Ask(StringTable.Str.Dialog_AskForFeedback);
                    break;

                case StringTable.Str.Dialog_AskForRating:
                    AppManager.Instance.AppRatingDenialCount++;
                    Confirm();
                    break;

                default:
                    Confirm();
                    break;
            }
        }

        private void Confirm()
        {
            AppManager appManager = AppManager.Instance;
            if (IsRatingDialog)
            {
                appManager.PositiveUserExperienceConfirmed = appManager.PositiveUserExperience;
                Config.bForceDisplayAppRatingDialog = false;
            }
            else
            {
                appManager.NegativeUserExperienceConfirmed = appManager.NegativeUserExperience;
                Config.bForceDisplayAppFeedbackDialog = false;
            }
            // Destroyed, not hidden: a hidden row would still count in the list's child-count check.
            Destroy(gameObject);
        }
    }
}
