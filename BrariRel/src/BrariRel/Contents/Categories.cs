namespace BrariRel.Contents
{
    /// <summary>
    /// ファイルのカテゴリ
    /// </summary>
    public enum FileCategory
    {
        /// <summary>対応していない</summary>
        None,
        /// <summary>コンテンツ</summary>
        Content,
        /// <summary>動画</summary>
        Movie,
        /// <summary>テスト</summary>
        Test,
        /// <summary>動画テスト</summary>
        TestMovie
    }

    /// <summary>
    /// TBCのカテゴリ
    /// </summary>
    public enum TBCCategory
    {
        /// <summary>コンテンツ</summary>
        Content,
        /// <summary>動画</summary>
        Movie,
        /// <summary>テスト</summary>
        Test,
        /// <summary>動画テスト</summary>
        TestMovie
    }
}
