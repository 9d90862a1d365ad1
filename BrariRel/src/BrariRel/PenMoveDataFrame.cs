/*
 * Holds one pen-movement frame in one of two layouts, tagged by Type. The nine-argument
 * constructor fills the TBC fields, the three-argument one fills only X, Y and Command and marks
 * TBO, and a default-constructed value has Type None with every field zero. The Get methods turn
 * X/Y and Width/Height into WPF or System.Drawing points and sizes. Equals and GetHashCode read
 * only the fields that belong to the frame's own layout, so both must be changed together.
 */
using System;
using System.Drawing;
using swm = System.Windows;

namespace BrariRel
{
    /// <summary>
    /// 表示画笔移动数据帧的结构体。
    /// </summary>
    public struct PenMoveDataFrame
    {
        /// <summary>
        /// 表示数据帧类型的枚举。
        /// </summary>
        public enum DataType
        {
            /// <summary>
            /// 不是数据帧。
            /// </summary>
            None,
            /// <summary>
            /// 老格式数据帧。
            /// </summary>
            TBO,
            /// <summary>
            /// 新格式数据帧。
            /// </summary>
            TBC
        }

        /// <summary>
        /// 获取数据帧的类型。
        /// </summary>
        public DataType Type { get; }

        #region 新格式字段值

        /// <summary>
        /// 获取时间。
        /// </summary>
        public int Time { get; }
        /// <summary>
        /// 获取 X 坐标。
        /// </summary>
        public ushort X { get; }
        /// <summary>
        /// 获取 Y 坐标。
        /// </summary>
        public ushort Y { get; }
        /// <summary>
        /// 获取 RGB 颜色值。
        /// </summary>
        public int Color { get; }
        /// <summary>
        /// 获取线条宽度。
        /// </summary>
        public ushort Width { get; }
        /// <summary>
        /// 获取线条高度。
        /// </summary>
        public ushort Height { get; }
        /// <summary>
        /// 获取线条形状。
        /// </summary>
        public byte Shape { get; }
        /// <summary>
        /// 获取光标点。
        /// </summary>
        public ushort Cursor { get; }
        /// <summary>
        /// 获取状态码。
        /// </summary>
        public byte State { get; }
        #endregion

        #region 老格式字段值
        /// <summary>
        /// 获取命令码。
        /// </summary>
        public int Command { get; }
        #endregion

        /// <summary>
        /// 初始化一个新格式的 <see cref="PenMoveDataFrame"/> 结构体实例。
        /// </summary>
        /// <param name="time">时间。</param>
        /// <param name="x">X 坐标。</param>
        /// <param name="y">Y 坐标。</param>
        /// <param name="color">RGB 颜色值。</param>
        /// <param name="width">线条宽度。</param>
        /// <param name="height">线条高度。</param>
        /// <param name="shape">线条形状。</param>
        /// <param name="cursor">光标点。</param>
        /// <param name="state">状态码。</param>
        public PenMoveDataFrame(int time, ushort x, ushort y, int color, ushort width, ushort height, byte shape, ushort cursor, byte state)
        {
            // Assigning default first zeroes every auto-property, so Command, which this layout
            // never sets, reads as 0; a struct constructor must also assign all fields before it
            // returns.
            this = default(PenMoveDataFrame);
            Type = DataType.TBC;
            Time = time;
            X = x;
            Y = y;
            Color = color;
            Width = width;
            Height = height;
            Shape = shape;
            Cursor = cursor;
            State = state;
        }

        /// <summary>
        /// 初始化一个老格式的 <see cref="PenMoveDataFrame"/> 结构体实例。
        /// </summary>
        /// <param name="x">X 坐标。</param>
        /// <param name="y">Y 坐标。</param>
        /// <param name="command">命令码。</param>
        public PenMoveDataFrame(int x, int y, int command)
        {
            // Clearing the struct leaves Time, Color, Width, Height, Shape, Cursor and State at
            // zero for a TBO frame.
            this = default(PenMoveDataFrame);
            Type = DataType.TBO;
            // The unchecked cast keeps only the low 16 bits, so 70000 becomes 4464 and -1 becomes
            // 65535.
            X = (ushort)x;
            Y = (ushort)y;
            Command = command;
        }

        /// <summary>
        /// 从数据帧中获取 <see cref="System.Windows.Point"/> 类型的坐标点。
        /// </summary>
        /// <returns>一个坐标点对象。</returns>
        public swm.Point GetPoint()
        {
            return new swm.Point(X, Y);
        }

        /// <summary>
        /// Here Point resolves to System.Drawing.Point because of the using directives, giving
        /// integer coordinates for GDI+ drawing instead of the double-based WPF point.
        /// </summary>
        public Point GetPointDraw()
        {
            return new Point(X, Y);
        }

        /// <summary>
        /// 从数据帧中获取 <see cref="System.Windows.Size"/> 类型的尺寸。
        /// </summary>
        /// <returns>一个尺寸对象。</returns>
        public swm.Size GetSize()
        {
            // Width and Height are ushort and so never negative, which keeps the WPF Size
            // constructor from rejecting them.
            return new swm.Size(Width, Height);
        }

        /// <summary>
        /// Size here is System.Drawing.Size, the integer counterpart of GetSize.
        /// </summary>
        public Size GetSizeDraw()
        {
            return new Size(Width, Height);
        }

        public override bool Equals(object obj)
        {
            // The exact type check also rejects boxed values of other structs before the unboxing
            // cast below.
            if ((null == obj) || (this.GetType() != obj.GetType()))
            {
                return false;
            }

            PenMoveDataFrame param = (PenMoveDataFrame)obj;

            // The case is chosen by this frame's Type, and each case also compares param.Type, so
            // a TBO and a TBC frame with the same X and Y are never equal.
            switch (Type)
            {
                case DataType.TBO:
                    if (Type == param.Type && param.X == X && param.Y == Y && param.Command == Command)
                    {
                        return true;
                    }
                    break;
                case DataType.TBC:
                    // Time is not compared, matching GetHashCode, so two TBC frames that differ
                    // only in Time count as equal.
                    if (Type == param.Type
                        && X == param.X
                        && Y == param.Y
                        && Color == param.Color
                        && Width == param.Width
                        && Height == param.Height
                        && Shape == param.Shape
                        && Cursor == param.Cursor
                        && State == param.State)
                    {
                        return true;
                    }
                    break;
                // A None frame equals any other None frame, whatever its fields hold.
                case DataType.None:
                    if (Type == param.Type)
                    {
                        return true;
                    }
                    break;
            }

            // Reached when a case's comparison fails or when Type holds a value outside the three
            // named members.
            return false;
        }

        /// <summary>
        /// Each case XORs exactly the fields its Equals case compares, so equal frames always
        /// produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            switch (Type)
            {
                case DataType.None:
                    return Type.GetHashCode();
                case DataType.TBO:
                    return Type.GetHashCode() ^ X.GetHashCode() ^ Y.GetHashCode() ^ Command.GetHashCode();
                case DataType.TBC:
                    return Type.GetHashCode() ^ X.GetHashCode() ^ Y.GetHashCode() ^ Color.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode() ^ Shape.GetHashCode() ^ Cursor.GetHashCode() ^ State.GetHashCode();
                // Only a Type cast from an unnamed number lands here, and then every field is
                // mixed in.
                default:
                    return Type.GetHashCode() ^ X.GetHashCode() ^ Y.GetHashCode() ^ Command.GetHashCode() ^ Color.GetHashCode() ^ Width.GetHashCode() ^ Height.GetHashCode() ^ Shape.GetHashCode() ^ Cursor.GetHashCode() ^ State.GetHashCode();
            }
        }
    }
}
