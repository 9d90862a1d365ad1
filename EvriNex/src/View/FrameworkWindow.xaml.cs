/*
 * Code-behind for a notice window whose only behaviour is closing itself from its button.
 */
using System.Windows;

namespace EvriNex.View
{
    /// <summary>
    /// FrameworkWindow.xaml の相互作用ロジック
    /// .NET Framework 4.5.2 がない場合に表示する。
    /// </summary>
    public partial class FrameworkWindow : Window
    {
        public FrameworkWindow()
        {
            // Builds the window from its XAML. Nothing else is set up.
            InitializeComponent();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Close is the button's only effect. Nothing is returned to the code that opened the
            // window.
            Close();
        }
    }
}
