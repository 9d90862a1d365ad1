using System.Collections.ObjectModel;

namespace EvriNex.Model
{
    /// <summary>
    /// 共通定義クラス
    /// </summary>
    class tbpCommon
    {
        /// <summary>Image extension list</summary>
        public static readonly ReadOnlyCollection<string> IMAGE_EXTENSIONS =
            new ReadOnlyCollection<string>(new[] { ".png", ".jpg", ".jpeg", ".bmp" });

        /// <summary>Video extension list</summary>
        public static readonly ReadOnlyCollection<string> VIDEO_EXTENSIONS =
            new ReadOnlyCollection<string>(new[] { ".mp4" });

        /// <summary>Unarchiver exe</summary>
        public static readonly string UNTBPK_EXE = "untbpk.exe";
    }
}
