/*
 * Holds one block's entry names for its background, control, drawing and audio data, together with
 * its display size and slide display time. IsCompleted reports whether all four names are filled
 * in. Being a struct, it is copied on assignment, so changing a header after storing it in a
 * BlockFrame does not alter the stored copy.
 */
namespace BrariRel.Contents
{
    /// <summary>
    /// ブロック内の各エントリー情報
    /// </summary>
    public struct BlockHeader
    {
        public const string BackgroundID = "bg";

        public const string ControlID = "ct";

        public const string DrawingID = "dw";

        public const string AudioID = "au";

        public const string SizeID = "ds";

        public const string TimeID = "dt";

        /// <summary>
        /// 背景名
        /// </summary>
        public string BackgroundName { get; set; }

        /// <summary>
        /// コントロール名
        /// </summary>
        public string ControlName { get; set; }

        /// <summary>
        /// 描画名
        /// </summary>
        public string DrawingName { get; set; }

        /// <summary>
        /// オーディオ名
        /// </summary>
        public string AudioName { get; set; }

        /// <summary>
        /// ディスプレイサイズ
        /// </summary>
        public System.Windows.Size DisplaySize { get; set; }

        /// <summary>
        /// スライド表示時間
        /// </summary>
        public int DisplayTime { get; set; }

        /// <summary>
        /// メンバの完全性を判定する
        /// </summary>
        /// <returns>判定結果</returns>
        public bool IsCompleted()
        {
            // Only the four names are checked, and DisplaySize and DisplayTime play no part, so a
            // header with a zero size or time still counts as complete.
            return (string.IsNullOrEmpty(BackgroundName)
                || string.IsNullOrEmpty(ControlName)
                || string.IsNullOrEmpty(DrawingName)
                || string.IsNullOrEmpty(AudioName)) ? false : true;
        }
    }
}
