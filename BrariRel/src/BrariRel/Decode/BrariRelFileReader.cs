/*
 * Reads package files, which are ZIP archives. FileIdentify decides from the extension alone
 * whether a path is a package. ReadPack calls it first, then extracts every entry under one
 * destination folder. Each entry's resolved path must stay inside that folder. Any failure during
 * extraction, including a rejected entry, reaches the caller as a TBOReadException that wraps the
 * original exception. The reader keeps no state between calls, so Dispose has nothing to release.
 */
using System;
using System.IO;
using System.IO.Compression;

using BrariRel.Data;
using BrariRel.Object;

namespace BrariRel.Decode
{
    /// <summary>
    /// BrariRelファイル(パッケージ)の読み込みを担うクラスです。
    /// パッケージ(.TBPK)はZIP形式の書庫です。
    /// </summary>
    public class BrariRelFileReader : IDisposable
    {
        /// <summary>
        /// 指定したファイルの種類を取得します。
        /// </summary>
        /// <param name="path">ファイルのパス</param>
        /// <returns>パッケージの拡張子の場合は「BrariRelTypes.Package」</returns>
        public static BrariRelTypes FileIdentify(string path)
        {
            // Path.GetExtension returns the extension with its leading dot. Upper-casing it makes
            // the match against TBOP_EXTENSIONS independent of how the file name is cased.
            string extension = Path.GetExtension(path).ToUpper();
            return TBOCommons.TBOP_EXTENSIONS.Contains(extension) ? BrariRelTypes.Package : BrariRelTypes.None;
        }

        /// <summary>
        /// パッケージを展開します。
        /// </summary>
        /// <param name="packpath">パッケージファイルのパス</param>
        /// <param name="destdir">展開先フォルダ(空文字の場合はパッケージと同じフォルダ)</param>
        /// <returns>展開した場合はtrue パッケージではない場合はfalse</returns>
        public bool ReadPack(string packpath, string destdir)
        {
            // A path whose extension is not a package extension returns false without touching the
            // file system.
            if (FileIdentify(packpath) != BrariRelTypes.Package) return false;

            // An empty or null destination falls back to the folder that holds the package. The
            // package path is made absolute first, so a bare file name still yields a folder.
            if (string.IsNullOrEmpty(destdir)) destdir = Path.GetDirectoryName(Path.GetFullPath(packpath));
            // The base path always ends in exactly one separator. This keeps the later prefix test
            // from accepting a sibling folder with a longer name: "C:\out\" is not a prefix of
            // "C:\output\a.txt", while "C:\out" would be.
            string basedir = Path.GetFullPath(destdir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            try
            {
                // The archive is opened read-only and closed when the using block ends, whether
                // extraction succeeds or throws.
                using (ZipArchive archive = ZipFile.OpenRead(packpath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Combining with the entry name and then normalising resolves any ".."
                        // segments. The StartsWith test below therefore sees the real target
                        // location.
                        string fullpath = Path.GetFullPath(Path.Combine(basedir, entry.FullName));
                        // 展開先フォルダの外に出るエントリは展開しない
                        if (!fullpath.StartsWith(basedir, StringComparison.OrdinalIgnoreCase))
                            throw new InvalidDataException("Invalid entry name in package: " + entry.FullName);

                        // Parent folders are created for every entry before writing. Files in
                        // nested folders can then be extracted even when the archive has no
                        // separate folder entries.
                        Directory.CreateDirectory(Path.GetDirectoryName(fullpath));
                        // フォルダのエントリは名前が空
                        if (!string.IsNullOrEmpty(entry.Name)) entry.ExtractToFile(fullpath, true);
                    }
                }
            }
            catch (Exception e)
            {
                // Every exception, including the InvalidDataException thrown above for an escaping
                // entry, is rethrown as TBOReadException with the original as inner exception.
                // Files already extracted before the failure stay on disk.
                throw new TBOReadException("Package read error: " + e.Message, e);
            }

            // True means every entry was processed without an exception.
            return true;
        }

        #region IDisposable メンバー

        /// <summary>
        /// 保持するリソースはありません。
        /// </summary>
        public void Dispose()
        {
            // Dispose exists so the reader can be used in a using block. The class holds no
            // resources.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
