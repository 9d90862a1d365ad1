/*
 * Lets WPF code draw pen strokes, shapes and images onto a WriteableBitmap by pointing a GDI+
 * Bitmap at its back buffer, so GDI+ drawing lands straight in the pixels WPF shows. Each drawing
 * method locks the WriteableBitmap, draws with a GDI+ path or primitive, marks the touched area
 * with AddDirtyRect and unlocks, so the screen refreshes only after Unlock. In double-buffer mode
 * strokes go first to a separate Bitmap copy, which is then copied whole onto the back buffer with
 * SourceCopy compositing. WPF-typed overloads convert points and colors and forward to the
 * System.Drawing overloads. The instance owns its Graphics and Bitmap objects and frees them in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Color = System.Windows.Media.Color;
using DashStyle = System.Drawing.Drawing2D.DashStyle;
using Pen = System.Drawing.Pen;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;

namespace BrariRel {
	/// <summary>
	/// WritableBitmapに描画するためのクラス
	/// </summary>
	public class DrawableBitmap : System.IDisposable {
		/// <summary>描画に使うデータ</summary>
		public WriteableBitmap DrawingBitmap { get; private set; }

		/// <summary>
		/// GDI+ surface over BackBuffBitmap; anything drawn here is written directly into
		/// DrawingBitmap's pixel memory, and each method here uses it between Lock and Unlock,
		/// since AddDirtyRect only works while the bitmap is locked.
		/// </summary>
		private Graphics backBuffGraphics;

		/// <summary>背面バッファ描画先のBitmapクラス</summary>
		public Bitmap BackBuffBitmap { get; private set; }

		/// <summary> 描画サイズ </summary>
		public Size BitmapSize { get; private set; }

		/// <summary>
		/// Separate copy of the canvas, created only when double buffering is on; strokes
		/// accumulate here and the whole image is copied onto BackBuffBitmap after each draw. It
		/// stays null otherwise.
		/// </summary>
		private Bitmap doubleBuffBitmap;
		private Graphics doubleBuffGraphics;
		private bool isDoubleBuffer;

		/// <summary>
		/// Bytes per pixel of DrawingBitmap, 4 for Bgra32 ((32 + 7) / 8); used as the row stride
		/// factor when writing pixel arrays in the clear methods.
		/// </summary>
		private int bytesPerPixcel;
		private int bitmapStride;
		private int bitmapPixcels;

		/// <summary>
		/// Snap distance in pixels: with ShiftAbsorp on, a line whose end is this close to the
		/// start on X (or Y) is made exactly vertical (or horizontal); the circle methods always
		/// use it to turn near-axis drags into true circles.
		/// </summary>
		private const int SHIFTLENGTH = 20;
		/// <summary>
		/// Offset of each DrawDouble stroke from the drawn line, so the two strokes are 2 *
		/// DOUBLEDIFF = 4 px apart along the axis they are shifted on.
		/// </summary>
		private const int DOUBLEDIFF = 2;

		/// <summary>
		/// When true, DrawStraight, DrawHighlight, DrawDotted, DrawDouble and DrawWavy snap
		/// near-vertical or near-horizontal lines onto the axis using SHIFTLENGTH.
		/// </summary>
		public bool ShiftAbsorp { get; set; }
		/// <summary>
		/// Minimum number of points the curve methods accept; shorter arrays are ignored and
		/// nothing is drawn. Defaults to 3.
		/// </summary>
		public uint LinearPoints { get; set; }

		/// <summary>
		/// Creates the Bgra32 WriteableBitmap at the given size and DPI, the GDI+ view of its back
		/// buffer and, if requested, the double buffer.
		/// </summary>
		public DrawableBitmap(int width, int height,float dpi, bool doubleBuffer = false) {
			isDoubleBuffer = doubleBuffer;
			DrawingBitmap = new WriteableBitmap(width, height,dpi,dpi, PixelFormats.Bgra32, null);
			BitmapSize = new Size(width, height);
			// Passing the stride and BackBuffer pointer makes this Bitmap share memory with
			// DrawingBitmap instead of owning pixels; Format32bppArgb uses the same byte order as
			// Bgra32, so both views agree pixel for pixel.
			BackBuffBitmap = new Bitmap(BitmapSize.Width, BitmapSize.Height,
					this.DrawingBitmap.BackBufferStride, System.Drawing.Imaging.PixelFormat.Format32bppArgb,
					this.DrawingBitmap.BackBuffer);
			BackBuffBitmap.SetResolution(dpi, dpi);

			backBuffGraphics = Graphics.FromImage(BackBuffBitmap);
			backBuffGraphics.SmoothingMode = SmoothingMode.AntiAlias;

			if (isDoubleBuffer) {
				// With double buffering the back buffer is only written by copying the double
				// buffer onto it, so SourceCopy makes that copy replace pixels, alpha included,
				// instead of blending over them; cleared areas in the double buffer then stay
				// transparent on screen.
				backBuffGraphics.CompositingMode = CompositingMode.SourceCopy;
				// Clone gives an independent bitmap with its own memory holding the current
				// content, so the double buffer starts out matching the canvas.
				doubleBuffBitmap = (Bitmap)BackBuffBitmap.Clone();
				doubleBuffGraphics = Graphics.FromImage(doubleBuffBitmap);
				doubleBuffGraphics.SmoothingMode = SmoothingMode.AntiAlias;
			}

			bytesPerPixcel = (DrawingBitmap.Format.BitsPerPixel + 7) / 8;
			bitmapStride = DrawingBitmap.PixelWidth * bytesPerPixcel;
			bitmapPixcels = DrawingBitmap.PixelWidth * DrawingBitmap.PixelHeight;

			ShiftAbsorp = false;
			LinearPoints = 3;
		}

		/// <summary>
		/// バッファのロックとかしておく
		/// </summary>
		public void BufferLock() {
			// Exposes DrawingBitmap.Lock so a caller can reserve the back buffer around its own
			// work; balance it with BufferUnlock. The drawing methods here lock and unlock on
			// their own.
			DrawingBitmap.Lock();
		}
		/// <summary>
		/// バッファ解放
		/// </summary>
		public void BufferUnlock() {
			// Releases the lock from BufferLock; WPF presents areas marked dirty only once the
			// bitmap is unlocked.
			DrawingBitmap.Unlock();
		}

		// 描画範囲を再描画する算出
		private Int32Rect CalcUpdateRect(RectangleF rect) {
			// Turns GDI+ path bounds into the dirty rectangle: negative origins go to 0, values
			// are truncated to int, and width and height are capped at what remains to the right
			// and below. Bounds (790.6, 10.2, 20.5, 5.9) on 800×600 give (790, 10, 10, 5). Bounds
			// starting past the right or bottom edge give a negative size, which callers drop
			// through HasArea.
			if (rect.X < 0) rect.X = 0;
			if (rect.Y < 0) rect.Y = 0;
			return new Int32Rect(Math.Max((int)rect.X, 0), Math.Max((int)rect.Y, 0), Math.Min((int)rect.Width, BitmapSize.Width - (int)rect.X), Math.Min((int)rect.Height, BitmapSize.Height - (int)rect.Y));
		}

		#region 描画

		#region ふりーかーぶ
		public void DrawFree(System.Windows.Point from, System.Windows.Point to, Color color, float thickness = 1.0f) {
			this.DrawFree(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		/// <summary>
		/// Draws one segment with round caps and joins, so consecutive segments of a freehand
		/// stroke meet without gaps or corners; the dirty area is the pen-widened bounds of the
		/// segment.
		/// </summary>
		public void DrawFree(PointF from, PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;
				pen.LineJoin = LineJoin.Round;

				grPath.AddLine(from, to);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					// Copies the entire double buffer onto the back buffer, not only the stroke,
					// so the back buffer always mirrors it; the dirty rect still covers only the
					// stroke because nothing else changed.
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				// GetBounds with the pen includes stroke width and caps, so the dirty area covers
				// the whole painted line rather than only its centre line.
				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}
		public void DrawFreeCurve(System.Windows.Point[] points, Color color, float thickness = 1.0f) {
			// Returns before any conversion or locking when there are fewer than LinearPoints
			// points.
			if (points.Length < this.LinearPoints) return;
			var _points = points.Select(po => new PointF((float)po.X, (float)po.Y)).ToArray();
			this.DrawFreeCurve(_points, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		public void DrawFreeCurve(PointF[] points, System.Drawing.Color color, float thickness = 1.0f) {
			if (points.Length < this.LinearPoints) return;
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;
				pen.LineJoin = LineJoin.Round;

				// AddCurve fits a cardinal spline through every point, so the stroke passes
				// through each position smoothly instead of joining them with corners.
				grPath.AddCurve(points);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}

		public void DrawFreeMarker(System.Windows.Point from, System.Windows.Point to, Color color, float thickness = 1.0f) {
			DrawFreeMarker(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		/// <summary>
		/// Like DrawFree but with alpha forced to 80 of 255, so overlapping strokes build up a
		/// translucent marker; the pen keeps its default flat caps.
		/// </summary>
		public void DrawFreeMarker(PointF from, PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(System.Drawing.Color.FromArgb(80, color), thickness))
			using (var grPath = new GraphicsPath()) {
				grPath.AddLine(from, to);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}
		public void DrawFreeMarkerCurve(System.Windows.Point[] points, Color color, float thickness = 1) {
			if (points.Length < this.LinearPoints) return;
			var _points = points.Select(po => new PointF((float)po.X, (float)po.Y)).ToArray();
			this.DrawFreeMarkerCurve(_points, System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		public void DrawFreeMarkerCurve(PointF[] points, System.Drawing.Color color, float thickness = 1) {
			if (points.Length < this.LinearPoints) return;
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(System.Drawing.Color.FromArgb(80, color), thickness))
			using (var grPath = new GraphicsPath()) {
				grPath.AddCurve(points);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}
		#endregion

		#region 直線
		public void DrawStraight(System.Windows.Point from, System.Windows.Point to, Color color, float thickness = 1.0f) {
			DrawStraight(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		/// <summary>
		/// Draws a straight line with round caps; the snapping below changes only the local copy of
		/// to, since PointF is a struct passed by value.
		/// </summary>
		public void DrawStraight(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;

				// Vertical snapping is tried first: from (100,100) to (110,300) has |dx| = 10 <
				// 20, so to becomes (100,300). Y is checked only if X is not close, so a short
				// drag close on both axes becomes vertical.
				if (this.ShiftAbsorp) {
					if (Math.Abs(from.X - to.X) < SHIFTLENGTH) {
						to.X = from.X;
					}
					else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH) {
						to.Y = from.Y;
					}
				}

				grPath.AddLine(from, to);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}
		public void DrawHighlight(System.Windows.Point from, System.Windows.Point to, Color color, float thickness = 1.0f) {
			DrawHighlight(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		/// <summary>
		/// Highlighter line: alpha forced to 80 and square caps, so the ends extend half the
		/// thickness beyond the points with flat edges.
		/// </summary>
		public void DrawHighlight(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(System.Drawing.Color.FromArgb(80, color), thickness))
			using (var grPath = new GraphicsPath()) {
				pen.StartCap = LineCap.Square;
				pen.EndCap = LineCap.Square;

				if (this.ShiftAbsorp) {
					if (Math.Abs(from.X - to.X) < SHIFTLENGTH) {
						to.X = from.X;
					}
					else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH) {
						to.Y = from.Y;
					}
				}

				grPath.AddLine(from, to);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}
		public void DrawDotted(System.Windows.Point from, System.Windows.Point to, System.Windows.Media.Color color, float thickness = 1.0f) {
			DrawDotted(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		public void DrawDotted(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				// GDI+ scales dash lengths with pen width, so thicker dotted lines get longer
				// dashes and gaps.
				pen.DashStyle = DashStyle.Dash;
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;

				if (this.ShiftAbsorp) {
					if (Math.Abs(from.X - to.X) < SHIFTLENGTH) {
						to.X = from.X;
					}
					else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH) {
						to.Y = from.Y;
					}
				}

				grPath.AddLine(from, to);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}
		public void DrawDouble(System.Windows.Point from, System.Windows.Point to, System.Windows.Media.Color color, float thickness = 1.0f) {
			DrawDouble(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		/// <summary>
		/// Draws two parallel strokes DOUBLEDIFF either side of the line. As &amp;&amp; binds
		/// tighter than ||, each axis test reads (ShiftAbsorp and close to the axis) or exactly on
		/// it, so an exactly vertical or horizontal line takes the axis branch even with snapping
		/// off.
		/// </summary>
		public void DrawDouble(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;

				// 表示位置をずらすとき
				PointF f1, f2, t1, t2;

				// 縦方向にずらす
				if (this.ShiftAbsorp && Math.Abs(from.X - to.X) < SHIFTLENGTH || from.X == to.X) {
					// Vertical case: the strokes are shifted left and right, so for
					// (50,10)-(50,90) they run at X = 48 and X = 52.
					to.X = from.X;
					f1 = new PointF(from.X - DOUBLEDIFF, from.Y);
					t1 = new PointF(to.X - DOUBLEDIFF, to.Y);
					f2 = new PointF(from.X + DOUBLEDIFF, from.Y);
					t2 = new PointF(to.X + DOUBLEDIFF, to.Y);
				}
				// 横方向にずらす
				else if (this.ShiftAbsorp && Math.Abs(from.Y - to.Y) < SHIFTLENGTH || from.Y == to.Y) {
					to.Y = from.Y;
					f1 = new PointF(from.X, from.Y - DOUBLEDIFF);
					t1 = new PointF(to.X, to.Y - DOUBLEDIFF);
					f2 = new PointF(from.X, from.Y + DOUBLEDIFF);
					t2 = new PointF(to.X, to.Y + DOUBLEDIFF);
				}
				// 右下がりのときは右上から左下にずらす
				else if (from.X < to.X && from.Y < to.Y || from.X > to.X && from.Y > to.Y) {
					// X and Y change in the same direction, so the line runs down-right on screen;
					// shifting by (-2,+2) and (+2,-2) moves the copies roughly across it.
					f1 = new PointF(from.X - DOUBLEDIFF, from.Y + DOUBLEDIFF);
					t1 = new PointF(to.X - DOUBLEDIFF, to.Y + DOUBLEDIFF);
					f2 = new PointF(from.X + DOUBLEDIFF, from.Y - DOUBLEDIFF);
					t2 = new PointF(to.X + DOUBLEDIFF, to.Y - DOUBLEDIFF);
				}
				// 右上がりのときは左上から右下にずらす
				else {
					// Remaining case, where X and Y change in opposite directions: shifts of
					// (-2,-2) and (+2,+2) lie across an up-right line.
					f1 = new PointF(from.X - DOUBLEDIFF, from.Y - DOUBLEDIFF);
					t1 = new PointF(to.X - DOUBLEDIFF, to.Y - DOUBLEDIFF);
					f2 = new PointF(from.X + DOUBLEDIFF, from.Y + DOUBLEDIFF);
					t2 = new PointF(to.X + DOUBLEDIFF, to.Y + DOUBLEDIFF);
				}

				grPath.AddLine(f1, t1);
				// StartFigure separates the two segments so GDI+ does not connect the end of the
				// first to the start of the second.
				grPath.StartFigure();
				grPath.AddLine(f2, t2);
				if (isDoubleBuffer) {
					doubleBuffGraphics.DrawPath(pen, grPath);
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				} else {
					backBuffGraphics.DrawPath(pen, grPath);
				}

				var rectTmp = grPath.GetBounds(null, pen);
				var rectUpdate = CalcUpdateRect(rectTmp);
				if (rectUpdate.HasArea) {
					DrawingBitmap.AddDirtyRect(rectUpdate);
				}
			}
			DrawingBitmap.Unlock();
		}
		public void DrawWavy(System.Windows.Point from, System.Windows.Point to, System.Windows.Media.Color color, float thickness = 1.0f) {
			DrawWavy(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		/// <summary>
		/// Draws a zigzag along the line as a polyline with an 8 px period and ±2 px amplitude.
		/// Axis-aligned lines are built in place; any other line is built as a vertical wave of the
		/// same length and rotated onto the line. The whole canvas is marked dirty since no path
		/// bounds exist for the rotated drawing.
		/// </summary>
		public void DrawWavy(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness)) {
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;
				pen.LineJoin = LineJoin.Round;

				var points = new List<PointF>();
				// 縦方向の直線
				if (this.ShiftAbsorp && Math.Abs(from.X - to.X) < SHIFTLENGTH || from.X == to.X) {
					to.X = from.X;
					var topY = Math.Min(from.Y, to.Y);
					var wavyLength = Math.Abs(from.Y - to.Y);
					// A zero-length line returns early, so the lock taken above must be released
					// here; the return skips the outer Unlock.
					if (wavyLength == 0) {
						DrawingBitmap.Unlock();
						return;
					}

					points.Add(new PointF(from.X, topY));
					// Each pass adds points at i + 2, i + 6 and i + 8, alternating sides. The wave
					// can run past the end: length 10 gives points at 2, 6, 8, then 10, and since
					// 10 < 12 it closes at 12 and stops; length 20 ends at 24.
					for (int i = 0; i < wavyLength; i += 8) {
						points.Add(new PointF(from.X + 2, topY + i + 2));
						if (wavyLength < i + 4) {
							points.Add(new PointF(from.X, topY + i + 4));
							break;
						}
						points.Add(new PointF(from.X - 2, topY + i + 6));
						points.Add(new PointF(from.X, topY + i + 8));
					}

					if (isDoubleBuffer) {
						doubleBuffGraphics.DrawLines(pen, points.ToArray());
					} else {
						backBuffGraphics.DrawLines(pen, points.ToArray());
					}
				}
				// 横方向の直線
				else if (this.ShiftAbsorp && Math.Abs(from.Y - to.Y) < SHIFTLENGTH || from.Y == to.Y) {
					to.Y = from.Y;
					var leftX = Math.Min(from.X, to.X);
					var wavyLength = Math.Abs(from.X - to.X);
					if (wavyLength == 0) {
						DrawingBitmap.Unlock();
						return;
					}

					// Same construction as the vertical case with X and Y swapped, running
					// rightwards from the smaller X.
					points.Add(new PointF(leftX, from.Y));
					for (int i = 0; i < wavyLength; i += 8) {
						points.Add(new PointF(leftX + i + 2, from.Y - 2));
						if (wavyLength < i + 4) {
							points.Add(new PointF(leftX + i + 4, from.Y));
							break;
						}
						points.Add(new PointF(leftX + i + 6, from.Y + 2));
						points.Add(new PointF(leftX + i + 8, from.Y));
					}

					if (isDoubleBuffer) {
						doubleBuffGraphics.DrawLines(pen, points.ToArray());
					} else {
						backBuffGraphics.DrawLines(pen, points.ToArray());
					}
				}
				// 斜め直線
				else {
					var subX = Math.Abs(from.X - to.X);
					var subY = Math.Abs(from.Y - to.Y);
					// The rounded straight-line distance between the points, used as the length of
					// the vertical wave before rotation.
					var wavyLength = (int)Math.Round(Math.Sqrt(Math.Pow(subX, 2) + Math.Pow(subY, 2)));	// 直線の長さを求める
					if (wavyLength == 0) {
						DrawingBitmap.Unlock();
						return;
					}

					// leftX and centerY put the middle of the vertical wave on the line's
					// midpoint, so rotating about that point lands it on the line. For
					// (0,0)-(30,40): length 50, leftX 15, topY -5, centerY 20, which is the
					// midpoint (15,20).
					var leftX = Math.Min(from.X, to.X) + subX / 2;
					var topY = Math.Min(from.Y, to.Y) - (wavyLength - subY) / 2;
					var centerY = topY + wavyLength / 2;

					// ひたすら描くので、はじめは縦方向の直線を描く
					points.Add(new PointF(leftX, topY));
					for (int i = 0; i < wavyLength; i += 8) {
						points.Add(new PointF(leftX + 2, topY + i + 2));
						if (wavyLength < i + 4) {
							points.Add(new PointF(leftX, topY + i + 4));
							break;
						}
						points.Add(new PointF(leftX - 2, topY + i + 6));
						points.Add(new PointF(leftX, topY + i + 8));
					}

					// ひたすら描いた線を回転するための角度を求める
					double angle = 0.0;
					if (to.X > from.X && to.Y > from.Y || to.X < from.X && to.Y < from.Y) {
						// Atan2 gives the line's angle from horizontal in degrees; turning the
						// vertical wave clockwise by 90 plus that lays it on a down-right line
						// (143.13° for the example above), and by 90 minus it on an up-right line.
						angle = 90 + Math.Atan2(subY, subX) * 180 / Math.PI;	// 線を引いた位置から角度を求める
					} else {
						angle = 90 - Math.Atan2(subY, subX) * 180 / Math.PI;	// 線を引いた位置から角度を求める
					}

					if (isDoubleBuffer) {
						// Translate, rotate and translate back rotate about (leftX, centerY);
						// ResetTransform afterwards keeps the rotation from affecting later
						// drawing on the same Graphics.
						doubleBuffGraphics.TranslateTransform(leftX, centerY);
						doubleBuffGraphics.RotateTransform((float)angle);
						doubleBuffGraphics.TranslateTransform(-leftX, -centerY);
						doubleBuffGraphics.DrawLines(pen, points.ToArray());
						doubleBuffGraphics.ResetTransform();
					} else {
						backBuffGraphics.TranslateTransform(leftX, centerY);
						backBuffGraphics.RotateTransform((float)angle);
						backBuffGraphics.TranslateTransform(-leftX, -centerY);
						backBuffGraphics.DrawLines(pen, points.ToArray());
						backBuffGraphics.ResetTransform();
					}
				}

				if (isDoubleBuffer) {
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
				}
				DrawingBitmap.AddDirtyRect(new Int32Rect(0, 0, BitmapSize.Width, BitmapSize.Height));
			}
			DrawingBitmap.Unlock();
		}
		#endregion

		#region 四角
		public void DrawRectangle(System.Windows.Point from, System.Windows.Point to, System.Windows.Media.Color color, float thickness = 1.0f) {
			DrawRectangle(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		public void DrawRectangle(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				// The two points are opposite corners in any order; Min and Abs normalise them to
				// a top-left corner with non-negative size.
				var rect = new RectangleF(Math.Min(from.X, to.X), Math.Min(from.Y, to.Y), Math.Abs(from.X - to.X), Math.Abs(from.Y - to.Y));
				// RectangleF.IsEmpty is true when width or height is not positive. A zero-width or
				// zero-height drag is drawn as a line from from to to; if both are zero nothing is
				// drawn.
				if (!rect.IsEmpty) {
					grPath.AddRectangle(rect);
					if (isDoubleBuffer) {
						doubleBuffGraphics.DrawPath(pen, grPath);
						backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
					} else {
						backBuffGraphics.DrawPath(pen, grPath);
					}

					var rectTmp = grPath.GetBounds(null, pen);
					var rectUpdate = CalcUpdateRect(rectTmp);
					if (rectUpdate.HasArea) {
						DrawingBitmap.AddDirtyRect(rectUpdate);
					}
				} else {
					if (rect.Height > 0 || rect.Width > 0) {
						grPath.AddLine(from, to);
						if (isDoubleBuffer) {
							doubleBuffGraphics.DrawPath(pen, grPath);
							backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
						} else {
							backBuffGraphics.DrawPath(pen, grPath);
						}

						var rectTmp = grPath.GetBounds(null, pen);
						var rectUpdate = CalcUpdateRect(rectTmp);
						if (rectUpdate.HasArea) {
							DrawingBitmap.AddDirtyRect(rectUpdate);
						}
					}
				}
			}
			DrawingBitmap.Unlock();
		}

		/// <summary>
		/// Fills the normalised rectangle with color and then outlines it with the same color, so
		/// the outline widens the filled area by half the pen width. Degenerate rectangles fall
		/// back to a line as in DrawRectangle.
		/// </summary>
		public void DrawFillRectangle(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				var rect = new RectangleF(Math.Min(from.X, to.X), Math.Min(from.Y, to.Y), Math.Abs(from.X - to.X), Math.Abs(from.Y - to.Y));
				if (!rect.IsEmpty) {
					// The fill goes to whichever surface receives strokes; in double-buffer mode
					// it reaches the back buffer with the copy made after the outline.
					var b = new SolidBrush(color);
					(isDoubleBuffer ? this.doubleBuffGraphics : this.backBuffGraphics).FillRectangle(b, rect);
					b.Dispose();

					grPath.AddRectangle(rect);
					if (isDoubleBuffer) {
						doubleBuffGraphics.DrawPath(pen, grPath);
						backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
					} else {
						backBuffGraphics.DrawPath(pen, grPath);
					}

					var rectTmp = grPath.GetBounds(null, pen);
					var rectUpdate = CalcUpdateRect(rectTmp);
					if (rectUpdate.HasArea) {
						DrawingBitmap.AddDirtyRect(rectUpdate);
					}
				} else {
					if (rect.Height > 0 || rect.Width > 0) {
						grPath.AddLine(from, to);
						if (isDoubleBuffer) {
							doubleBuffGraphics.DrawPath(pen, grPath);
							backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
						} else {
							backBuffGraphics.DrawPath(pen, grPath);
						}

						var rectTmp = grPath.GetBounds(null, pen);
						var rectUpdate = CalcUpdateRect(rectTmp);
						if (rectUpdate.HasArea) {
							DrawingBitmap.AddDirtyRect(rectUpdate);
						}
					}
				}
			}
			DrawingBitmap.Unlock();
		}

		/// <summary>
		/// 範囲消しの描画
		/// </summary>
		public System.Drawing.Rectangle DrawSelectedAreaErase(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			System.Drawing.Rectangle rect;
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				// Corners are rounded to whole pixels with Convert.ToInt32, which rounds halves to
				// the even integer.
				rect = new System.Drawing.Rectangle(Convert.ToInt32(Math.Min(from.X, to.X)), 
					Convert.ToInt32(Math.Min(from.Y, to.Y)),
					Convert.ToInt32(Math.Abs(from.X - to.X)), 
					Convert.ToInt32(Math.Abs(from.Y - to.Y)));
				// Size.IsEmpty rejects only 0×0, so a zero-width or zero-height area still reaches
				// ClearRectWritePixels, which then clears nothing because the clipped rect has no
				// area.
				if (!rect.Size.IsEmpty) {
					grPath.AddRectangle(rect);
					var rectTmp = grPath.GetBounds(null, pen);

					// Erases to transparent directly in the pixel data; ClearRectWritePixels takes
					// the lock itself, so this method does not.
					this.ClearRectWritePixels(rect);
				}
			}
			// Returns the rounded rectangle before clipping, so it can extend past the canvas even
			// though only the part on the canvas was cleared.
			return rect;
		}
		#endregion

		#region 円
		public void DrawCircle(System.Windows.Point from, System.Windows.Point to, System.Windows.Media.Color color, float thickness = 1.0f) {
			DrawCircle(new PointF((float)from.X, (float)from.Y), new PointF((float)to.X, (float)to.Y), System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), thickness);
		}
		/// <summary>
		/// from is the centre and to sets the radii; the bounding box is centre ± radius on each
		/// axis.
		/// </summary>
		public void DrawCircle(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				RectangleF rect;

				// 縦横どちらかの差が小さいときは円に補正する
				if (Math.Abs(from.X - to.X) < SHIFTLENGTH) {
					// This snapping does not depend on ShiftAbsorp. From (100,100) to (110,160):
					// |dx| = 10 < 20, so the radius is 60 and the box is (40,40,120,120), a true
					// circle.
					var r = Math.Abs(from.Y - to.Y);
					rect = new RectangleF(from.X - r, from.Y - r, r * 2, r * 2);
				}
				else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH) {
					var r = Math.Abs(from.X - to.X);
					rect = new RectangleF(from.X - r, from.Y - r, r * 2, r * 2);
				}
				else {
					var width = Math.Abs(from.X - to.X);
					var height = Math.Abs(from.Y - to.Y);
					// Otherwise an ellipse with semi-axes |dx| and |dy|: from (100,100) to
					// (150,130) gives the box (50,70,100,60).
					rect = new RectangleF(from.X - width, from.Y - height, width * 2, height * 2);
				}

				// SizeF.IsEmpty rejects only 0×0, which happens when the difference chosen as the
				// radius is zero.
				if (!rect.Size.IsEmpty) {
					grPath.AddEllipse(rect);
					if (isDoubleBuffer) {
						doubleBuffGraphics.DrawPath(pen, grPath);
						backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
					} else {
						backBuffGraphics.DrawPath(pen, grPath);
					}

					var rectTmp = grPath.GetBounds(null, pen);
					var rectUpdate = CalcUpdateRect(rectTmp);
					if (rectUpdate.HasArea) {
						DrawingBitmap.AddDirtyRect(rectUpdate);
					}
				}
			}
			DrawingBitmap.Unlock();
		}

		/// <summary>
		/// Same box rules as DrawCircle; the ellipse is filled with color and then outlined with
		/// the same color.
		/// </summary>
		public void DrawFillCircle(System.Drawing.PointF from, System.Drawing.PointF to, System.Drawing.Color color, float thickness = 1.0f) {
			DrawingBitmap.Lock();
			using (Pen pen = new Pen(color, thickness))
			using (var grPath = new GraphicsPath()) {
				RectangleF rect;

				// 縦横どちらかの差が小さいときは円に補正する
				if (Math.Abs(from.X - to.X) < SHIFTLENGTH) {
					var r = Math.Abs(from.Y - to.Y);
					rect = new RectangleF(from.X - r, from.Y - r, r * 2, r * 2);
				} else if (Math.Abs(from.Y - to.Y) < SHIFTLENGTH) {
					var r = Math.Abs(from.X - to.X);
					rect = new RectangleF(from.X - r, from.Y - r, r * 2, r * 2);
				} else {
					var width = Math.Abs(from.X - to.X);
					var height = Math.Abs(from.Y - to.Y);
					rect = new RectangleF(from.X - width, from.Y - height, width * 2, height * 2);
				}

				if (!rect.Size.IsEmpty) {
					var b = new SolidBrush(color);
					(isDoubleBuffer ? doubleBuffGraphics : backBuffGraphics).FillEllipse(b, rect);
					b.Dispose();

					grPath.AddEllipse(rect);
					if (isDoubleBuffer) {
						doubleBuffGraphics.DrawPath(pen, grPath);
						backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
					} else {
						backBuffGraphics.DrawPath(pen, grPath);
					}

					var rectTmp = grPath.GetBounds(null, pen);
					var rectUpdate = CalcUpdateRect(rectTmp);
					if (rectUpdate.HasArea) {
						DrawingBitmap.AddDirtyRect(rectUpdate);
					}
				}
			}
			DrawingBitmap.Unlock();
		}
		#endregion

		#endregion

		#region 画像
		/// <summary>
		/// イメージ描画
		/// </summary>
		public void DrawImage(System.Drawing.Point local, System.Drawing.Bitmap image) {
			// Draws the whole image with its top-left at local, blended over what is already
			// there.
			DrawingBitmap.Lock();
			if (isDoubleBuffer) {
				doubleBuffGraphics.DrawImageUnscaled(image, local.X, local.Y);
				backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
			} else {
				backBuffGraphics.DrawImage(image, local.X, local.Y);
			}
			// Marks from the image position to the far corner of the bitmap, not just the image
			// size. At (100,50) on 800×600 this gives (100,50,700,550); at (-10,50) it gives
			// (0,50,800,550).
			var rectUpdate = new Int32Rect(Math.Max(local.X, 0), Math.Max(local.Y, 0), BitmapSize.Width - Math.Max(local.X, 0), BitmapSize.Height - Math.Max(local.Y, 0));
			if (rectUpdate.HasArea) {
				DrawingBitmap.AddDirtyRect(rectUpdate);
			}
			DrawingBitmap.Unlock();
		}
		/// <summary>
		/// クリップ画像描画
		/// </summary>
		public void DrawImage(System.Drawing.Point local, System.Drawing.Bitmap image, System.Drawing.Rectangle clip) {
			// Draws only the clip region of image, measured in pixels, with its top-left placed at
			// local.
			DrawingBitmap.Lock();
			if (isDoubleBuffer) {
				doubleBuffGraphics.DrawImage(image, local.X, local.Y, clip, System.Drawing.GraphicsUnit.Pixel);
				backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
			} else {
				backBuffGraphics.DrawImage(image, local.X, local.Y, clip, System.Drawing.GraphicsUnit.Pixel);
			}
			// The part of the clip that lies on the bitmap.
			var rectUpdate = new Int32Rect(Math.Max(local.X, 0), Math.Max(local.Y, 0), Math.Min(local.X + clip.Width, BitmapSize.Width) - Math.Max(local.X, 0), Math.Min(local.Y + clip.Height, BitmapSize.Height) - Math.Max(local.Y, 0));
			if (rectUpdate.HasArea) {
				DrawingBitmap.AddDirtyRect(rectUpdate);
			}
			DrawingBitmap.Unlock();
		}
		/// <summary>
		/// 再描画
		/// </summary>
		public void RedrawImage(System.Drawing.Point dest, System.Drawing.Rectangle src, System.Drawing.Bitmap image, System.Drawing.Rectangle clip) {
			// Empties src to transparent and then paints the clip part of image at dest within one
			// lock, so the old area is cleared before the new content appears; the whole canvas is
			// marked dirty.
			DrawingBitmap.Lock();
			if (isDoubleBuffer) {
				using (SolidBrush brush = new SolidBrush(System.Drawing.Color.Transparent)) {
					// A transparent brush under the default SourceOver would leave pixels
					// unchanged, so SourceCopy is set for the fill to write transparent pixels,
					// then SourceOver is restored so the image blends.
					doubleBuffGraphics.CompositingMode = CompositingMode.SourceCopy;
					doubleBuffGraphics.FillRectangle(brush, src);
					doubleBuffGraphics.CompositingMode = CompositingMode.SourceOver;
				}
				doubleBuffGraphics.DrawImage(image, dest.X, dest.Y, clip, System.Drawing.GraphicsUnit.Pixel);
				backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
			} else {
				using (SolidBrush brush = new SolidBrush(System.Drawing.Color.Transparent)) {
					backBuffGraphics.CompositingMode = CompositingMode.SourceCopy;
					backBuffGraphics.FillRectangle(brush, src);
					backBuffGraphics.CompositingMode = CompositingMode.SourceOver;
				}
				backBuffGraphics.DrawImage(image, dest.X, dest.Y, clip, System.Drawing.GraphicsUnit.Pixel);
			}
			DrawingBitmap.AddDirtyRect(new Int32Rect(0, 0, BitmapSize.Width, BitmapSize.Height));
			DrawingBitmap.Unlock();
		}
		#endregion

		#region キャンバスの操作

		public void Clear() {
			Clear(System.Drawing.Color.Transparent);
		}
		public void Clear(Color color) {
			Clear(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B));
		}
		/// <summary>
		/// Clears the whole canvas to color; in double-buffer mode both surfaces are cleared so the
		/// next copy from the double buffer does not bring old strokes back.
		/// </summary>
		public void Clear(System.Drawing.Color color) {
			try {
				DrawingBitmap.Lock();
				var rectUpdate = new Int32Rect(0, 0, BitmapSize.Width, BitmapSize.Height);
				if (isDoubleBuffer) {
					doubleBuffGraphics.Clear(color);
				}
				backBuffGraphics.Clear(color);
				DrawingBitmap.AddDirtyRect(rectUpdate);
				DrawingBitmap.Unlock();
			} catch(Exception e) {
				throw e;
			}
		}

		public void ClearRect(Rect rect) {
			ClearRect(System.Drawing.Color.Transparent, (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
		}
		public void ClearRect(System.Drawing.Rectangle rect) {
			ClearRect(System.Drawing.Color.Transparent, rect.X, rect.Y, rect.Width, rect.Height);
		}
		public void ClearRect(Color color, Rect rect) {
			ClearRect(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), (int)rect.X, (int)rect.Y, (int)rect.Width, (int)rect.Height);
		}
		public void ClearRect(System.Drawing.Color color, System.Drawing.Rectangle rect) {
			ClearRect(color, rect.X, rect.Y, rect.Width, rect.Height);
		}
		public void ClearRect(Color color, int x, int y, int width, int height) {
			ClearRect(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B), x, y, width, height);
		}
		/// <summary>
		/// Clips the area to the canvas, then sets it to color. In double-buffer mode the double
		/// buffer is cleared through a clip region and copied over; otherwise the pixels are
		/// written straight into the WriteableBitmap.
		/// </summary>
		public void ClearRect(System.Drawing.Color color, int x, int y, int width, int height) {
			DrawingBitmap.Lock();
			// Intersection with the canvas: x = -10, y = 20, width 50, height 30 on 800×600 gives
			// (0, 20, 40, 30). An area fully outside gives zero or negative size and is skipped.
			var rect = new Int32Rect(Math.Max(x, 0), Math.Max(y, 0), Math.Min(x + width, BitmapSize.Width) - Math.Max(x, 0), Math.Min(y + height, BitmapSize.Height) - Math.Max(y, 0));
			if (rect.HasArea) {
				var _rect = new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
				if (isDoubleBuffer) {
					// SetClip limits Clear to the rectangle, since Graphics.Clear otherwise fills
					// the whole surface; ResetClip restores full access for later strokes.
					doubleBuffGraphics.SetClip(_rect, CombineMode.Replace);
					doubleBuffGraphics.Clear(color);
					doubleBuffGraphics.ResetClip();
					backBuffGraphics.DrawImageUnscaled(doubleBuffBitmap, Point.Empty);
					DrawingBitmap.AddDirtyRect(rect);
				} else {
					// WritePixelsはAlphaをつけないと透明にならない
					int[] pixels = new int[rect.Width * rect.Height];
					// ToArgb packs A, R, G, B from the high byte down; stored as little-endian
					// ints the bytes come out B, G, R, A, matching Bgra32.
					var argb = color.ToArgb();
					for (int i = 0; i < pixels.Length; i++) {
						pixels[i] = argb;
					}
					// Stride is 4 bytes times the rectangle width, because pixels holds just the
					// rectangle's rows one after another, starting at offset 0.
					DrawingBitmap.WritePixels(rect, pixels, bytesPerPixcel * rect.Width, 0);
				}
			}
			DrawingBitmap.Unlock();
		}
		public void ClearRect(int x, int y, int width, int height) {
			ClearRect(System.Drawing.Color.Transparent, x, y, width, height);
		}

		public void ClearRectWritePixels(System.Drawing.Rectangle rect) {
			ClearRectWritePixels(System.Drawing.Color.Transparent, rect.X, rect.Y, rect.Width, rect.Height);
		}
		/// <summary>
		/// Like ClearRect, but always writes the pixels into the WriteableBitmap directly; when a
		/// double buffer exists the same area is cleared there too, so a later copy from it keeps
		/// the area cleared, and the whole double buffer is not copied over.
		/// </summary>
		public void ClearRectWritePixels(System.Drawing.Color color, int x, int y, int width, int height) {
			DrawingBitmap.Lock();
			var rect = new Int32Rect(Math.Max(x, 0), Math.Max(y, 0), Math.Min(x + width, BitmapSize.Width) - Math.Max(x, 0), Math.Min(y + height, BitmapSize.Height) - Math.Max(y, 0));
			if (rect.HasArea) {
				var _rect = new System.Drawing.Rectangle(rect.X, rect.Y, rect.Width, rect.Height);
				if (isDoubleBuffer) {
					doubleBuffGraphics.SetClip(_rect, CombineMode.Replace);
					doubleBuffGraphics.Clear(color);
					doubleBuffGraphics.ResetClip();
				}
				// WritePixcelsはAlphaをつけないと透明にならない
				int[] pixels = new int[rect.Width * rect.Height];
				var argb = color.ToArgb();
				for (int i = 0; i < pixels.Length; i++) {
					pixels[i] = argb;
				}
				DrawingBitmap.WritePixels(rect, pixels, bytesPerPixcel * rect.Width, 0);
			}
			DrawingBitmap.Unlock();
		}

		#endregion

		#region Dispose
		private bool disposed = false;
		/// <summary>
		/// Disposes each Graphics before the Bitmap it draws on. BackBuffBitmap only wraps
		/// DrawingBitmap's memory, so it is disposed and the WriteableBitmap reference dropped; the
		/// flag makes repeated calls do nothing.
		/// </summary>
		private void Dispose(bool disposing) {
			if (this.disposed) return;
			if (disposing) {
				backBuffGraphics.Dispose();

				this.BackBuffBitmap.Dispose();
				// Only double-buffer instances create these two objects.
				if (this.doubleBuffGraphics != null) {
					this.doubleBuffGraphics.Dispose();
					this.doubleBuffBitmap.Dispose();
				}
				this.DrawingBitmap = null;
			}
			this.disposed = true;
		}
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
