/*
 * Code-behind for the file-information window. It can be built empty or with a supplied data
 * context, and it closes from its button.
 */
using System.Windows;

namespace EvriNex.View
{
    /// <summary>
    /// InfomationWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class InfomationWindow : Window
    {
        public InfomationWindow()
        {
            // The parameterless constructor builds the XAML. The other constructor chains to it,
            // so the XAML always exists before a context is assigned.
            InitializeComponent();
        }

        /// <summary>
        /// ファイル情報(InfomationViewModel)を表示する
        /// </summary>
        public InfomationWindow(object context) : this()
        {
            // The context is assigned after InitializeComponent, and the bindings update to it.
            // Passing null leaves the window without data.
            DataContext = context;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing discards the window. The context object it was given is not disposed here.
            Close();
        }
    }
}
