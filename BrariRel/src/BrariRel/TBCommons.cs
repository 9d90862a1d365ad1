/*
 * Builds file dialog filter strings from the extension lists in TBCCommons and TBOCommons, and
 * tells a project folder's kind from the files it holds. Each filter is a semicolon-joined list of
 * "*ext" patterns, written as "(patterns)|patterns" so the same list serves as both the shown
 * description and the match pattern.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;

using BrariRel.Object;
using BrariRel.Contents;

namespace BrariRel
{
    /// <summary>
    /// BrariRel共通定数情報
    /// </summary>
    public class TBCommons
    {
        public static readonly string TB_NAME = "BrariRel";
        /// <summary>
        /// Image and audio extension lists that TBOProjectReader uses to pair files with a .pmd
        /// drawing; entries are lower case and are matched exactly.
        /// </summary>
        public static readonly ReadOnlyCollection<string> TB_IEXTENSIONS = Array.AsReadOnly(new[] { ".jpg", ".jpeg", ".png", ".bmp" });
        public static readonly ReadOnlyCollection<string> TB_AEXTENSIONS = Array.AsReadOnly(new[] { ".mp3", ".wave", ".wav" });
        public static readonly ReadOnlyCollection<string> TB_VEXTENSIONS = Array.AsReadOnly(new[] { ".mp4" });
        public static readonly string TB_DEXTENSION = ".pmd";
        public static readonly string TB_OEXTENSION = ".bcd";

        /// <summary>
        /// BrariRelのファイルフィルタを取得する
        /// </summary>
        /// <param name="withPack">パッケージファイルを含むかどうか</param>
        /// <returns>ファイルフィルタ文字列</returns>
        public static string GetTBFilter(bool withPack)
        {
            var tmpstr = string.Empty;

            // With withPack false the result is "(*.TBC;...;*.TBO-MN)|*.TBC;...;*.TBO-MN"; with
            // true, "*.TBPK" is added at the end.
            foreach (var item in TBCCommons.TBC_EXTENSIONS)
            {
                tmpstr += $"*{item};";
            }

            foreach (var item in TBOCommons.TBO_EXTENSIONS)
            {
                tmpstr += $"*{item};";
            }

            if (withPack) foreach (var item in TBOCommons.TBOP_EXTENSIONS) tmpstr += $"*{item};";

            tmpstr = tmpstr.TrimEnd(';');

            return $"({tmpstr})|{tmpstr}";
        }

        /// <summary>
        /// プロジェクトからBrariRelのカテゴリを取得する
        /// </summary>
        /// <param name="fpath">プロジェクトのパス</param>
        /// <returns> BrariRelのカテゴリ</returns>
        public static TBCategory GetTBCategoryFromProject(string fpath)
        {
            // The sequence file is checked first, so a folder holding both Init.CLD and a .pdata
            // file counts as TBO. None means neither was found.
            if (File.Exists(Path.Combine(fpath, TBOCommons.TBO_SEQUENCE))) return TBCategory.TBO;

            if (Directory.EnumerateFiles(fpath, $"*{TBCCommons.TBC_PROJECTEXT}", SearchOption.TopDirectoryOnly).ToList().Count > 0) return TBCategory.TBC;

            return TBCategory.None;
        }

        /// <summary>
        /// Appends patterns in the order of the given categories, duplicates included. Common
        /// already covers every Local and Global extension, so passing Common together with Local
        /// repeats the Local patterns.
        /// </summary>
        public static string GetTBFilter(IList<TBOCategory> tbocatelist, IList<TBCCategory> tbccatelist)
        {
            var tmpstr = string.Empty;

            foreach (var item in tbocatelist)
            {
                switch (item)
                {
                    case TBOCategory.Common:
                        foreach (var exts in TBOCommons.TBO_EXTENSIONS) tmpstr += $"*{exts};";
                        break;
                    case TBOCategory.Local:
                        foreach (var exts in TBOCommons.TBOL_EXTENSIONS) tmpstr += $"*{exts};";
                        break;
                    case TBOCategory.Global:
                        foreach (var exts in TBOCommons.TBOG_EXTENSIONS) tmpstr += $"*{exts};";
                        break;
                    case TBOCategory.Media:
                        foreach (var exts in TBOCommons.TBOM_EXTENSIONS) tmpstr += $"*{exts};";
                        break;
                    case TBOCategory.Package:
                        foreach (var exts in TBOCommons.TBOP_EXTENSIONS) tmpstr += $"*{exts};";
                        break;
                    default:
                        break;
                }
            }

            // Each of the four content categories adds its single extension through TBC_EXTTABLE;
            // any other value adds nothing.
            foreach (var item in tbccatelist)
            {
                switch (item)
                {
                    case TBCCategory.Content:
                    case TBCCategory.Test:
                    case TBCCategory.Movie:
                    case TBCCategory.TestMovie:
                        tmpstr += $"*{TBCCommons.TBC_EXTTABLE[item]};";
                        break;
                    default:
                        break;
                }
            }

            // With both lists empty, or holding only unknown values, the result is "()|".
            tmpstr = tmpstr.TrimEnd(';');

            return $"({tmpstr})|{tmpstr}";
        }
    }
}
