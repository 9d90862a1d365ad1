namespace SymeVia.Models
{
    /// <summary>
    /// 音源フォーマット種別
    /// </summary>
    public enum AudioType
    {
        /// <summary>wave</summary>
        Wave,
        /// <summary>mp3</summary>
        Mp3,
        /// <summary>wma</summary>
        Wma,
        /// <summary>m4a</summary>
        M4a
    }
}
