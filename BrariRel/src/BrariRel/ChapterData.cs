namespace BrariRel
{
    /// <summary>
    /// 表示章节信息的类型。
    /// </summary>
    public class ChapterData
    {
        /// <summary>
        /// 获取章节的编号。
        /// </summary>
        public int Number { get; private set; }

        /// <summary>
        /// 获取章节的名称。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// 初始化 <see cref="ChapterData"/> 类的新实例。
        /// </summary>
        /// <param name="number">章节的编号。</param>
        /// <param name="name">章节的名称。</param>
        public ChapterData(int number, string name)
        {
            Number = number;
            Name = name;
        }

        public override string ToString()
        {
            // Returning only the name makes list and combo box controls display the chapter name
            // rather than its number.
            return Name;
        }
    }
}
