namespace BrariRel
{
    /// <summary>
    /// ブロックの種類(シーケンス、.pdataの1バイト)
    /// </summary>
    public enum BlockCategory : byte
    {
        /// <summary>なし</summary>
        None = 0,
        /// <summary>通常</summary>
        Common = 1,
        /// <summary>ポーズ</summary>
        Pause = 2
    }

    /// <summary>
    /// BrariRelのカテゴリ
    /// </summary>
    public enum TBCategory
    {
        /// <summary>なし</summary>
        None,
        /// <summary>TBOプロジェクト</summary>
        TBO,
        /// <summary>TBCプロジェクト</summary>
        TBC
    }
}
