using System;
using System.Collections.Generic;
using System.Windows;

namespace BrariRel.Contents
{
    /// <summary>
    /// プロジェクトリストに登録されたブロック情報を保存するバッファ
    /// </summary>
    public struct ProjectData
    {
        /// <summary>
        /// ブロック名
        /// </summary>
        public string BlockName { get; set; }

        /// <summary>
        /// ブロックモード
        /// </summary>
        public BlockCategory Type { get; set; }

        /// <summary>
        /// 章名
        /// </summary>
        public string ChapterName { get; set; }

        /// <summary>
        /// リンク名
        /// </summary>
        public string LinkName { get; set; }

        /// <summary>
        /// リンクアドレス
        /// </summary>
        public string LinkAddress { get; set; }

        /// <summary>
        /// 答え矩形
        /// </summary>
        public IList<Rect> AnswerRects { get; set; }

        /// <summary>
        /// 答えグループ
        /// </summary>
        public IList<IList<int>> AnswerGroups { get; set; }
    }
}
