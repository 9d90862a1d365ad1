using System.Collections.Generic;
using System.Windows;

namespace BrariRel.Contents
{
    /// <summary>
    /// プロジェクトフレーム
    /// </summary>
    public class ProjectFrame
    {
        /// <summary>
        /// ブロック数
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// プロジェクトデータの列
        /// </summary>
        public IList<ProjectData> DataCollection { get; set; }
    }
}
