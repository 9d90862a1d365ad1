namespace BrariRel.Data
{
    /// <summary>
    /// BrariRelファイルの種類
    /// </summary>
    public enum BrariRelTypes
    {
        /// <summary>BrariRelファイルではない</summary>
        None,
        /// <summary>パッケージファイル</summary>
        Package
    }
}
