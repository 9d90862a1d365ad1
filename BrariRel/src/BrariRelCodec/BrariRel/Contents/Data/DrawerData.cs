/*
 * Holds static lookup tables shared by drawer data types. ColorPositionTable is keyed by each
 * color's ARGB integer, so any Color with the same ARGB value, named or not, finds the same entry.
 * The positions step by 32 from 0 to 192, and CP_RAINBOW continues that sequence at 224.
 * SizePointTable maps each of the six sizes to a Point, and because Size compares by width and
 * height, an equal Size built elsewhere finds the same entry.
 */
using System.Collections.Generic;
using System.Drawing;

namespace BrariRelCodec.BrariRel.Contents.Data
{
    /// <summary>
    /// Drawerデータクラス
    /// </summary>
    public abstract class DrawerData
    {
        internal const int CP_RAINBOW = 224;             // Color Position RainBow

        internal static Dictionary<int, int> ColorPositionTable = new Dictionary<int, int> {
            { Color.Red.ToArgb(), 0 },
            { Color.Blue.ToArgb(), 32 },
            { Color.Black.ToArgb(), 64 },
            { Color.Green.ToArgb(), 96 },
            { Color.Yellow.ToArgb(), 128 },
            { Color.White.ToArgb(), 160 },
            { Color.FromArgb(255, 255, 29, 255).ToArgb(), 192 },
        };

        internal static Size EE_Small = new Size(4, 4);
        internal static Size EE_Medium = new Size(8, 8);
        internal static Size EE_Large = new Size(16, 16);

        internal static Size NE_Small = new Size(31, 19);
        internal static Size NE_Medium = new Size(46, 28);
        internal static Size NE_Large = new Size(62, 38);

        internal static Dictionary<Size, Point> SizePointTable = new Dictionary<Size, Point> {
            { EE_Small, new Point(148, 275) },
            { EE_Medium, new Point(140, 275) },
            { EE_Large, new Point(124, 275) },
            { NE_Small, new Point(124, 256) },
            { NE_Medium, new Point(0, 294) },
            { NE_Large, new Point(0, 256) },
        };

        /// <summary>
        /// コンストラクタ
        /// </summary>
        protected DrawerData() { }
    }
}
