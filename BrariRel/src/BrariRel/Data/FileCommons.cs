using System.Collections.ObjectModel;

using BrariRel.Object;

namespace BrariRel.Data
{
    /// <summary>
    /// BrariRelファイル共通定数情報
    /// </summary>
    public class FileCommons
    {
        /// <summary>
        /// 関連付けを登録する拡張子(パッケージファイル)
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_REGISTEXTENSIONS = TBOCommons.TBOP_EXTENSIONS;
    }
}
