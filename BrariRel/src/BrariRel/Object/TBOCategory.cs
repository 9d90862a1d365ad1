namespace BrariRel.Object
{
    /// <summary>
    /// TBOのカテゴリ
    /// </summary>
    public enum TBOCategory
    {
        /// <summary>共通</summary>
        Common,
        /// <summary>ローカル</summary>
        Local,
        /// <summary>グローバル</summary>
        Global,
        /// <summary>メディア</summary>
        Media,
        /// <summary>パッケージ</summary>
        Package
    }
}
