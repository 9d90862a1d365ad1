/*
 * Produces PNG snapshots: a screen grab of a rectangle through GDI+, a composition of up to three
 * WPF bitmaps, and a rescaled raster of ink strokes. The two saving methods write into the given
 * folder under a timestamped name and return false on any exception. RenderExchange returns a
 * frozen in-memory image instead of writing a file.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;

namespace EvriNex.Model
{
    /// <summary>
    /// WindowsFormオブジェクト情報取得用クラス
    /// </summary>
    class tbpWindowManager
    {
        /// <summary>
        /// Window capture
        /// </summary>
        /// <param name="savePath">Save folder path</param>
        /// <param name="winRect">Capture area</param>
        /// <returns>Sucess or fail</returns>
        public static bool WindowCapture(string savePath, Rect winRect)
        {
            try
            {
                // Width and height are truncated to int; a zero-size rect makes the Bitmap
                // constructor throw, which yields false.
                using (Bitmap bmp = new Bitmap((int)winRect.Width, (int)winRect.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    // The grab copies bmp.Size pixels starting at this screen point into the
                    // bitmap's origin.
                    System.Drawing.Point srt = new System.Drawing.Point((int)winRect.Left, (int)winRect.Top);
                    // The timestamp has one-second resolution; two captures within the same second
                    // write the same path, and FileMode.Create replaces the earlier file.
                    string path = System.IO.Path.Combine(savePath, $"CaptureImage_{DateTime.Now.ToString("yyyyMMddHHmmss")}.png");

                    g.CopyFromScreen(srt, new System.Drawing.Point(), bmp.Size);
                    using (FileStream fs = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        bmp.Save(fs, ImageFormat.Png);
                    }
                }
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Capture exchange
        /// </summary>
        /// <param name="backBmp">Background file path</param>
        /// <param name="drawBmp">Drawing flie path</param>
        /// <param name="graffitiBmp">Graffiti flie path</param>
        /// <param name="savePath">Save folder path</param>
        /// <returns>Sucess or fail</returns>
        public static bool ImageSaving(string savePath, BitmapSource backBmp, BitmapSource drawBmp, BitmapSource graffitiBmp = null)
        {
            try
            {
                // The output takes backBmp's pixel size at 96 DPI, where pixels and
                // device-independent units coincide, so ren covers it exactly; a null backBmp
                // throws and returns false.
                RenderTargetBitmap rtb = new RenderTargetBitmap(
                    backBmp.PixelWidth, backBmp.PixelHeight, 96, 96, PixelFormats.Pbgra32
                    );
                Rect ren = new Rect(0, 0, backBmp.PixelWidth, backBmp.PixelHeight);

                DrawingVisual dv = new DrawingVisual();

                using (DrawingContext dc = dv.RenderOpen())
                {
                    // Drawing order sets the stacking: background, then drawing, then graffiti on
                    // top, each stretched to the background size; null overlays are skipped.
                    dc.DrawImage(backBmp, ren);
                    if (drawBmp != null)
                    {
                        dc.DrawImage(drawBmp, ren);
                    }
                    if (graffitiBmp != null)
                    {
                        dc.DrawImage(graffitiBmp, ren);
                    }
                }

                rtb.Render(dv);

                // save now image
                using (FileStream stream = new FileStream(System.IO.Path.Combine(savePath, $"CaptureImage_{DateTime.Now.ToString("yyyyMMddHHmmss")}.png"), FileMode.Create, FileAccess.Write))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(rtb));
                    encoder.Save(stream);
                }

                return true;
            }
            catch (Exception) { return false; }
        }

        public static BitmapImage RenderExchange(StrokeCollection canvasStrokes, System.Windows.Size oldSize, System.Windows.Size newSize)
        {
            // Strokes are rasterised at oldSize, truncated to int, at 96 DPI; anything outside
            // that area is clipped.
            RenderTargetBitmap Bmp = new RenderTargetBitmap((int)oldSize.Width, (int)oldSize.Height,
                96, 96, PixelFormats.Pbgra32);
            DrawingVisual visual = new DrawingVisual();

            using (DrawingContext dc = visual.RenderOpen())
            {
                canvasStrokes.Draw(dc);
            }

            Bmp.Render(visual);

            var bImg = new BitmapImage();
            var bEncoder = new PngBitmapEncoder();
            bEncoder.Frames.Add(BitmapFrame.Create(Bmp));
            // Encoding to PNG in memory lets the BitmapImage decoder rescale to newSize through
            // DecodePixelWidth and DecodePixelHeight, e.g. strokes drawn at 800x600 decoded to
            // 400x300.
            using (var ms = new MemoryStream())
            {
                bEncoder.Save(ms);
                ms.Seek(0, SeekOrigin.Begin);

                bImg.BeginInit();
                // OnLoad decodes the whole stream during EndInit, so the MemoryStream can be
                // disposed when the using block ends.
                bImg.CacheOption = BitmapCacheOption.OnLoad;
                bImg.StreamSource = ms;
                bImg.DecodePixelWidth = (int)newSize.Width;
                bImg.DecodePixelHeight = (int)newSize.Height;
                bImg.EndInit();
                // Freezing makes the image read-only and usable from threads other than the one
                // that created it.
                bImg.Freeze();
            }

            return bImg;
        }
    }
}
