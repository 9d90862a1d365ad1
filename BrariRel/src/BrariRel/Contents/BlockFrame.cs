namespace BrariRel.Contents
{
    /// <summary>
    /// Block Data class
    /// </summary>
    public class BlockFrame
    {
        /// <summary>
        /// 作業用テンポラリーフォルダ
        /// </summary>
        public string WorkingPath { get; set; }

        /// <summary>
        /// ブロックヘッダ
        /// </summary>
        public BlockHeader Header { get; set; }

        /// <summary>
        /// 背景データ
        /// </summary>
        protected internal DataArea Background { get; set; }

        /// <summary>
        /// コントロールデータ
        /// </summary>
        protected internal DataArea Control { get; set; }

        /// <summary>
        /// 描画データ
        /// </summary>
        protected internal DataArea Drawing { get; set; }

        /// <summary>
        /// オーディオデータ
        /// </summary>
        protected internal DataArea Audio { get; set; }
    }
}
