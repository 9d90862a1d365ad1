/*
 * Shared constants for the object-side formats: the sequence file name that marks a TBO project,
 * groups of file extensions used to build file filters, the encoding used to read the sequence
 * file, and command numbers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace BrariRel.Object
{
    public class TBOCommons
    {
        public static readonly string TBO_SEQUENCE = "Init.CLD";
        /// <summary>
        /// This list covers every entry of TBOL_EXTENSIONS and TBOG_EXTENSIONS, so a filter that
        /// combines it with either group repeats those patterns.
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBO_EXTENSIONS = Array.AsReadOnly(new[] { ".TBO", ".TBON", ".TBO-L", ".TBO-LN", ".TBO-M", ".TBO-MN" });
        public static readonly ReadOnlyCollection<string> TBOL_EXTENSIONS = Array.AsReadOnly(new[] { ".TBO-L", ".TBO-LN", ".TBO-M", ".TBO-MN" });
        public static readonly ReadOnlyCollection<string> TBOG_EXTENSIONS = Array.AsReadOnly(new[] { ".TBO", ".TBON" });
        public static readonly ReadOnlyCollection<string> TBOM_EXTENSIONS = Array.AsReadOnly(new[] { ".TBCD", ".TBCDN" });
        public static readonly ReadOnlyCollection<string> TBOP_EXTENSIONS = Array.AsReadOnly(new[] { ".TBPK" });
        public static readonly Encoding TBO_ENCODE = Encoding.GetEncoding("Shift-JIS");

        /// <summary>
        /// コマンド意味：共通
        /// </summary>
        internal static readonly int TBO_COMMON = 100;

        /// <summary>
        /// コマンド意味：ポーズ
        /// </summary>
        internal static readonly int TBO_PAUSE = 300;
    }
}
