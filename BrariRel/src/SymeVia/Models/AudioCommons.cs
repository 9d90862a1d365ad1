using System.Collections.Generic;

namespace SymeVia.Models
{
    /// <summary>
    /// Audioログ共通定義クラス
    /// </summary>
    public abstract class AudioCommons
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected AudioCommons() { }

        /// <summary>
        /// Audio拡張子に対するAudioログの音源フォーマット種別辞書
        /// </summary>
        public static readonly Dictionary<string, AudioType> AUDIOTOTYPE_TABLE = new Dictionary<string, AudioType>() {
            { ".wav", AudioType.Wave },
            { ".wave", AudioType.Wave },
            { ".mp3", AudioType.Mp3 },
            { ".wma", AudioType.Wma },
            { ".m4a", AudioType.M4a },
        };
    }
}
