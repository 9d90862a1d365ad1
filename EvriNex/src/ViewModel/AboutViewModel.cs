/*
 * Fills three read-only values for an about view once, at construction: the title and version
 * label come from application resources, and the logo is converted from an embedded PNG resource.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;

using EvriNex.Model;

namespace EvriNex.ViewModel
{
    class AboutViewModel
    {
        /// <summary>
        /// タイトル
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// アセンブリのバージョン
        /// </summary>
        public string Version { get; private set; }

        /// <summary>
        /// ロゴ
        /// </summary>
        public BitmapSource Logo { get; private set; }

        public AboutViewModel()
        {
            Title = Application.Current.TryFindResource("title") as string;
            // Joins the "aversion" resource text and the executing assembly's version with a
            // space; a missing resource leaves only the space before the version.
            Version = $"{Application.Current.TryFindResource("aversion")} {Assembly.GetExecutingAssembly().GetName().Version}";
            Logo = ImageExchanger.GetBitmap(Properties.Resources.tbp_logo, System.Drawing.Imaging.ImageFormat.Png);
        }
    }
}
