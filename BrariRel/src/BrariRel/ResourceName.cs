namespace BrariRel
{
    /// <summary>
    /// 包含各类资源文件名称的结构体。
    /// </summary>
    public struct ResourceName
    {
        /// <summary>
        /// 获取背景图文件名。
        /// </summary>
        public string Background { get; set; }
        /// <summary>
        /// 获取工具控制流文件名。
        /// </summary>
        public string Control { get; set; }
        /// <summary>
        /// 获取输入流文件名。
        /// </summary>
        public string Drawing { get; set; }
        /// <summary>
        /// 获取音频文件名。
        /// </summary>
        public string Audio { get; set; }
    }
}
