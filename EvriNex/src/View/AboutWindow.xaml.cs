/*
 * Code-behind for the About window. It binds the window to a new AboutViewModel and closes it from
 * its close button.
 */
using System.Windows;

using EvriNex.ViewModel;

namespace EvriNex.View
{
    /// <summary>
    /// AboutWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            // The DataContext is assigned before InitializeComponent, so bindings created while
            // the XAML loads already find the view model.
            DataContext = new AboutViewModel();
            InitializeComponent();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Closing is the window's only action, so dismissing it needs no view-model
            // involvement.
            Close();
        }
    }
}
