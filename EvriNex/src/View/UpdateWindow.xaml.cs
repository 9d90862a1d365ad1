/*
 * Shows an update window over a given view model and gives that model a way to close it.
 */
using System;
using System.Windows;

namespace EvriNex.View
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : Window
    {
        public UpdateWindow(object context)
        {
            InitializeComponent();
            DataContext = context;
            if (vm.CloseAction == null)
            {
                vm.CloseAction = new Action(() =>
                {
                    Close();
                });
            }
        }

        /// <summary>
        /// Late-bound, so the context must expose a CloseAction member.
        /// </summary>
        private dynamic vm => DataContext;
    }
}
