using System;
using System.Windows;

namespace EvriNex.ViewModel
{
    /// <summary>
    /// Base of all messages sent through Messenger. Messenger matches on the exact runtime type, so
    /// each subclass is a separate channel. Sender is set by the constructor and is writable only
    /// from subclasses.
    /// </summary>
    public class VmMessage
    {
        /// <summary>
        /// コンストラクタ（送信者を登録）
        /// </summary>
        public VmMessage(object sender)
        {
            this.Sender = sender;
        }
        /// <summary>
        /// プロパティ … 情報送信者 を読み込み/設定
        /// </summary>
        public object Sender { get; protected set; }
    }
    public class DialogBoxMessage : VmMessage
    {
        /// <summary>
        /// コンストラクタ（送信者を登録）
        /// </summary>
        public DialogBoxMessage(object sender) : base(sender)
        {
            this.Button = MessageBoxButton.OK;
            this.Icon = MessageBoxImage.None;
            // Result stays None until a receiver writes it, which lets a sender tell that no one
            // answered.
            this.Result = MessageBoxResult.None;
        }
        /// <summary>
        /// プロパティ … ダイアログ メッセージ を読み込み/設定
        /// </summary>
        public string Message { get; set; }
        /// <summary>
        /// プロパティ … タイトル文 を読み込み/設定
        /// </summary>
        public string Caption { get; set; }
        /// <summary>
        /// プロパティ … ボタン表示 を読み込み/設定
        /// </summary>
        public MessageBoxButton Button { get; set; }
        /// <summary>
        /// プロパティ … アイコン表示 を読み込み/設定
        /// </summary>
        public MessageBoxImage Icon { get; set; }
        /// <summary>
        /// プロパティ … 文字配置 を読み込み/設定
        /// </summary>
        public bool TopOption { get; set; }
        /// <summary>
        /// プロパティ … 処理結果 を読み込み/設定
        /// </summary>
        public MessageBoxResult Result { get; set; }
    }
    public class WindowMessage : VmMessage
    {
        /// <summary>
        /// コンストラクタ（送信者を登録）
        /// </summary>
        public WindowMessage(object sender) : base(sender)
        {

        }
        public Enum Type { get; set; }
        public Enum Order { get; set; }
        public object Context { get; set; }
        /// <summary>
        /// Null until a receiver sets it.
        /// </summary>
        public bool? Result { get; set; }
    }
}
