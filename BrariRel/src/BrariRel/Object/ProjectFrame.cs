using System;
using System.Collections.Generic;

namespace BrariRel.Object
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
