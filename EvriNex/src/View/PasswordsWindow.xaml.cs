/*
 * Password prompt bound to a view model supplied by the caller and called dynamically. Pressing
 * the left mouse button anywhere drags the window. OK closes the window with Result true only when
 * ToPlaying accepts the password; cancel always closes it with Result false.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using EvriNex.ViewModel;

namespace EvriNex.View
{
    /// <summary>
    /// PasswordsWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class PasswordsWindow : Window
    {
        public PasswordsWindow(Object context)
        {
            DataContext = context;
            InitializeComponent();

            this.MouseLeftButtonDown += new MouseButtonEventHandler((sender, e) => { DragMove(); });
        }

        private dynamic vm { get { return DataContext; } }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // A rejected password leaves the window open for another attempt.
            if (vm.ToPlaying(passText.Password))
            {
                vm.Result = true;
                Close();
            }
        }

        private void ngButton_Click(object sender, RoutedEventArgs e)
        {
            vm.Result = false;
            Close();
        }
    }
}
