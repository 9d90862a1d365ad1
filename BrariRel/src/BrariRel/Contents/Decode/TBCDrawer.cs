/*
 * Replays a recorded list of pen-move frames onto three layers: a solid layer for finished
 * strokes, a middle layer for the live preview of a shape being dragged, and a cursor layer for
 * the pen sprite. Callers can draw the whole list, the leading frames whose Time is not above
 * zero, or an index or millisecond range, and every path ends in Drawing, which updates cursor,
 * then solid, then middle. The Last* and StartMiddleData frames carry state between calls, so
 * consecutive ranges continue where the previous one stopped. A range that runs backwards resets
 * that state and clears all layers before redrawing from frame 0.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using BrariRel.Contents.Data;
using BrariRelCodec.BrariRel.Contents.Data;

namespace BrariRel.Contents.Decode
{
    public class TBCDrawer
    {
        #region Fields

        /// <summary>
        /// Sprite sheet for the cursor layer; GetCursorClip returns source rectangles inside it.
        /// </summary>
        private Bitmap cursorImage;

        #endregion

        #region Properties

        public IList<PenMoveDataFrame> PmdList { get; private set; }

        /// <summary>
        /// Count of PmdList taken once in the constructor; all range checks and the millisecond
        /// search use this value rather than the list's live count.
        /// </summary>
        public int PmdCount { get; private set; }

        public Size DrawSize { get; private set; }

        /// <summary>
        /// Time of the final frame, or 0 when there is no list or it is empty.
        /// </summary>
        public int PmdTime
        {
            get
            {
                if (PmdList != null && PmdCount != 0)
                    return PmdList[PmdCount - 1].Time;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Index where DrawPreWrite stopped. The next DrawRange raises its start to this value and
        /// then resets it to 0, so it is used only once.
        /// </summary>
        protected int PrewriteIndex { get; private set; }

        #endregion

        #region DrawingData

        /// <summary>
        /// Frame last drawn on the cursor layer; DrawCursor uses it to skip repeats and to know
        /// which area to erase.
        /// </summary>
        protected internal PenMoveDataFrame LastCursorData { get; private set; }

        /// <summary>
        /// Frame last previewed on the middle layer; an identical frame is not redrawn.
        /// </summary>
        protected internal PenMoveDataFrame LastMiddleData { get; private set; }

        /// <summary>
        /// Previous frame seen by DrawSolid. Free and marker strokes join it to the current frame,
        /// and when a shape closes it supplies the shape's end point.
        /// </summary>
        protected internal PenMoveDataFrame LastSolidData { get; private set; }

        /// <summary>
        /// First frame of a shape that is still open. A Type of 0, its state after DataInit, means
        /// no shape is pending.
        /// </summary>
        protected internal PenMoveDataFrame StartMiddleData { get; private set; }

        #endregion

        #region Constructors

        public TBCDrawer(IList<PenMoveDataFrame> pmdlist, Size drawsize)
        {
            // A null list is rejected; an empty list is accepted and later draw calls return
            // early.
            if (pmdlist == null)
                throw new TBCDrawException("Draw data is null", 0);

            this.PmdList = pmdlist;
            this.PmdCount = pmdlist.Count;
            this.DrawSize = drawsize;
            DataInit();
            this.cursorImage = BrariRelCodec.Properties.Resources.tbccursor;
        }

        #endregion

        #region Methods

        #region Size

        /// <summary>
        /// Returns all carried frames to their defaults, so the next frames are drawn as if replay
        /// started fresh: no previous stroke point, no cursor to erase and no open shape.
        /// </summary>
        private void DataInit()
        {
            this.LastSolidData = default(PenMoveDataFrame);
            this.LastCursorData = default(PenMoveDataFrame);
            this.LastMiddleData = default(PenMoveDataFrame);
            this.StartMiddleData = default(PenMoveDataFrame);
        }

        public void SetDrawSize(Size drawsize)
        {
            this.DrawSize = drawsize;
        }

        #endregion

        #region Draw

        /// <summary>
        /// Draws every frame in one pass from the current carried state; it neither resets that
        /// state nor clears the layers. The empty check matters because Drawing indexes the last
        /// element.
        /// </summary>
        public void DrawAll(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor)
        {
            if (this.PmdCount == 0)
                return;

            Drawing(solid, middle, cursor, this.PmdList);
        }

        /// <summary>
        /// Draws the frames that come before the first frame with Time above 0. For example, with
        /// times [0,0,0,5,…] the loop stops at index 3, rangeend becomes 2 and DrawRange draws
        /// frames 0 and 1. Frame 2 is left for the next range, which starts there because of
        /// PrewriteIndex.
        /// </summary>
        public void DrawPreWrite(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor)
        {
            int rangestart = 0;
            int rangeend = 0;

            for (int con = 0; con < this.PmdList.Count; con++)
            {
                if (this.PmdList[con].Time > 0)
                {
                    rangeend = con - 1;
                    break;
                }
            }
            // Nothing is drawn when the first frame already has Time above 0 (rangeend -1), when
            // only one frame precedes it (rangeend 0), or when no frame has Time above 0.
            if (rangeend <= 0)
                return;

            DrawRange(solid, middle, cursor, rangestart, rangeend);
            // Set after drawing, so the next DrawRange starts after the frames drawn here.
            this.PrewriteIndex = rangeend;
        }

        /// <summary>
        /// Draws the half-open index range [start, end): frame end itself is not drawn. Both bounds
        /// must be below PmdCount. Drawing continues from the state left by the previous call.
        /// </summary>
        public void DrawRange(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor, int start, int end)
        {
            if (this.PrewriteIndex > 0)
            {
                // A pending PrewriteIndex moves start past the frames DrawPreWrite already drew,
                // so they are not applied twice.
                start = Math.Max(start, this.PrewriteIndex);
                PrewriteIndex = 0;
            }

            if (start == end || start >= this.PmdCount || end >= this.PmdCount)
                return;

            // A backwards range means seeking back. State is reset, every layer is cleared and
            // drawing restarts at frame 0. For example, start 50 and end 20 redraws frames 0 to
            // 19. On this path all three layers must be non-null, unlike in Drawing.
            if (start > end)
            {
                DataInit();
                solid.Clear();
                middle.Clear();
                cursor.Clear();
                start = 0;
                // Seeking back to 0 redraws only the pre-write frames.
                if (end == 0)
                {
                    DrawPreWrite(solid, middle, cursor);
                    return;
                }
            }

            // Copies frames start through end-1. This list is never empty after the checks above,
            // which Drawing relies on.
            List<PenMoveDataFrame> data = this.PmdList.Skip(start).Take(end - start).ToList();

            if (data.Count == 0)
                return;

            Drawing(solid, middle, cursor, data);
        }

        /// <summary>
        /// Converts a millisecond window into indices for DrawRange. datastart is the first frame
        /// with Time at or above start, and dataend is the first frame with Time above end. With
        /// times [0,10,20,30], start 10 and end 20 give indices 1 and 3, which draws the frames at
        /// 10 and 20. An index that is not found falls back to the last frame.
        /// </summary>
        public void DrawRangeMilli(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor, int start, int end)
        {
            int datastart = -1;
            int dataend = -1;
            for (int con = 0; con < this.PmdCount; con++)
            {
                if (datastart < 0)
                    if (this.PmdList[con].Time >= start)
                        datastart = con;
                if (dataend < 0)
                    if (this.PmdList[con].Time > end)
                        dataend = con;
                // The scan stops as soon as both indices have been found.
                if (datastart >= 0 && dataend >= 0)
                    break;
            }
            if (datastart < 0)
                datastart = this.PmdCount - 1;
            if (dataend < 0)
                dataend = this.PmdCount - 1;

            DrawRange(solid, middle, cursor, datastart, dataend);
        }

        /// <summary>
        /// The order is needed. The cursor shows the batch's last frame. DrawSolid then walks every
        /// frame and may open or close a shape. The middle preview runs afterwards, so it sees the
        /// shape state DrawSolid left. Any layer passed as null is skipped, but drawlist must not
        /// be empty.
        /// </summary>
        protected internal void Drawing(DrawableBitmap solid, DrawableBitmap middle, DrawableBitmap cursor, IList<PenMoveDataFrame> drawlist)
        {
            if (cursor != null)
                DrawCursor(cursor, drawlist[drawlist.Count - 1]);

            bool drawing = false;
            if (solid != null)
                drawing = DrawSolid(solid, drawlist);

            if (middle != null)
            {
                // A preview is drawn only while a shape is still open after the solid pass. It
                // stretches from the shape's first frame to this batch's last frame.
                if (this.StartMiddleData.Type != 0)
                    DrawMiddle(middle, drawlist[drawlist.Count - 1]);

                // When a shape was committed to the solid layer in this batch, the preview is
                // wiped so the shape is not shown on both layers.
                if (drawing)
                    middle.Clear();
            }
        }

        #endregion

        #region Cursor

        /// <summary>
        /// Moves the cursor sprite to the frame's position. If the frame has a sprite, it is drawn
        /// fresh or redrawn over the previous sprite's area. If the frame has none but the previous
        /// one did, the old area is cleared.
        /// </summary>
        protected internal void DrawCursor(DrawableBitmap cursor, PenMoveDataFrame drawdata)
        {
            if (LastCursorData.Equals(drawdata))
                return;

            Rectangle drawclip = GetCursorClip(drawdata);
            // The previous clip's location is a sprite-sheet coordinate. Only its size is kept
            // below, and its location is replaced by the previous frame's screen point so the
            // right area is erased.
            Rectangle lastclip = GetCursorClip(LastCursorData);

            if (!drawclip.Size.IsEmpty)
            {
                drawclip.Width -= 1;
                drawclip.Height -= 1;
                if (lastclip.Size.IsEmpty)
                {
                    cursor.DrawImage(drawdata.GetPointDraw(), this.cursorImage, drawclip);
                }
                else
                {
                    lastclip.Location = LastCursorData.GetPointDraw();
                    cursor.RedrawImage(drawdata.GetPointDraw(), lastclip, this.cursorImage, drawclip);
                }
            }
            else if (!lastclip.Size.IsEmpty)
            {
                lastclip.Location = this.LastCursorData.GetPointDraw();
                cursor.ClearRect(lastclip);
            }

            this.LastCursorData = drawdata;
        }

        /// <summary>
        /// Selects the sprite-sheet tile for a frame. The shape group and cursor kind choose the X
        /// offset, and the colour chooses the Y row through GetCursorColorPosition. Eraser tiles
        /// are sized from the frame's Width and Height through SizePointTable. An empty rectangle
        /// means the frame shows no cursor. Cursor is narrowed to its low byte before the lookup.
        /// </summary>
        private Rectangle GetCursorClip(PenMoveDataFrame data)
        {
            PC_TYPE ctype = (PC_TYPE)(byte)data.Cursor;
            PF_TYPE otype = (PF_TYPE)data.Shape;

            switch (otype)
            {
                case PF_TYPE.Free:
                    switch (ctype)
                    {
                        case PC_TYPE.Magic: return new Rectangle(0, GetCursorColorPosition(data.Color), 32, 32);
                        case PC_TYPE.Chalk: return new Rectangle(64, GetCursorColorPosition(data.Color), 32, 32);
                        case PC_TYPE.Arrow: return new Rectangle(32, GetCursorColorPosition(data.Color), 32, 32);
                        default: return System.Drawing.Rectangle.Empty;
                    }
                case PF_TYPE.Marker:
                    switch (ctype)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Chalk:
                        case PC_TYPE.Arrow:
                            return new Rectangle(192, GetCursorColorPosition(data.Color), 32, 32);
                        default:
                            return System.Drawing.Rectangle.Empty;
                    }
                case PF_TYPE.Highlight:
                case PF_TYPE.Straight:
                case PF_TYPE.Double:
                case PF_TYPE.Dotted:
                case PF_TYPE.Wavy:
                case PF_TYPE.Rect:
                case PF_TYPE.RectFill:
                    switch (ctype)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Chalk:
                        case PC_TYPE.Arrow:
                            return new Rectangle(160, GetCursorColorPosition(data.Color), 32, 32);
                        default:
                            return System.Drawing.Rectangle.Empty;
                    }
                case PF_TYPE.Circle:
                case PF_TYPE.CircleFill:
                    switch (ctype)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Arrow:
                            return new Rectangle(96, GetCursorColorPosition(data.Color), 32, 32);
                        case PC_TYPE.Chalk:
                            return new Rectangle(128, GetCursorColorPosition(data.Color), 32, 32);
                        default:
                            return System.Drawing.Rectangle.Empty;
                    }
                // This eraser ignores the cursor kind and always uses its size tile.
                case PF_TYPE.ExsmallEraser:
                    Size esize = new Size(data.Width, data.Height);
                    return new Rectangle(GetCursorSizePoint(esize), esize);
                case PF_TYPE.Eraser:
                    Size esize2 = new Size(data.Width, data.Height);
                    Point epoint2 = GetCursorSizePoint(esize2);
                    switch (ctype)
                    {
                        case PC_TYPE.Magic:
                        case PC_TYPE.Arrow:
                            return new Rectangle(epoint2, esize2);
                        case PC_TYPE.Chalk:
                            // For the chalk cursor, the tile sits one eraser width to the right of
                            // the size tile.
                            epoint2.X += esize2.Width;
                            return new Rectangle(epoint2, esize2);
                        default:
                            return System.Drawing.Rectangle.Empty;
                    }
                case PF_TYPE.RectErase:
                    // Fixed tile, independent of colour and cursor kind.
                    return new Rectangle(92, 294, 32, 28); 
                default:
                    return System.Drawing.Rectangle.Empty;
            }
        }

        /// <summary>
        /// Maps an ARGB colour to a sprite-sheet row. The alpha is forced to 255 first, so
        /// 0x80FF0000 is looked up as 0xFFFF0000. Colours not in the table fall back to the
        /// CP_RAINBOW row.
        /// </summary>
        private int GetCursorColorPosition(int pcvalue)
        {
            Color color = Color.FromArgb(pcvalue);
            if (color.A != 255)
                pcvalue = Color.FromArgb(255, color).ToArgb();
            if (!DrawerData.ColorPositionTable.ContainsKey(pcvalue))
                return DrawerData.CP_RAINBOW;
            return DrawerData.ColorPositionTable[pcvalue];
        }

        private Point GetCursorSizePoint(Size esize)
        {
            // An eraser size not in the table falls back to one fixed tile position.
            if (!DrawerData.SizePointTable.ContainsKey(esize))
                return new Point(160, 282);
            return DrawerData.SizePointTable[esize];
        }

        #endregion

        #region SolidDraw

        /// <summary>
        /// Applies frames to the solid layer and returns true if at least one shape was committed.
        /// Frames with State 1 extend the current action. Any other State closes an open shape.
        /// LastSolidData is updated for every frame, duplicates included, because the breaks only
        /// leave the switch.
        /// </summary>
        protected internal bool DrawSolid(DrawableBitmap solid, IList<PenMoveDataFrame> drawlist)
        {
            bool isfinished = false;

            foreach (PenMoveDataFrame item in drawlist)
            {
                if (item.State == 1)
                {
                    switch ((PF_TYPE)item.Shape)
                    {
                        case PF_TYPE.Free:
                            if (item.Equals(LastSolidData))
                                break;
                            // A segment is drawn only when the previous frame also had State 1.
                            // The first frame after any other state only sets the stroke's
                            // starting point.
                            if (LastSolidData.State == 1)
                                DrawFree(solid, LastSolidData, item);
                            break;
                        case PF_TYPE.Marker:
                            if (item.Equals(LastSolidData))
                                break;
                            if (LastSolidData.State == 1)
                                DrawFreeMarker(solid, LastSolidData, item);
                            break;
                        case PF_TYPE.Straight:
                        case PF_TYPE.Highlight:
                        case PF_TYPE.Dotted:
                        case PF_TYPE.Double:
                        case PF_TYPE.Wavy:
                        case PF_TYPE.Rect:
                        case PF_TYPE.Circle:
                        case PF_TYPE.RectFill:
                        case PF_TYPE.CircleFill:
                        case PF_TYPE.RectErase:
                            // Only the first frame of a shape is stored. Later frames just advance
                            // LastSolidData, which becomes the end point when the shape closes.
                            if (this.StartMiddleData.Type == 0)
                                this.StartMiddleData = item;
                            break;
                        case PF_TYPE.ExsmallEraser:
                        case PF_TYPE.Eraser:
                            if (item.Equals(LastSolidData))
                                break;
                            // Erasers clear their rectangle at every new frame, with no need for a
                            // previous point.
                            DrawErase(solid, item);
                            break;
                        case PF_TYPE.EraseAll:
                            solid.Clear();
                            break;
                    }
                }
                else
                {
                    if (this.StartMiddleData.Type != 0)
                    {
                        // The shape kind comes from the start frame. The end point is the last
                        // State 1 frame, because LastSolidData has not yet been set to the current
                        // frame.
                        switch ((PF_TYPE)this.StartMiddleData.Shape)
                        {
                            case PF_TYPE.Straight: DrawStraight(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.Highlight: DrawHighlight(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.Dotted: DrawDotted(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.Double: DrawDouble(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.Wavy: DrawWavy(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.Rect: DrawRect(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.Circle: DrawCircle(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.RectFill: DrawRectFill(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.CircleFill: DrawCircleFill(solid, this.StartMiddleData, LastSolidData); break;
                            case PF_TYPE.RectErase: DrawRectErase(solid, this.StartMiddleData, LastSolidData); break;
                        }
                        this.StartMiddleData = default(PenMoveDataFrame);
                        isfinished = true;
                    }
                }
                this.LastSolidData = item;
            }

            return isfinished;
        }

        #endregion

        #region MiddleDraw

        /// <summary>
        /// Rebuilds the preview from scratch: the layer is cleared, then one shape is drawn from
        /// StartMiddleData to drawdata. Unlike DrawSolid, the shape kind is read from drawdata.
        /// RectErase is previewed as a rectangle outline, whereas DrawSolid clears that region.
        /// </summary>
        protected internal void DrawMiddle(DrawableBitmap middle, PenMoveDataFrame drawdata)
        {
            if (this.LastMiddleData.Equals(drawdata))
                return;

            middle.Clear();
            switch ((PF_TYPE)drawdata.Shape)
            {
                case PF_TYPE.Straight: DrawStraight(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.Highlight: DrawHighlight(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.Dotted: DrawDotted(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.Double: DrawDouble(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.Wavy: DrawWavy(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.Rect: DrawRect(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.Circle: DrawCircle(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.RectFill: DrawRectFill(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.CircleFill: DrawCircleFill(middle, this.StartMiddleData, drawdata); break;
                case PF_TYPE.RectErase: DrawRect(middle, this.StartMiddleData, drawdata); break;
            }

            this.LastMiddleData = drawdata;
        }

        #endregion

        #endregion

        #region DrawShape

        /// <summary>
        /// Draws one freehand segment using the start frame's colour, with Height as the pen width.
        /// A Height above 4 also writes a console line, but the segment is still drawn.
        /// </summary>
        private void DrawFree(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            if (startdraw.Height > 4)
                Console.WriteLine("Over: {0}", startdraw.Height);
            dbmp.DrawFree(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        /// <summary>
        /// Draws every frame as one curve. Colour and width come from the last frame, so the list
        /// must not be empty.
        /// </summary>
        private void DrawFreeCurve(DrawableBitmap dbmp, IList<PenMoveDataFrame> drawlist)
        {
            List<PointF> list = new List<PointF>();
            foreach (PenMoveDataFrame item in drawlist)
            {
                list.Add(item.GetPointDraw());
            }
            dbmp.DrawFreeCurve(list.ToArray(), Color.FromArgb(drawlist[drawlist.Count - 1].Color), drawlist[drawlist.Count - 1].Height);
        }

        private void DrawFreeMarker(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawFreeMarker(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        /// <summary>
        /// This and the following shape helpers all take colour and width (Height) from the start
        /// frame. The end frame supplies only the second point.
        /// </summary>
        private void DrawStraight(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawStraight(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawHighlight(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawHighlight(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawDotted(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawDotted(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawWavy(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawWavy(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawDouble(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawDouble(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawRect(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawRectangle(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawCircle(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawCircle(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawRectFill(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawFillRectangle(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        private void DrawCircleFill(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            dbmp.DrawFillCircle(startdraw.GetPointDraw(), enddraw.GetPointDraw(), Color.FromArgb(startdraw.Color), startdraw.Height);
        }

        /// <summary>
        /// Clears the frame's own rectangle, using its draw point and draw size.
        /// </summary>
        private void DrawErase(DrawableBitmap dbmp, PenMoveDataFrame drawdata)
        {
            Rectangle clip = new Rectangle(drawdata.GetPointDraw(), drawdata.GetSizeDraw());
            dbmp.ClearRectWritePixels(clip);
        }

        /// <summary>
        /// Normalizes two opposite corners into a rectangle using the raw X and Y values rather
        /// than GetPointDraw. For example, (30,10) and (10,40) give x 10, y 10, width 20, height
        /// 30.
        /// </summary>
        private void DrawRectErase(DrawableBitmap dbmp, PenMoveDataFrame startdraw, PenMoveDataFrame enddraw)
        {
            int clipX = Math.Min(startdraw.X, enddraw.X);
            int clipY = Math.Min(startdraw.Y, enddraw.Y);
            int clipWidth = Math.Abs(startdraw.X - enddraw.X);
            int clipHeight = Math.Abs(startdraw.Y - enddraw.Y);
            Rectangle clip = new Rectangle(clipX, clipY, clipWidth, clipHeight);
            dbmp.ClearRectWritePixels(clip);
        }

        #endregion
    }
}
