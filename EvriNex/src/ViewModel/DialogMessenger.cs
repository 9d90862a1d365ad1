/*
 * Builds a DialogBoxMessage for one of four dialog kinds and passes it to Messenger.Default, keyed
 * by the sender view model, so the view registered for that view model can show it. Three methods
 * send OK-only messages that differ only in icon. SendQuestion sends a Yes/No message and reads
 * Result back from the same object once Send returns, which works only because Send runs the
 * handlers before returning. The default caption is a single ideographic space.
 */
using System.ComponentModel;
using System.Windows;

namespace EvriNex.ViewModel
{
    class DialogMessenger
    {
        /// <summary>
        /// 情報メッセージ を送信
        /// </summary>
        public static void SendInformation(INotifyPropertyChanged sender, string msg, string caption = "\u3000", bool istop = true)
        {
            // メッセージのインスタンスを生成
            var messageBoxMsg = new DialogBoxMessage(sender);

            // 各情報を格納
            messageBoxMsg.Caption = caption;
            messageBoxMsg.Message = msg;
            messageBoxMsg.Button = MessageBoxButton.OK;
            messageBoxMsg.Icon = MessageBoxImage.Information;
            // TopOption is only carried on the message; what it changes is up to the registered
            // handler.
            messageBoxMsg.TopOption = istop;

            // メッセージを送信
            Messenger.Default.Send(sender, messageBoxMsg);
        }

        /// <summary>
        /// 警告メッセージ を送信
        /// </summary>
        public static void SendWarning(INotifyPropertyChanged sender, string msg, string caption = "\u3000", bool istop = true)
        {
            // メッセージのインスタンスを生成
            var messageBoxMsg = new DialogBoxMessage(sender);

            // 各情報を格納
            messageBoxMsg.Caption = caption;
            messageBoxMsg.Message = msg;
            messageBoxMsg.Button = MessageBoxButton.OK;
            // Same steps as SendInformation; only the icon differs.
            messageBoxMsg.Icon = MessageBoxImage.Warning;
            messageBoxMsg.TopOption = istop;

            // メッセージを送信
            Messenger.Default.Send(sender, messageBoxMsg);
        }

        /// <summary>
        /// エラーメッセージ を送信
        /// </summary>
        public static void SendError(INotifyPropertyChanged sender, string msg, string caption = "\u3000", bool istop = true)
        {
            // メッセージのインスタンスを生成
            var messageBoxMsg = new DialogBoxMessage(sender);

            // 各情報を格納
            messageBoxMsg.Caption = caption;
            messageBoxMsg.Message = msg;
            messageBoxMsg.Button = MessageBoxButton.OK;
            // Same steps as SendInformation; only the icon differs.
            messageBoxMsg.Icon = MessageBoxImage.Error;
            messageBoxMsg.TopOption = istop;

            // メッセージを送信
            Messenger.Default.Send(sender, messageBoxMsg);
        }

        /// <summary>
        /// 質問メッセージ を送信
        /// </summary>
        public static MessageBoxResult SendQuestion(INotifyPropertyChanged sender, string msg, string caption = "\u3000", bool istop = true)
        {
            // メッセージのインスタンスを生成
            var messageBoxMsg = new DialogBoxMessage(sender);

            // 各情報を格納
            messageBoxMsg.Caption = caption;
            messageBoxMsg.Message = msg;
            // YesNo means the handler can only set Yes or No; the Result the caller sees comes
            // from the handler writing into this object.
            messageBoxMsg.Button = MessageBoxButton.YesNo;
            messageBoxMsg.Icon = MessageBoxImage.Question;
            messageBoxMsg.TopOption = istop;

            // メッセージを送信
            Messenger.Default.Send(sender, messageBoxMsg);

            // If no handler is registered for this sender, Send runs nothing and Result stays at
            // the None value set by the DialogBoxMessage constructor, so callers should treat None
            // as no answer.
            return messageBoxMsg.Result;
        }
    }
}
