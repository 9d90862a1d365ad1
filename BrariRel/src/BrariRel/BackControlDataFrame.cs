namespace BrariRel
{
    /// <summary>
    /// 表示背景工具控制帧的结构体。
    /// </summary>
    public struct BackControlDataFrame
    {
        /// <summary>
        /// 获取或设置记录时间。
        /// </summary>
        public int RecordTime { get; set; }
        /// <summary>
        /// 获取或设置事件编号。
        /// </summary>
        public byte Event { get; set; }
        /// <summary>
        /// 获取或设置画面的左边界位置。
        /// </summary>
        public ushort Left { get; set; }
        /// <summary>
        /// 获取或设置画面的上边界位置。
        /// </summary>
        public ushort Top { get; set; }
        /// <summary>
        /// 获取或设置画面的缩放比例。
        /// </summary>
        public float Scale { get; set; }
        /// <summary>
        /// 获取或设置播放时间。
        /// </summary>
        public int PlayTime { get; set; }
    }
}
