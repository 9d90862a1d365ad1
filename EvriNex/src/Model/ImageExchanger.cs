/*
 * Converts GDI+ bitmaps into WPF bitmap sources, loads files and streams as WPF images, and scales
 * and layers them. A GDI+ bitmap reaches WPF by copying its locked pixels, or, if that fails or
 * the pixel format is not one of four 24/32-bit formats, through an HBITMAP that DeleteObject then
 * releases. Files are read fully into memory before decoding, and BitmapImage loads use OnLoad
 * caching, so the source stream can be closed afterwards. Results of GetBitmap and BitmapMerge are
 * not frozen; the others are frozen by default.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;

using Bitmap = System.Drawing.Bitmap;
using ImageFormat = System.Drawing.Imaging.ImageFormat;
using Rectangle = System.Drawing.Rectangle;
using ImageLockMode = System.Drawing.Imaging.ImageLockMode;
using BitmapData = System.Drawing.Imaging.BitmapData;
using PixelFormat = System.Drawing.Imaging.PixelFormat;

namespace EvriNex.Model
{
    static class ImageExchanger
    {
        /// <summary> 
        /// 指定された Drawing.Image の GDI+ オブジェクトのハンドルを解放します 
        /// </summary> 
        /// <param name="hObject">削除するオブジェクトへのポインタ</param> 
        /// <returns>オブジェクトが削除されると true、それ以外の場合は false</returns> 
        [DllImport("gdi32.dll")] //SetLastError=trueは不要
        public static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Encodes bmp in the given format into memory and decodes it back as a BitmapImage;
        /// disposing the stream on return is fine because the load uses OnLoad caching.
        /// </summary>
        internal static BitmapImage GetBitmap(Bitmap bmp, ImageFormat format)
        {

            using (var ms = new MemoryStream())
            {
                bmp.Save(ms, format);
                return GetBitmap(ms);
            }
        }

        internal static BitmapSource GetImageFileIgnoreDPI(string imgpath)
        {
            // Reading the whole file first means the file is not left open while GDI+ holds the
            // stream, which it needs for the Bitmap's whole lifetime.
            using (var ms = new MemoryStream(File.ReadAllBytes(imgpath)))
            {
                using (var bmp = new Bitmap(ms))
                {
                    return BitmapConversion(bmp, true);
                }
            }
        }

        /// <summary>
        /// The caller keeps ownership of imgstream; it is read here but not closed.
        /// </summary>
        internal static BitmapSource GetImageFileIgnoreDPI(Stream imgstream)
        {
            using (var bmp = new Bitmap(imgstream))
            {
                return BitmapConversion(bmp, true );
            }
        }
        
        internal static BitmapSource BitmapConversion(System.Drawing.Bitmap dbmp ,bool dpiignore , bool freeze = true )
        {

            // At 96 DPI one WPF unit equals one pixel, so the result's Width and Height match its
            // pixel size; otherwise the stored resolution changes the displayed size.
            float hdpi = 96;
            float vdpi = 96;
            if (!dpiignore)
            {
                hdpi = dbmp.HorizontalResolution;
                vdpi = dbmp.VerticalResolution;
            }
            BitmapData dbmpdata = null;
            try
            {
                dbmpdata = dbmp.LockBits(new Rectangle(0, 0, dbmp.Width, dbmp.Height), ImageLockMode.ReadOnly, dbmp.PixelFormat);
                // Stride may include row padding, so the buffer size is Stride × Height rather
                // than Width × bytes per pixel.
                var bmpsrc = BitmapSource.Create(dbmpdata.Width, dbmpdata.Height, hdpi, vdpi, ConvertPixelFormats(dbmp.PixelFormat), null, dbmpdata.Scan0, dbmpdata.Stride * dbmpdata.Height, dbmpdata.Stride);
                dbmp.UnlockBits(dbmpdata);
                if (freeze) bmpsrc.Freeze();
                return bmpsrc;
            }
            catch (Exception)
            {
                // Any failure, including the NotSupportedException for an unhandled pixel format,
                // releases the lock if one was taken and retries through an HBITMAP, which does
                // not use hdpi and vdpi.
                if (dbmpdata != null) dbmp.UnlockBits(dbmpdata);
                return BitmapConversionIgnoreDPI(dbmp, freeze);
            }
        }

        private static System.Windows.Media.PixelFormat ConvertPixelFormats(System.Drawing.Imaging.PixelFormat pxformat)
        {
            // GDI+ stores these formats as blue, green, red (and alpha) bytes, so each maps to the
            // WPF format with the same order; the fourth byte of 32bppRgb is unused, hence Bgr32.
            switch (pxformat)
            {
                case System.Drawing.Imaging.PixelFormat.Format24bppRgb:
                    return PixelFormats.Bgr24;
                case System.Drawing.Imaging.PixelFormat.Format32bppRgb:
                    return PixelFormats.Bgr32;
                case System.Drawing.Imaging.PixelFormat.Format32bppArgb:
                    return PixelFormats.Bgra32;
                case System.Drawing.Imaging.PixelFormat.Format32bppPArgb:
                    return PixelFormats.Pbgra32;
                default:
                    // Any other format throws, so the caller falls back to the HBITMAP route.
                    throw new NotSupportedException();
            }
        }


        internal static BitmapSource BitmapConversionIgnoreDPI(System.Drawing.Bitmap dbmp, bool freeze = true)
        {
            // GetHbitmap creates a GDI object outside the managed heap; the finally block deletes
            // it even when CreateBitmapSourceFromHBitmap throws.
            var hbmp = dbmp.GetHbitmap();
            try
            {
                var bmp = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hbmp, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                if (freeze) bmp.Freeze();
                return bmp;
            }
            finally
            {
                DeleteObject(hbmp);
            }
        }

        internal static BitmapImage GetBitmap(string path)
        {
            return GetBitmap(new MemoryStream(File.ReadAllBytes(path)));
        }
        internal static BitmapImage GetBitmap(MemoryStream stream)
        {
            // Rewound because callers often pass a stream they have just written to, whose
            // position is at its end.
            stream.Position = 0;

            BitmapImage bitmapImage = new BitmapImage();

            bitmapImage.BeginInit();
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.StreamSource = stream;
            bitmapImage.EndInit();
            return bitmapImage;
        }

        internal static BitmapSource ImageResize(BitmapSource bmps, double width, double height, bool aspect)
        {
            double w = 0;
            double h = 0;

            if (aspect)
            {
                // With aspect the smaller factor serves both axes so the image fits the box:
                // 800×600 into 400×400 gives min(0.5, 0.67) = 0.5, i.e. 400×300. Width and Height
                // are 96-DPI units, not pixels.
                w = h = Math.Min(width / bmps.Width, height / bmps.Height);
            }
            else
            {
                w = width / bmps.Width;
                h = height / bmps.Height;
            }

            var transform = new ScaleTransform(w, h);
            var tslot = new TransformedBitmap(bmps,transform);
            tslot.Freeze();
            return tslot;
        }



        internal static BitmapImage GetResizeBitmap(string path, int width, int height)
        {
            return GetResizeBitmap(new MemoryStream(File.ReadAllBytes(path)), width, height);
        }
        internal static BitmapImage GetResizeBitmap(BitmapSource source, int width, int height)
        {
            using (var ms = new MemoryStream())
            {
                //WPFのBitmapオブジェクトをPngBitmapEncoderに入れてMemoryに保存する
                var encoder = new PngBitmapEncoder();
                // Re-encoded as PNG so the MemoryStream overload can decode it again at a reduced
                // size.
                encoder.Frames.Add(BitmapFrame.Create(source));
                encoder.Save(ms); // MemoryStream保存

                return GetResizeBitmap(ms, width, height);
            }
        }

        internal static BitmapImage GetResizeBitmap(MemoryStream stream, int width, int height)
        {
            // BitmapFrameで読み込んで、WriteableBitmapとして取得  
            var wrtImage = new WriteableBitmap(BitmapFrame.Create(stream));
            // 元の画像サイズの何分の一に切り取るか  
            double t = Math.Max((double)wrtImage.PixelWidth / width, (double)wrtImage.PixelHeight / height);
            // Width and height must be positive. E.g. 1920x1080 into 640x480 gives t = max(3, 2.25)
            // = 3 and decodes at 640x360. A t below 1 would enlarge, so the image then keeps its own
            // size.
            if (t < 1) t = 1;

            // Rect -> System.Windows.Rect  
            var region = new Rect(0, 0, wrtImage.PixelWidth / t, wrtImage.PixelHeight / t);

            // MemoryStream読み込みポインタをリセット  
            stream.Position = 0;

            var bi = new BitmapImage();
            bi.BeginInit();

            // キャッシュ設定（キャッシュを禁止しないとストリームポインタを先頭に戻しても再度ファイルから読み込んでしまう）  
            bi.CacheOption = BitmapCacheOption.OnLoad;

            // MemoryStreamから読み込み  
            bi.StreamSource = stream;

            // 切り取りエリアのサイズを指定  
            bi.DecodePixelWidth = (int)region.Width;
            // Both sizes come from dividing by the same t, so the aspect ratio is kept, up to the
            // rounding down done by the int cast.
            bi.DecodePixelHeight = (int)region.Height;

            bi.EndInit();
            bi.Freeze();
            return bi;
        }

        internal static BitmapSource BitmapMerge(int pixcelWidth , int pixcelHeight , double dpi, params BitmapSource[] layers)
        {

            // RenderTargetBitmap accepts only Pbgra32 (or Default) as its pixel format.
            var rtb = new RenderTargetBitmap(pixcelWidth, pixcelHeight, dpi, dpi, PixelFormats.Pbgra32);
            // rtb.Width is pixel width × 96 / dpi, so this rectangle covers the whole target at
            // any dpi.
            Rect rectbg = new Rect(0, 0, rtb.Width, rtb.Height);
            var dv = new DrawingVisual();

            using (DrawingContext dcbg = dv.RenderOpen())
            {
                // Layers are drawn in array order, each stretched to the full canvas, so later
                // ones cover earlier ones; with no layers the result stays transparent.
                foreach (BitmapSource bmpl in layers)
                {
                    dcbg.DrawImage(bmpl, rectbg);
                }
            }

            rtb.Render(dv);
            return rtb;

        }

    }
}
