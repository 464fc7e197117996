/*
 * Routes every message through Send, which hands it to the OnMessage subscribers or, when there
 * are none, writes one trace line. The overloads only build a QualenixMessage with the right type,
 * item, caption or category and pass it on. Exceptions go out as errors unless a QualenixException
 * names its own type; popups and tool tips use PopupError, dialogs ModalError, log output Outing
 * or ReplaceOuting, and status text Status. The lowercase and capitalized show methods behave the
 * same.
 */
using System;
using System.Diagnostics;

namespace qualenix
{
    /// <summary>
    /// Шина сообщений: ядро и интерфейс сообщают через нее об ошибках, протоколе, состоянии и
    /// статистике, а окна, подписанные на OnMessage, их показывают. Пока подписчиков нет,
    /// сообщения пишутся в трассировку.
    /// </summary>
    public static class Messages
    {
        public static event MessageEvent OnMessage;

        public static void Send(QualenixMessage msg)
        {
            // Copying the delegate first stops a handler that unsubscribes on another thread from
            // making the call hit null.
            MessageEvent e = OnMessage;
            if (e != null)
            {
                e(msg);
                // When there are subscribers they alone get the message, and nothing is traced.
                return;
            }
            // The trace line starts with the category, or the type name when there is none,
            // followed by the restored exception or else the text.
            Trace.WriteLine((string.IsNullOrEmpty(msg.Category) ? msg.Type.ToString() : msg.Category) + ": " +
                (msg.Exception != null ? Utils.RestoreException(msg.Exception) : msg.Text));
        }

        #region exceptions

        public static void showException(Exception ex)
        {
            showException(ex, string.Empty, null);
        }

        public static void showException(Exception ex, string text)
        {
            showException(ex, text, null);
        }

        public static void showException(Exception ex, Item item)
        {
            showException(ex, string.Empty, item);
        }

        /// <summary>
        /// A QualenixException brings its own item, context and message type when the caller
        /// gives none.
        /// </summary>
        public static void showException(Exception ex, string text, Item item)
        {
            // A null exception sends nothing.
            if (ex == null) return;
            MessageType type = MessageType.Error;
            QualenixException qex = ex as QualenixException;
            // Example: a QualenixException carrying an item and a description, passed alone, is
            // sent with its own type, item and description. A text or item given by the caller
            // takes precedence over the exception's.
            if (qex != null)
            {
                type = qex.MessageType;
                if (item == null) item = qex.Item;
                if (string.IsNullOrEmpty(text)) text = qex.Description;
            }
            Send(new QualenixMessage(type, ex, item, text));
        }

        public static void ShowException(Exception ex)
        {
            showException(ex);
        }

        public static void ShowException(Exception ex, string text)
        {
            showException(ex, text);
        }

        public static void ShowException(Exception ex, string text, Item item)
        {
            showException(ex, text, item);
        }

        #endregion

        #region messages

        public static void showMessage(string text)
        {
            // Plain text defaults to the Outing type with no item and an empty category.
            showMessage(MessageType.Outing, text, null, string.Empty);
        }

        public static void showMessage(MessageType type, string text)
        {
            showMessage(type, text, null, string.Empty);
        }

        public static void showMessage(MessageType type, Exception ex)
        {
            // Goes straight to Send, so a QualenixException's own type, item and description are
            // not applied here.
            Send(new QualenixMessage(type, ex, null, string.Empty));
        }

        public static void showMessage(MessageType type, string text, string category)
        {
            showMessage(type, text, null, category);
        }

        public static void showMessage(MessageType type, string text, Item item, string category)
        {
            Send(new QualenixMessage(type, text, item, category));
        }

        public static void ShowPopupMessage(string text)
        {
            // The default caption reads "Attention!".
            ShowPopupMessage(text, "Внимание!");
        }

        public static void ShowPopupMessage(string text, string caption)
        {
            ShowPopupMessage(text, caption, null);
        }

        /// <summary>
        /// command is run when the popup is clicked; a command starting with "ToolTip." makes the
        /// popup a hint.
        /// </summary>
        public static void ShowPopupMessage(string text, string caption, string command)
        {
            Send(new QualenixMessage(MessageType.PopupError, text, null, caption) { Command = command });
        }

        public static void ShowToolTip(string text)
        {
            // The command comes from the text's hash, so equal texts give equal commands within a
            // run; the caption reads "Hint".
            Send(new QualenixMessage(MessageType.PopupError, text, null, "Подсказка") { Command = "ToolTip." + text.GetHashCode() });
        }

        public static void ShowDialogMessage(string text, string caption)
        {
            Send(new QualenixMessage(MessageType.ModalError, text, null, caption));
        }

        public static void OutingMessage(string text, string category)
        {
            OutingMessage(text, category, false);
        }

        /// <summary>
        /// replace clears the category's page before the text is written.
        /// </summary>
        public static void OutingMessage(string text, string category, bool replace)
        {
            Send(new QualenixMessage(replace ? MessageType.ReplaceOuting : MessageType.Outing, text, null, category));
        }

        public static void Status(string text)
        {
            Send(new QualenixMessage(MessageType.Status, text));
        }

        public static void ClearStatus()
        {
            // An empty status text is what clears the status.
            Status(string.Empty);
        }

        public static void ShowStatistics(StatMessage stat)
        {
            // A null statistics message is dropped.
            if (stat != null) Send(stat);
        }

        /// <summary>
        /// For commands not done yet.
        /// </summary>
        public static void InWork()
        {
            // Shows a popup saying the function is under development, with the default caption.
            ShowPopupMessage("Функция находится в разработке");
        }

        #endregion
    }
}
