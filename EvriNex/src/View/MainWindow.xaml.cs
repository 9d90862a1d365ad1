/*
 * Code-behind for the main player window: it sets a MainViewModel as DataContext and forwards
 * nearly all user input (mouse, keys, drag and drop, routed commands) to it through the dynamic vm
 * property, so those member calls are resolved only at run time. The Messenger registrations in
 * the constructor let the view model ask this window to show message boxes and owned dialogs.
 * Window_Loaded finishes startup: it fixes minimum sizes, hands the scroller to the view model,
 * builds XmlSettings from the command line, calls StartUp and then opens any startup file. The
 * static constructor keeps popup menus left-aligned for the whole process. The capture handlers
 * turn window or mouse-drag geometry into screen rectangles for the view model.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using EvriNex.Model;
using EvriNex.ViewModel;
using System.Windows.Interop;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO.Pipes;

namespace EvriNex.View
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Raw command-line arguments, stored by the constructor and parsed only in Window_Loaded.
        /// </summary>
        private string[] Args{get;set;}
        /// <summary>
        /// Assigned only in Window_Loaded; both option-dialog paths pass this same instance to
        /// OptionWindow.
        /// </summary>
        private XmlSettings Settings;
        /// <summary>
        /// Scribble overlay created in Window_Loaded; ScribbleMode_Executed adds it to mainGrid and
        /// removes it again.
        /// </summary>
        private GraffitiControl Graffiti{get;set;}
        
        /// <summary>
        /// Static routed commands used as identities by command bindings; they carry no logic
        /// themselves.
        /// </summary>
        public static readonly RoutedCommand ScreenCapture = new RoutedCommand();
        public static readonly RoutedCommand ControlView = new RoutedCommand();
        public static readonly RoutedCommand FullScreen = new RoutedCommand();
        public static readonly RoutedCommand MediaStop  = new RoutedCommand();
        public static readonly RoutedCommand MediaTopBlock = new RoutedCommand();
        public static readonly RoutedCommand MediaLoopBlock = new RoutedCommand();
        public static readonly RoutedCommand MediaSpeedUp = new RoutedCommand();
        public static readonly RoutedCommand MediaSpeedDown = new RoutedCommand();
        public static readonly RoutedCommand MediaSpeedNormal = new RoutedCommand();
        /// <summary>
        /// Must stay ascending: the speed-up and speed-down handlers step to the nearest entry
        /// above or below the current rate.
        /// </summary>
        private static readonly double[] speedRates = new double[]{0.8,1.0,1.5,2.0, 2.5, 3.0,4.0};
        public static readonly RoutedCommand OptionScreen = new RoutedCommand();
        public static readonly RoutedCommand ScribbleMode = new RoutedCommand();
        public static readonly RoutedCommand ComponentExtract = new RoutedCommand();
        public static readonly RoutedCommand HomePage = new RoutedCommand();
        public static readonly RoutedCommand UpdateScreen = new RoutedCommand();
        public static readonly RoutedCommand AboutScreen = new RoutedCommand();


        /// <summary>
        /// The DataContext is set before InitializeComponent so bindings created while the XAML
        /// loads resolve against the view model at once.
        /// </summary>
        public MainWindow(string[] _args = null)
        {
            this.DataContext = new MainViewModel {};
            InitializeComponent();
            this.MouseLeftButtonDown += (e, o) =>
            {
                // The window can be dragged only while no capture rectangle is drawn (screenArea
                // bounds empty) and the window still has a border, i.e. is not borderless full
                // screen.
                if (this.screenArea.Bounds == Rect.Empty && this.WindowStyle != WindowStyle.None) this.DragMove();
            };
            // A close action is installed only when the view model has none, so the view model can
            // close this window without a reference to it.
            if (vm.CloseAction == null)
            {
                vm.CloseAction = new Action(() =>
                    {
                        this.Close();
                    });
            }

            // Kept until Window_Loaded, which parses it.
            this.Args = _args;

            // Messengerの受信を登録する
            Messenger.Default.Register<DialogBoxMessage>(this, this.DialogMessenger);
            // Both registrations use this window as recipient, so these two handlers serve the
            // view model's requests.
            Messenger.Default.Register<WindowMessage>(this, this.WindowMessenger);
        }
        /// <summary>
        /// Runs once per process; it hooks StaticPropertyChanged so the alignment is forced again
        /// after any system parameter change.
        /// </summary>
        static MainWindow()
        {
            EnsureStandardPopupAlignment();
            SystemParameters.StaticPropertyChanged += (s,e) =>
            {
                EnsureStandardPopupAlignment();
            };
        }
        /// <summary>
        /// Reflection handle to the private backing field of SystemParameters.MenuDropAlignment; if
        /// the field is not found it is null and EnsureStandardPopupAlignment does nothing.
        /// </summary>
        private static readonly FieldInfo MenuDropInfo = typeof(SystemParameters).GetField("_menuDropAlignment", BindingFlags.NonPublic | BindingFlags.Static);
        private static void EnsureStandardPopupAlignment()
        {
            // When the system reports right-aligned menu drops, the static field is overwritten
            // with false so menus and popups open left-aligned to their owner.
            if (SystemParameters.MenuDropAlignment && MenuDropInfo != null)
            {
                MenuDropInfo.SetValue(null, false);
            }
        }
        /// <summary>
        /// Typed dynamic, so any member called through it is bound at run time; a name the view
        /// model lacks throws RuntimeBinderException only when that call is reached.
        /// </summary>
        private dynamic vm
        {
            get{return this.DataContext;}
        }

        /// <summary>
        /// ウィンドウ表示要求ハンドル
        /// </summary>
        public void WindowMessenger(WindowMessage winMsg)
        {
            // Each known type opens a modal dialog owned by this window; an unrecognised type
            // returns without showing anything.
            switch (winMsg.Type)
            {
                case WinMsgType.About:
                    AboutWindow aboutWindow = new AboutWindow
                    {
                        Owner = this
                    };
                    aboutWindow.ShowDialog();
                    break;

                case WinMsgType.Infomation:
                    InfomationWindow infomationWindow = new InfomationWindow
                    {
                        Owner = this
                    };
                    infomationWindow.ShowDialog();
                    break;

                case WinMsgType.Option:
                    OptionWindow optionWindow = new OptionWindow(Settings)
                    {
                        Owner = this
                    };
                    // Settings are reapplied only when the dialog returns true; false or null
                    // (cancel or close) leave the view model untouched.
                    if (optionWindow.ShowDialog() == true)
                        vm.SettingUpdate();
                    break;

                case WinMsgType.Passwords:
                    // The message's Context object is handed straight to the dialog.
                    PasswordsWindow passWindow = new PasswordsWindow(winMsg.Context)
                    {
                        Owner = this
                    };
                    passWindow.ShowDialog();
                    break;

                case WinMsgType.Updater:
                    UpdateWindow updateWindow = new UpdateWindow(winMsg.Context)
                    {
                        Owner = this
                    };
                    updateWindow.ShowDialog();
                    break;

                default:
                    return;
            }

        }

        /// <summary>
        /// ダイアログボックス表示メッセージ処理handle
        /// </summary>
        public void DialogMessenger(DialogBoxMessage diagMsg)
        {
            // ダイアログの表示
            MessageBoxResult result = MessageBox.Show(
                diagMsg.Message, 
                diagMsg.Caption, 
                diagMsg.Button, 
                diagMsg.Icon
            );

            // The chosen button is written back into the message object so the sender can read it
            // from the same instance.
            diagMsg.Result = result;
        }
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Minimum width is the image's minimum plus one resize border on each side; for
            // example, 320 plus two 4-pixel borders gives 328.
            this.MinWidth = backImage.MinWidth + SystemParameters.ResizeFrameVerticalBorderWidth * 2;
            // The height stacks both horizontal borders, the caption and the menu, control and
            // status bars; ActualHeight is only valid after layout, which is why this runs on
            // Loaded rather than in the constructor.
            this.MinHeight = 
                backImage.MinHeight         +
                SystemParameters.ResizeFrameHorizontalBorderHeight * 2 +
                SystemParameters.CaptionHeight + this.menuBar.ActualHeight + controlBar.ActualHeight +
                this.statusBar.ActualHeight;
            vm.BackScroller = imgscroller;
            this.Graffiti = new GraffitiControl();
            // The eraser is a 32 by 32 rectangle rather than the default stylus shape.
            this.graffitiCanvas.EraserShape = new RectangleStylusShape(32, 32);

            // Commandline指定のファイルをopen
            var arg = tbpArgsIdentify.GetArgsIdentify(Args);

            // Settings are built from the parsed arguments before StartUp, which receives them.
            this.Settings = new XmlSettings(arg);

            vm.StartUp(Settings);

            // A startup file is opened only after StartUp, and only when the parsed path is
            // non-empty.
            if (!string.IsNullOrEmpty(arg.StartupPath))
            {
                vm.FileOpen(arg.StartupPath);
            }
        }

        protected override void OnLocationChanged(EventArgs e)
        {
  		    // Nudging the offset forward and back forces the open popup to recompute its
  		    // placement, so it follows the window when the window moves.
  		    if (this.resultPopup.IsOpen)
            {
                this.resultPopup.HorizontalOffset += 1;
                this.resultPopup.HorizontalOffset -= 1;
            }
            base.OnLocationChanged(e);
        }


        // Drag&Dropイベントハンドラ
        private void Window_PreviewDragOver(object sender, DragEventArgs e)
        {
            // Copy is allowed only for file drops that the view model's DragFileCheck accepts;
            // everything else shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.FileDrop, true))
            {
                string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];

                if (this.vm.DragFileCheck(files))
                    e.Effects = DragDropEffects.Copy;
                else e.Effects = DragDropEffects.None;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            // Marked handled so the effect chosen here is not overridden by later default
            // handling.
            e.Handled = true;
        }
        private void Window_Drop(object sender, DragEventArgs e)
        {
            string[] files = e.Data.GetData(DataFormats.FileDrop) as string[];
            // Only the first dropped file is opened; any others are ignored.
            this.vm.FileOpen(files[0]);
        }
        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            this.vm.PreviewKeyDown(sender, e);
        }
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // The capture area is refreshed from Left, Top, Width and Height before the view
            // model's own size handler runs.
            this.vm.CaptureArea(new Rect(this.Left, this.Top, this.Width, this.Height));
            this.vm.window_SizeChanged(sender, e);
        }
        private void Window_Closed(object sender, EventArgs e)
        {
            this.vm.ShutDown();
        }

        // プレイグラウンド上での操作
        private void mainGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The drag event goes to the view model on every press; the general mouse event is
            // sent on press when the window is bordered and on release (mainGrid_PreviewMouseUp)
            // when borderless, so each click reaches it once.
            vm.PlayGrid_DragEvent(sender, e);
            if (this.WindowStyle != WindowStyle.None)
            {
                vm.PlayerGrid_MouseEvent(sender, e);

            }
        }
        private void mainGrid_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.WindowStyle == WindowStyle.None)
            {
                vm.PlayerGrid_MouseEvent(sender, e);
            }
        }
        
        private void urlGrid_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.vm.ReferURL_IsVisibleChanged(sender);
        }

        private void graffitiCanvas_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button double click reaches the view model.
            if (e.ButtonState == MouseButtonState.Pressed &&
                e.ChangedButton == MouseButton.Left &&
                e.ClickCount == 2)
            {
                vm.GraffitiCanvas_MouseEvent();
            }
        }

        //..........CommandBinding Executed() ハンドル


        // ツールバーのコマンド選択でファイルを開く
        private void OpenCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Called with null rather than a path.
            this.vm.FileOpen(null);
        }

        // 拡張画面キャブチャ
        private void ScreenCapture_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Starts from the window's own bounds; when maximized these are replaced by the bounds
            // of the monitor containing the window's top-left point.
            var side = new Rect(this.Left, this.Top, this.ActualWidth, this.ActualHeight);
            if (this.WindowState == WindowState.Maximized)
            {
                System.Drawing.Rectangle screen;
                // Borderless (full screen) uses the whole monitor; a bordered window uses the
                // working area, which excludes the taskbar.
                if (this.WindowStyle == WindowStyle.None)
                {
                    screen = System.Windows.Forms.Screen.GetBounds(new System.Drawing.Point((int)side.X, (int)side.Y));
                }
                else
                {
                    screen = System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)side.X, (int)side.Y));
                }
                side = new Rect(screen.X, screen.Y, screen.Width, screen.Height);
            }
            this.vm.CaptureArea(side);
            // The command parameter (or null if it is not a string) and the scribble canvas size
            // go with the capture request.
            this.vm.ScreenCapture((e.Parameter as string), new Size(graffitiCanvas.ActualWidth, graffitiCanvas.ActualHeight), this.screenArea);
        }
        // マウスキャプチャ通知
        private void CapturePath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cross cursor is shown only when the view model accepts the start of a rectangle.
            if (vm.capPath_MouseLeftButtonDown(sender,e))
                this.Cursor = System.Windows.Input.Cursors.Cross;
        }
    	private void CapturePath_MouseMove(object sender, MouseEventArgs e)
    	{
            vm.capPath_MouseMove(sender, e);
    	}
    	private void CapturePath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    	{
            // The arrow cursor is restored on every release, whether or not a rectangle was
            // captured.
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            Point[] points;
            // A null result means no rectangle was made; otherwise both corners are converted from
            // window to screen coordinates before capture.
            if ((points = vm.capPath_MouseLeftButtonUp(sender, e)) != null)
                vm.RectangleCapture(this.PointToScreen(points[0]), this.PointToScreen(points[1]));
            // Both overlay geometries are cleared and the capture state reset on every release, so
            // the next drag starts clean.
            screenArea.Geometry1 = Geometry.Empty;
            screenArea.Geometry2 = Geometry.Empty;
            vm.ResetCapture();
    	}
        
        // ファイルのプロパティ表示
        private void PropertiesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {            
            var hwndSource = PresentationSource.FromVisual(this) as HwndSource;
            // The window handle source is passed for the properties lookup; a null result means no
            // information window is shown.
            dynamic imgInfo = vm.FileProperty(hwndSource);
            if (imgInfo != null)
            {
                InfomationWindow infomationWindow = new InfomationWindow(imgInfo);
                infomationWindow.Owner = this;
                infomationWindow.ShowDialog();
            }
        }
  
        // ウィンドウを閉じる
        private void CloseCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Closeの呼び出し
            Close();
        }

        // ウィンドウのコントロールバー表示状態を変更
        private void ControlView_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.BarIsChecked(e.Parameter as string);
        }
        private void FullScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.FullScreen();
            
        }

        // ツールバーバーのコントロールバーメソッド
        // 再生
        private void PlayCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.PlayPause();
        }
        // 停止
        private void StopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.Stop();
        }
        // 前・次
        private void PreviousCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.PreviousBlock();            
        }
        private void NextCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.NextBlock();
            
        }
        // 先頭に移動
        private void TopBlockCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.TopBlock();
        }
        // ループトグル
        private void LoopBlockCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.LoopBlockSwitch();
        }
        // ミュート
        private void MuteCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles by reading the current value and writing its negation.
            this.vm.MuteONOFF = !this.vm.MuteONOFF;
        }
        // 再生スピード
        private void SpeedUpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var sprate = vm.PlaySpeed;
            // Picks the first rate above the current one: at 1.2 it finds 1.5; at 4.0 nothing is
            // above, the index is -1 and the speed stays.
            var _index = Array.FindIndex(speedRates,sp => sp > sprate);
            if (_index >= 0)
                this.vm.PlaySpeed = speedRates[_index];
        }
        private void SpeedDownCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var sprate = vm.PlaySpeed;
            // Picks the last rate below the current one: at 1.2 it finds 1.0; at 0.8 nothing is
            // lower and the speed is unchanged.
            var _index = Array.FindLastIndex(speedRates, sp => sp < sprate);
            if (_index >= 0)
                this.vm.PlaySpeed = speedRates[_index];
        }
        private void SpeedNormalCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            this.vm.PlaySpeed = 1.0;           
        }

        // 各種設定 表示
        private void OptionScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Same flow as the Option window message: settings are reapplied only on a true
            // result.
            OptionWindow optionWindow = new OptionWindow(Settings)
            {
                Owner = this
            };
            if (optionWindow.ShowDialog() == true)
                vm.SettingUpdate();
        }
        // 落書き モードの開始
        private void ScribbleMode_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The overlay's presence in mainGrid is the toggle state; the view model is notified
            // before removal when leaving the mode and after insertion when entering it.
            if (this.mainGrid.Children.Contains(this.Graffiti))
            {
                this.vm.ScribbleMode();
                this.mainGrid.Children.Remove(this.Graffiti);
            }
            else
            {
                // The overlay is placed in grid column 1 before being added.
                Grid.SetColumn(this.Graffiti, 1);
                this.mainGrid.Children.Add(this.Graffiti);
                this.vm.ScribbleMode();
                
            }
        }
        // 外部コンポーネント外部出力
        private void ComponentExtract_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The command parameter is cast to string, so any other non-null type throws
            // InvalidCastException.
            this.vm.ComponentOutput(((string)e.Parameter));
        }
        private void HelpCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            vm.HelpShow();
        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Every command bound to this handler is always enabled.
            e.CanExecute = true;
        }

        private void HomePage_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Tries the default handler for the address first, then a named browser executable,
            // then the shell; if the last attempt also fails, its exception propagates.
            try
            {
                System.Diagnostics.Process.Start("http://www.player-home.example/");
            }
            catch (Exception)
            {
                try
                {
                    System.Diagnostics.Process.Start("iexplore.exe", "http://www.player-home.example/");
                }
                catch (Exception)
                {
                    System.Diagnostics.Process.Start("explorer.exe", "http://www.player-home.example/");
                }
            }
        }

        private void UpdateScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // The view model is created here, not passed in, so its IsUpdate flag can be read
            // after the dialog closes.
            UpdateViewModel uvm = new UpdateViewModel(false);
            UpdateWindow updateWindow = new UpdateWindow(uvm)
            {
                Owner = this
            };
            updateWindow.ShowDialog();
            // When an update was chosen, the main window closes itself.
            if (uvm.IsUpdate) this.Close();
        }
        private void AboutScreen_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            AboutWindow aboutWindow = new AboutWindow
            {
                Owner = this
            };
            // Shown modeless here, unlike the About message path, which opens the same window
            // modally.
            aboutWindow.Show();
        }
    }
}
