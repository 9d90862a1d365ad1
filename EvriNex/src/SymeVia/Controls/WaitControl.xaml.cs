/*
 * A WPF wait indicator that shows a message with either a spinning ring or a determinate progress
 * bar. Four dependency properties each have a change callback that pushes the new value onto
 * elements named in the XAML (waitText, waitBar, barRoot, ringRoot). IsIndeterminate decides which
 * of the two roots is visible. WPF runs change callbacks only when a value actually changes, so
 * defaults are never pushed: the elements keep whatever the XAML gave them until a property is
 * first set to something different.
 */
using System.Windows;
using System.Windows.Controls;

namespace SymeVia.Controls
{
    /// <summary>
    /// WaitControl.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class WaitControl : UserControl
    {
        /// <summary>
        /// Defaults to false, which shows the bar; the callback swaps the two roots on each change.
        /// </summary>
        public static readonly DependencyProperty IsIndeterminateProperty =
            DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(WaitControl),
                new PropertyMetadata(false, (sender, e) => (sender as WaitControl).OnIsIndeterminatePropertyChanged(sender, e)));
        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        /// <summary>
        /// The default empty string is not copied to waitText; only a later change reaches it.
        /// </summary>
        public static readonly DependencyProperty WaitMessageProperty =
            DependencyProperty.Register("WaitMessage", typeof(string), typeof(WaitControl),
                new PropertyMetadata(string.Empty, (sender, e) => (sender as WaitControl).OnWaitMessagePropertyChanged(sender, e)));
        public string WaitMessage
        {
            get { return (string)GetValue(WaitMessageProperty); }
            set { SetValue(WaitMessageProperty, value); }
        }

        /// <summary>
        /// Not clamped here; the bar's RangeBase coercion keeps its Value within Maximum, so a
        /// Progress of 150 with MaxProgress 100 shows a full bar.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty =
            DependencyProperty.Register("Progress", typeof(float), typeof(WaitControl),
                new PropertyMetadata(0f, (sender, e) => (sender as WaitControl).OnProgressPropertyChanged(sender, e)));
        public float Progress
        {
            get { return (float)GetValue(ProgressProperty); }
            set { SetValue(ProgressProperty, value); }
        }

        /// <summary>
        /// Copied to waitBar.Maximum on change; the default 100 is never pushed.
        /// </summary>
        public static readonly DependencyProperty MaxProgressProperty =
            DependencyProperty.Register("MaxProgress", typeof(float), typeof(WaitControl),
                new PropertyMetadata(100f, (sender, e) => (sender as WaitControl).OnMaxProgressPropertyChanged(sender, e)));
        public float MaxProgress
        {
            get { return (float)GetValue(MaxProgressProperty); }
            set { SetValue(MaxProgressProperty, value); }
        }

        public WaitControl()
        {
            InitializeComponent();
            // Runs before any caller can set properties, so it normally sees the default false and
            // shows the bar; later changes go through the change callback.
            if (IsIndeterminate)
            {
                barRoot.Visibility = Visibility.Hidden;
                ringRoot.Visibility = Visibility.Visible;
            }
            else
            {
                ringRoot.Visibility = Visibility.Hidden;
                barRoot.Visibility = Visibility.Visible;
            }
        }

        private void OnIsIndeterminatePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                // Hidden rather than Collapsed, so the unused root still keeps its layout space
                // and the control's size does not jump when switching.
                barRoot.Visibility = Visibility.Hidden;
                ringRoot.Visibility = Visibility.Visible;
            }
            else
            {
                ringRoot.Visibility = Visibility.Hidden;
                barRoot.Visibility = Visibility.Visible;
            }
        }

        private void OnWaitMessagePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // A null value clears the text.
            waitText.Text = e.NewValue as string;
        }

        private void OnProgressPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // The boxed float is unboxed as float, then widened to the bar's double Value.
            waitBar.Value = (float)e.NewValue;
        }

        private void OnMaxProgressPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            waitBar.Maximum = (float)e.NewValue;
        }
    }
}
