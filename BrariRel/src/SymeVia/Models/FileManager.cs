using System.IO;

namespace SymeVia.Models
{
    /// <summary>
    /// ファイル管理クラス
    /// </summary>
    public static class FileManager
    {
        /// <summary>
        /// ファイルが存在するかどうかを取得します。
        /// </summary>
        /// <param name="path">ファイルのパス</param>
        /// <returns>存在する場合はtrue</returns>
        public static bool FileExists(string path)
        {
            return File.Exists(path);
        }
    }
}
