/*
 * Exposes five dependency properties on a status bar user control, one Visibility value and four
 * strings, so that a host can set or bind them; each keeps a fixed default until set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace EvriNex.View
{
    /// <summary>
    /// StatusBar.xaml 的交互逻辑
    /// </summary>
    public partial class StatusBar : UserControl
    {
        public StatusBar()
        {
            // Loads the control's XAML markup; this must run before any named element from it is
            // touched.
            InitializeComponent();
        }

        /// <summary>
        /// Registered as a Visibility with a Visible default, so the bar shows unless a host sets
        /// Collapsed or Hidden.
        /// </summary>
        public static readonly DependencyProperty StatusVisibleProperty =
            DependencyProperty.Register("StatusVisible", typeof(Visibility), typeof(StatusBar),
            new FrameworkPropertyMetadata(Visibility.Visible));

        public Visibility StatusVisible
        {
            // Goes through SetValue rather than a field, so WPF bindings, styles and change
            // notification see the new value.
            set { SetValue(StatusVisibleProperty, value); }
            get { return (Visibility)GetValue(StatusVisibleProperty); }
        }

        /// <summary>
        /// Defaults to the literal text "Progress"; the three string properties below follow the
        /// same pattern with the defaults "Special", "Connect" and "Total".
        /// </summary>
        public static readonly DependencyProperty ProgressStateProperty =
            DependencyProperty.Register("ProgressState", typeof(string), typeof(StatusBar),
            new FrameworkPropertyMetadata("Progress"));

        public string ProgressState
        {
            set { SetValue(ProgressStateProperty, value); }
            get { return (string)GetValue(ProgressStateProperty); }
        }

        public static readonly DependencyProperty SpecialStateProperty =
            DependencyProperty.Register("SpecialState", typeof(string), typeof(StatusBar),
            new FrameworkPropertyMetadata("Special"));

        public string SpecialState
        {
            set { SetValue(SpecialStateProperty, value); }
            get { return (string)GetValue(SpecialStateProperty); }
        }

        public static readonly DependencyProperty ConnectTimeProperty =
            DependencyProperty.Register("ConnectTime", typeof(string), typeof(StatusBar),
            new FrameworkPropertyMetadata("Connect"));

        public string ConnectTime
        {
            set { SetValue(ConnectTimeProperty, value); }
            get { return (string)GetValue(ConnectTimeProperty); }
        }

        public static readonly DependencyProperty TotalTimeProperty =
            DependencyProperty.Register("TotalTime", typeof(string), typeof(StatusBar),
            new FrameworkPropertyMetadata("Total"));

        public string TotalTime
        {
            set { SetValue(TotalTimeProperty, value); }
            get { return (string)GetValue(TotalTimeProperty); }
        }
    }
}
