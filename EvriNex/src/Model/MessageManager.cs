using System;
using System.Windows;

namespace EvriNex.Model
{
    /// <summary>
    /// メッセージ管理用共通クラス
    /// </summary>
    public abstract class MsgData
    {
        /// <summary>MENU message</summary>
        public const string TYPE_MENU = "MENU";

        /// <summary>WINDOW message</summary>
        public const string TYPE_WINDOW = "WINDOW";
    }

    /// <summary>
    /// メッセージ管理クラス
    /// </summary>
    class tbpMessage : MsgData
    {
        /// <summary>
        /// Show message dialog
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="sub">Prefix</param>
        public static void ShowMessage(string msg, string sub = "")
        {
            // Although documented as a prefix, sub goes after the message on its own line. A null
            // or empty sub leaves the message as it is.
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            // Only this dialog uses a one-space caption and DefaultDesktopOnly. The other dialogs
            // use an empty caption and the default options.
            MessageBox.Show(msg, " ",
                MessageBoxButton.OK, MessageBoxImage.None,
                MessageBoxResult.OK, MessageBoxOptions.DefaultDesktopOnly
                );
        }

        /// <summary>
        /// Show warning dialog
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="sub">Prefix</param>
        public static void ShowWarning(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            MessageBox.Show(msg, string.Empty, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Show Error dialog
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="sub">Prefix</param>
        public static void ShowError(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            MessageBox.Show(msg, string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Show informaion dialog
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="sub">Prefix</param>
        public static void ShowInfomation(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            MessageBox.Show(msg, string.Empty, MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Show question dialog
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="sub">Prefix</param>
        /// <returns>User response</returns>
        public static bool ShowQuestion(string msg, string sub = "")
        {
            if (!string.IsNullOrEmpty(sub))
            {
                msg += Environment.NewLine + sub;
            }
            // Any answer other than Yes counts as false.
            return (MessageBox.Show(msg, string.Empty, MessageBoxButton.YesNo, MessageBoxImage.Question)
                == MessageBoxResult.Yes);
        }
    }
}
