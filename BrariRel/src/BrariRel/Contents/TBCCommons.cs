/*
 * Collects shared constants for the content-side formats: file extensions, tables linking
 * extensions to file and content categories, text encodings and fixed lengths. It also holds
 * ShiftData, a reversible byte shift applied in place to a buffer. Both tables take their keys or
 * values from TBC_EXTENSIONS by index, so they stay aligned only while that list keeps its order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace BrariRel.Contents
{
    /// <summary>
    /// BrariRel（Content）共通定数情報
    /// </summary>
    public class TBCCommons
    {
        public static readonly string TBC_BLOCKEXT = ".blk";

        public static readonly string TBC_PROJECTEXT = ".pdata";

        /// <summary>
        /// Order matters, because TBC_SETTABLE and TBC_EXTTABLE pick entries by position.
        /// </summary>
        public static readonly ReadOnlyCollection<string> TBC_EXTENSIONS = Array.AsReadOnly(new[] { ".TBC", ".TBM", ".TBT", ".TBMT" });

        public static readonly ReadOnlyCollection<string> TBC_VEXTENSIONS = Array.AsReadOnly(new[] { ".mp4" });

        /// <summary>
        /// Keys are the upper-case extensions exactly as listed, and the default string comparer is
        /// case-sensitive, so a lookup with ".tbc" finds nothing.
        /// </summary>
        public static readonly Dictionary<string, FileCategory> TBC_SETTABLE = new Dictionary<string, FileCategory>()
        {
            {TBC_EXTENSIONS[0], FileCategory.Content},
            {TBC_EXTENSIONS[1], FileCategory.Movie},
            {TBC_EXTENSIONS[2], FileCategory.Test},
            {TBC_EXTENSIONS[3], FileCategory.TestMovie}
        };

        public static readonly Dictionary<TBCCategory, string> TBC_EXTTABLE = new Dictionary<TBCCategory, string>()
        {
            {TBCCategory.Content, TBC_EXTENSIONS[0]},
            {TBCCategory.Movie, TBC_EXTENSIONS[1]},
            {TBCCategory.Test, TBC_EXTENSIONS[2]},
            {TBCCategory.TestMovie, TBC_EXTENSIONS[3]}
        };

        public static readonly Encoding TBC_ENCODE = Encoding.GetEncoding("Shift-JIS");

        public static readonly Encoding PDATA_ENCODE = Encoding.UTF8;

        protected internal static readonly int TBC_PASSLENGTH = 16;

        protected internal static readonly int TBC_PERIODLENGTH = 16;

        protected internal static readonly int TBC_IDLENGTH = 3;

        protected internal static readonly string TBC_FINALSCREEN = "pcg";

        protected internal static readonly string TBC_SEQUENCE = "pds";

        #region コンテンツシフト
        /// <summary>
        /// コンテンツシフタ
        /// </summary>
        /// <param name="wordsdata">暗号化データ</param>
        /// <param name="isplus">暗号化/復号化</param>
        /// <returns>変換後のデータ</returns>
        internal static Byte[] ShiftData(byte[] wordsdata, bool isplus)
        {
            var dlen = wordsdata.Length;
            var mtable = 0;

            for (int cnt = 0; cnt < dlen; cnt++)
            {
                // Positions 0 to 15 each pick a table value. From position 16 on, the default
                // branch leaves mtable at its last value, 6, so every later byte is shifted by 37.
                switch (cnt)
                {
                    case 0: mtable = 1; break;
                    case 1: mtable = 4; break;
                    case 2: mtable = -2; break;
                    case 3: mtable = 2; break;
                    case 4: mtable = 1; break;
                    case 5: mtable = -1; break;
                    case 6: mtable = -4; break;
                    case 7: mtable = 6; break;
                    case 8: mtable = 1; break;
                    case 9: mtable = 4; break;
                    case 10: mtable = -2; break;
                    case 11: mtable = 2; break;
                    case 12: mtable = 1; break;
                    case 13: mtable = -1; break;
                    case 14: mtable = -4; break;
                    case 15: mtable = 6; break;
                    default: break;
                }

                // The shift is 31 plus the table value: 32 for position 0, 35 for position 1 and
                // 29 for position 2. Byte arithmetic wraps modulo 256, so shifting up and then
                // down restores every byte.
                byte mint = (byte)(31 + mtable);

                if (isplus) wordsdata[cnt] += mint;
                else wordsdata[cnt] -= mint;
            }

            // The input array itself is changed and returned, so a caller holding the buffer sees
            // the shifted bytes.
            return wordsdata;
        }

        #endregion
    }
}
