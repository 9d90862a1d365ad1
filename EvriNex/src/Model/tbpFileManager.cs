/*
 * Provides file and image helpers: file and folder picker dialogs, line-based UTF-8 reading and
 * writing without a byte-order mark, directory creation, stacking bitmaps into one image, PNG
 * saving, and opening the shell properties sheet or a help file. Read and write failures are
 * caught and reported as null or false. SettingManager builds its roaming-file methods on
 * ReadLinesFile, WriteLinesFile and CreateDirectory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Point = System.Windows.Point;

namespace EvriNex.Model
{
    /// <summary>
    /// ファイルマネージャクラス
    /// </summary>
    static class tbpFileManager
    {
        /// <summary>
        /// Object-type flags for SHObjectProperties; only SHOP_FILEPATH is passed here, meaning
        /// pszObjectName is a file path.
        /// </summary>
        const uint SHOP_PRINTERNAME = 0x00000001;
        const uint SHOP_FILEPATH = 0x00000002;
        const uint SHOP_VOLUMEGUID = 0x00000004;

        [DllImport("shell32.dll", EntryPoint = "SHObjectProperties")]
        static extern bool SHObjectProperties(IntPtr hwnd, uint shopObjectType,
            [MarshalAs(UnmanagedType.LPWStr)] string pszObjectName,
            [MarshalAs(UnmanagedType.LPWStr)] string pszPropertyPage);

        /// <summary>
        /// Show selecting file dialog
        /// </summary>
        /// <param name="title">Dialog title</param>
        /// <param name="filter">filter form display</param>
        /// <param name="defpath">default path</param>
        /// <returns>file full path</returns>
        public static string SelectFile(string title, string filter, string defpath)
        {
            var dialog = new OpenFileDialog
            {
                Title = title,
                Filter = filter
            };
            // A null or empty defpath leaves the dialog at its own default starting folder.
            if (!String.IsNullOrEmpty(defpath))
            {
                dialog.InitialDirectory = defpath;
            }
            dialog.Multiselect = false;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return dialog.FileName;
            }

            // Cancelling returns an empty string, not null.
            return string.Empty;
        }

        /// <summary>
        /// Read file from lines
        /// </summary>
        /// <param name="path">file path</param>
        /// <returns>Lines</returns>
        internal static IEnumerable<string> ReadLinesFile(string path)
        {
            // Returns null for a missing file and for any read error, but an empty list for an
            // existing empty file.
            if (!File.Exists(path)) { return null; }
            var lines = new List<string>();
            try
            {
                // FileShare.ReadWrite lets the file be read while another process or stream still
                // has it open for writing.
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var sr = new StreamReader(fs, new System.Text.UTF8Encoding(false)))
                {
                    while (!sr.EndOfStream)
                    {
                        lines.Add(sr.ReadLine());
                    }
                }
            }
            catch (Exception) { return null; }
            return lines;
        }

        /// <summary>
        /// Write file to lines
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="lines">Write lines</param>
        /// <param name="append">Apped flag</param>
        /// <returns>Success or fail</returns>
        internal static bool WriteLinesFile(string path, IEnumerable<string> lines, bool append)
        {
            try
            {
                // Append adds to the end and creates the file if missing, while Create truncates;
                // PutAppRoaming appends, so each download adds one path line to the log.
                var mode = append ? FileMode.Append : FileMode.Create;
                using (var fs = new FileStream(path, mode))
                using (var sw = new StreamWriter(fs, new System.Text.UTF8Encoding(false)))
                {
                    // Every item gets its own line terminator, so the written text always ends
                    // with a newline; a null lines argument throws and is reported as false.
                    foreach (var item in lines) { sw.WriteLine(item); }
                }
            }
            catch (Exception) { return false; }
            return true;
        }

        /// <summary>
        /// ディレクトリ作成
        /// </summary>
        /// <param name="dir">作成フォルダ</param>
        /// <returns>作成成否</returns>
        internal static bool CreateDirectory(string dir)
        {
            // An existing folder counts as success without being touched.
            if (Directory.Exists(dir)) { return true; }
            // Any exception, such as an invalid path or denied access, returns false.
            try
            {
                var info = Directory.CreateDirectory(dir);
                return info.Exists;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// UnpackSaveDialog
        /// </summary>
        /// <param name="rootpath">保存先親フォルダ</param>
        /// <returns>Success or fail</returns>
        public static string UnpackSave_Dialog(string rootpath = "")
        {
            // The description is looked up as the application resource "dsave"; TryFindResource
            // gives null when the resource is missing.
            var dialog = new FolderBrowserDialog { Description = (System.Windows.Application.Current.TryFindResource("dsave")) as string };
            // A null rootpath becomes empty so the dialog opens at its default location.
            dialog.SelectedPath = rootpath == null ? "" : rootpath;
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                return dialog.SelectedPath;
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Mearge some bitmaps
        /// </summary>
        /// <param name="pixcelWidth">width</param>
        /// <param name="pixcelHeight">height</param>
        /// <param name="dpi">DPI</param>
        /// <param name="layers">Layers list</param>
        /// <returns>Margeged bitmapsource</returns>
        internal static BitmapSource BitmapMerge(int pixcelWidth, int pixcelHeight, double dpi, params BitmapSource[] layers)
        {
            // 描画先のBitmap
            var dstBitmap = new RenderTargetBitmap(pixcelWidth, pixcelHeight, dpi, dpi, PixelFormats.Pbgra32);
            // Width and Height are in device-independent units, which equal pixels only at 96 DPI;
            // at 192 DPI a 200-pixel width gives 100 units, still covering the whole bitmap, and
            // DrawImage stretches each layer to this rect.
            var rect = new System.Windows.Rect(0, 0, dstBitmap.Width, dstBitmap.Height);

            // マージ実行
            var dv1 = new DrawingVisual();
            using (var dc1 = dv1.RenderOpen())
            {
                // Layers are drawn in array order, so later layers cover earlier ones except where
                // they are transparent.
                foreach (var layer in layers)
                {
                    dc1.DrawImage(layer, rect);
                }
            }

            // Render rasterises the visual; nothing appears in dstBitmap before this call.
            dstBitmap.Render(dv1);

            return dstBitmap;
        }

        internal static bool OutputImageFile(string path, BitmapSource image)
        {
            // path is a folder, and the file name carries a timestamp to the second, so two saves
            // in the same second target one file and FileMode.Create replaces the first.
            try
            {
                // save now image
                using (FileStream stream = new FileStream(System.IO.Path.Combine(path, $"CaptureImage_{DateTime.Now.ToString("yyyyMMddHHmmss")}.png"), FileMode.Create))
                {
                    PngBitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(stream);
                }

                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return false;
            }
        }

        public static void FileInfo_Show(string filePath, HwndSource source)
        {
            // Uses the window handle of source as the owner; the Boolean result is discarded.
            SHObjectProperties(source.Handle, SHOP_FILEPATH, filePath, string.Empty);
        }

        public static bool HelpFile_Show()
        {
            // The help file is looked for next to the executable; when it is missing the method
            // returns false and shows nothing.
            string helppath = System.IO.Path.Combine(System.Windows.Forms.Application.StartupPath, "tbplay.chm");

            if (!System.IO.File.Exists(helppath))
            {
                return false;
            }

            System.Windows.Forms.Help.ShowHelp(null, helppath);
            return true;
        }
    }
}
