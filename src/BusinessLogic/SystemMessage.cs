/*
 * Relays user messages from business logic to any UI that subscribes to the static
 * OnDisplayMessage event. Each message is packed into MessageData with a string-table key, format
 * parameters and an optional dialog callback. With no subscriber, Show and ShowDialog do nothing.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using System;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    public class SystemMessage
    {
        public class MessageData
        {
            public MessageData(StringTable.Str msg, object[] msgParams, Action dialogCallback, bool bCloseOnViewChange = true)
            {
                this.MessageKey = msg;
                this.MessageParameters = msgParams;
                this.DialogCallback = dialogCallback;
                this.CloseOnViewChange = bCloseOnViewChange;
            }

            public StringTable.Str MessageKey { get; private set; }
            public object[] MessageParameters { get; private set; }
            public Action DialogCallback { get; set; }
            public bool CloseOnViewChange { get; set; }
        }

        public static event Action<MessageData> OnDisplayMessage;

        /// <summary>
        /// A plain message without a callback; bCloseOnViewChange decides whether a view change
        /// closes it.
        /// </summary>
        public static void Show(StringTable.Str msg, object[] msgParams = null, bool bCloseOnViewChange = true)
        {
            if (OnDisplayMessage != null)
            {
                OnDisplayMessage(new MessageData(msg, msgParams, null, bCloseOnViewChange));
            }
        }

        /// <summary>
        /// Dialogs always use the default CloseOnViewChange of true.
        /// </summary>
        public static void ShowDialog(StringTable.Str msg, Action dialogCallback, object[] msgParams = null)
        {
            if (OnDisplayMessage != null)
            {
                OnDisplayMessage(new MessageData(msg, msgParams, dialogCallback));
            }
        }
    }
}
