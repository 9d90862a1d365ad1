namespace BrariRel
{
    /// <summary>
    /// 表示页面数据区块的结构体。
    /// </summary>
    public struct DataArea
    {
        /// <summary>
        /// 获取或设置区块的起始位置。
        /// </summary>
        public long Position { get; set; }
        /// <summary>
        /// 获取或设置区块的长度。
        /// </summary>
        public int Length { get; set; }

        /// <summary>
        /// 初始化 <see cref="DataArea"/> 结构体的新实例。
        /// </summary>
        /// <param name="posi">区块的起始位置。</param>
        /// <param name="leng">区块的长度。</param>
        public DataArea(int posi, int leng)
        {
            // The constructor takes int arguments, so offsets beyond the int range can only be set
            // through the long Position property.
            Position = posi;
            Length = leng;
        }
    }
}
