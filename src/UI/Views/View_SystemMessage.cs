/*
 * Shows one queued system message and closes itself. Start takes the message from the controller
 * and clears the queue slot; with no message, it closes at once. Otherwise the text is looked up
 * with its parameters, and the button panel shows only when a dialog callback exists. A timer
 * closes the view after 5 seconds. Messages with a callback or with CloseOnViewChange set also
 * close when the controller raises OnViewUpdating.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_SystemMessage : ViewBase
    {
        #region Inspector data

        [SerializeField]
        private GameObject ButtonPanel = null;

        [SerializeField]
        private Text text = null;

        #endregion

        private SystemMessage.MessageData currentSystemMessage;

        protected override void Start()
        {
            // Base method:
            base.Start();

            // Update:
            currentSystemMessage = Controller.QueuedSystemMessageData;
            // Emptying the slot means the message is consumed here. A later start of this view
            // with nothing queued closes at once.
            Controller.QueuedSystemMessageData = null;

            if (currentSystemMessage != null)
            {
                Controller.OnViewUpdating += Controller_OnViewUpdating;

                // Update texts:
                text.text = StringTable.Get(currentSystemMessage.MessageKey, currentSystemMessage.MessageParameters);

                ButtonPanel.SetActive(currentSystemMessage.DialogCallback != null);

                StartCoroutine(DisplayMessagePanel());
            }
            else
            {
                Close();
            }
        }

        private void Controller_OnViewUpdating(Enums.View obj)
        {
            if (currentSystemMessage != null)
            {
                if (currentSystemMessage.DialogCallback != null || currentSystemMessage.CloseOnViewChange)
                {
                    Close();
                }
            }
        }

        private IEnumerator DisplayMessagePanel()
        {
            // The timer runs whether or not buttons are shown, so a message with a callback also
            // closes after 5 seconds unless it was handled first.
            yield return new WaitForSeconds(5f);

            Close();
        }

        /// <summary>
        /// Ignored while unloading. Otherwise the callback runs before the view closes.
        /// </summary>
        public void btnOk_Click()
        {
            if (IsUnloading)
                return;

            if (currentSystemMessage.DialogCallback != null)
            {
                currentSystemMessage.DialogCallback();
            }
            Close();
        }

        public void btnClose_Click()
        {
            Close();
        }

        /// <summary>
        /// Every close path ends here. The IsUnloading check stops a second CloseSystemView request
        /// once unloading has begun.
        /// </summary>
        private void Close()
        {
            if (!IsUnloading)
            {
                Controller.CloseSystemView();
            }
        }
        
        /// <summary>
        /// Removing a handler that Start never added does nothing, so this is fine when no message
        /// was shown.
        /// </summary>
        protected override void OnDestroy()
        {
            Controller.OnViewUpdating -= Controller_OnViewUpdating;
            base.OnDestroy();
        }
    }
}
