using System;

namespace BrariRel.Object
{
    /// <summary>
    /// プロジェクト情報（1ブロック）
    /// </summary>
    public struct ProjectData
    {
        /// <summary>
        /// シーケンス番号
        /// </summary>
        public int Number { get; set; }

        /// <summary>
        /// 背景ファイル名
        /// </summary>
        public string BackgroundName { get; set; }

        /// <summary>
        /// 制御ファイル名
        /// </summary>
        public string DrawingName { get; set; }

        /// <summary>
        /// 音声ファイル名
        /// </summary>
        public string AudioName { get; set; }

        /// <summary>
        /// プロジェクトの完全性を調べる
        /// </summary>
        /// <returns>プロジェクトの完全性を判定</returns>
        public bool IsCompleted()
        {
            // Number is not checked, so a block numbered 0 still counts as complete.
            return (string.IsNullOrEmpty(BackgroundName)
                || string.IsNullOrEmpty(DrawingName)
                || string.IsNullOrEmpty(AudioName)) ? false : true;
        }

        /// <summary>
        /// Any number of 300 or more is a pause: 300 and 305 are, 299 is not.
        /// </summary>
        public bool IsPause() { return (Number >= TBOCommons.TBO_PAUSE); }
    }
}
