/*
 * Provides the control bar of a WPF media player. The host sets or binds its dependency properties
 * to show times, block counter, seek position, chapters, speed, loop, mute and volume. Mouse, drag
 * and popup events are forwarded by method name to whatever object is the DataContext, reached
 * through a dynamic `viewmodel` property. After loading, the slider thumbs get a MouseEnter hook
 * that fakes a button press, with one delayed retry if the templates are not ready yet. A flag
 * shared between the speed popup's Closed handler and the speed button's Click stops one click
 * from both closing and reopening the popup.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace EvriNex.View
{
	/// <summary>
	/// PlayerControl.xaml の相互作用ロジック
	/// </summary>
	public partial class PlayerControl : UserControl
	{
		/// <summary>
		/// Set by speedPopup_Closed and read then cleared by speedButton_Click, so it only ever
		/// swallows a single Click.
		/// </summary>
		private bool closedByButton;

		#region 依存関係プロパティ
		/// <summary>
		/// The CLR wrappers below only pass values through to SetValue and GetValue. WPF bindings
		/// and XAML write the registered property directly and skip the wrappers, so logic placed
		/// in a wrapper setter would not run for bound values.
		/// </summary>
		public static readonly DependencyProperty ControlVisibleProperty =
			DependencyProperty.Register(
			"ControlVisible",
			typeof(Visibility),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(Visibility.Visible));
		public static readonly DependencyProperty CurrentTimeProperty =
			DependencyProperty.Register(
			"CurrentTime",
			typeof(string),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata("Current"));
		public static readonly DependencyProperty DurationTimeProperty =
			DependencyProperty.Register(
			"DurationTime",
			typeof(string),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata("Duration"));
		public static readonly DependencyProperty BlockCounterProperty =
			DependencyProperty.Register(
			"BlockCounter",
			typeof(string),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata("Block"));
		/// <summary>
		/// Until the host sets them, the seek range runs from 0.0 to 10000.0 with the thumb at 0.0.
		/// </summary>
		public static readonly DependencyProperty SeekMaximumProperty =
			DependencyProperty.Register(
			"SeekMaximum",
			typeof(double),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(10000.0));
		public static readonly DependencyProperty SeekValueProperty =
			DependencyProperty.Register(
			"SeekValue",
			typeof(double),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(0.0));
		public static readonly DependencyProperty PlayPauseImageProperty =
			DependencyProperty.Register(
			"PlayPauseImage",
			typeof(System.Windows.Media.Imaging.BitmapSource),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty ChapterVisibleProperty =
			DependencyProperty.Register(
			"ChapterVisible",
			typeof(Visibility),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(Visibility.Collapsed));

		/// <summary>
		/// Typed as Array, so any element type can be bound; it is null until the host supplies a
		/// list.
		/// </summary>
		public static readonly DependencyProperty ChapterListProperty =
			DependencyProperty.Register(
			"ChapterList",
			typeof(Array),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty ChapterIndexProperty =
			DependencyProperty.Register(
			"ChapterIndex",
			typeof(int),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(0));

		public static readonly DependencyProperty PlaySpeedProperty =
			DependencyProperty.Register(
				"PlaySpeed",
				typeof(double),
				typeof(PlayerControl),
				new FrameworkPropertyMetadata(1.0));

		public static readonly DependencyProperty LoopONOFFProperty =
			DependencyProperty.Register(
				"LoopONOFF",
				typeof(bool),
				typeof(PlayerControl),
				new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty LoopImageProperty =
			DependencyProperty.Register(
			"LoopImage",
			typeof(System.Windows.Media.Imaging.BitmapSource),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty MuteONOFFProperty =
			DependencyProperty.Register(
				"MuteONOFF",
				typeof(bool),
				typeof(PlayerControl),
				new FrameworkPropertyMetadata(false));

		public static readonly DependencyProperty MuteImageProperty =
			DependencyProperty.Register(
			"MuteImage",
			typeof(System.Windows.Media.Imaging.BitmapSource),
			typeof(PlayerControl),
			new FrameworkPropertyMetadata(null));

		public static readonly DependencyProperty PlayVolumeProperty =
			DependencyProperty.Register(
				"PlayVolume",
				typeof(double),
				typeof(PlayerControl),
				new FrameworkPropertyMetadata(100.0));
		#endregion
		/// <summary>
		/// Captured in the constructor, which runs on the UI thread, so the retry in
		/// UserControl_Loaded runs back on that thread where the slider templates may be touched.
		/// </summary>
		private readonly TaskScheduler uiScheduler;
		/// <summary>
		/// Once it is true it is never reset here, so at most one delayed retry of the thumb hookup
		/// is ever scheduled.
		/// </summary>
		private bool delayflg;

		public PlayerControl()
		{
			InitializeComponent();
			// 固定のボタン画像
			TopImg.Source = ToBitmap(Properties.Resources.tbp_top);
			PrevImg.Source = ToBitmap(Properties.Resources.tbp_prev);
			StopImg.Source = ToBitmap(Properties.Resources.tbp_stop);
			NextImg.Source = ToBitmap(Properties.Resources.tbp_next);
			SpeedImg.Source = ToBitmap(Properties.Resources.tbp_speed);
			// FromCurrentSynchronizationContext throws if the current thread has no
			// synchronization context, so this must run where the control is created on the
			// dispatcher thread.
			uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
			delayflg = false;
		}

		private static ImageSource ToBitmap(System.Drawing.Bitmap bmp)
		{
			return Model.ImageExchanger.GetBitmap(bmp, System.Drawing.Imaging.ImageFormat.Png);
		}

		/// <summary>
		/// viewmodel
		/// </summary>
		dynamic viewmodel { get { return DataContext; } }

		/// <summary>
		/// コントロールの表示状態
		/// </summary>
		public Visibility ControlVisible
		{
			set { SetValue(ControlVisibleProperty, value); }
			get { return (Visibility)GetValue(ControlVisibleProperty); }
		}

		/// <summary>
		/// 現在のブロック開始時刻
		/// </summary>
		public string CurrentTime
		{
			set { SetValue(CurrentTimeProperty, value); }
			get { return (string)GetValue(CurrentTimeProperty); }
		}

		/// <summary>
		/// 動画全体の再生時間
		/// </summary>
		public string DurationTime
		{
			set { SetValue(DurationTimeProperty, value); }
			get { return (string)GetValue(DurationTimeProperty); }
		}

		/// <summary>
		/// 現在のブロック数表示
		/// </summary>
		public string BlockCounter
		{
			set { SetValue(BlockCounterProperty, value); }
			get { return (string)GetValue(BlockCounterProperty); }
		}

		/// <summary>
		/// シーク可能な終了値
		/// </summary>
		public double SeekMaximum
		{
			set { SetValue(SeekMaximumProperty, value); }
			get { return (double)GetValue(SeekMaximumProperty); }
		}

		/// <summary>
		/// シークバーのカーソル位置
		/// </summary>
		public double SeekValue
		{
			set { SetValue(SeekValueProperty, value); }
			get { return (double)GetValue(SeekValueProperty); }
		}

		/// <summary>
		/// 再生ボタンのアイコン
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource PlayPauseImage
		{
			set { SetValue(PlayPauseImageProperty, value); }
			get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(PlayPauseImageProperty); }
		}

		/// <summary>
		/// チャプター表示コントロールの表示状態
		/// </summary>
		public Visibility ChapterVisible
		{
			set { SetValue(ChapterVisibleProperty, value); }
			get { return (Visibility)GetValue(ChapterVisibleProperty); }
		}

		/// <summary>
		/// チャプター開始ブロック
		/// </summary>
		public Array ChapterList
		{
			set { SetValue(ChapterListProperty, value); }
			get { return (Array)GetValue(ChapterListProperty); }
		}

		/// <summary>
		/// チャプター表示アイテムの現在位置
		/// </summary>
		public int ChapterIndex
		{
			set { SetValue(ChapterIndexProperty, value); }
			get { return (int)GetValue(ChapterIndexProperty); }
		}

		/// <summary>
		/// 再生速度
		/// </summary>
		public double PlaySpeed
		{
			set { SetValue(PlaySpeedProperty, value); }
			get { return (double)GetValue(PlaySpeedProperty); }
		}

		/// <summary>
		/// ループするか
		/// </summary>
		public bool LoopONOFF
		{
			set { SetValue(LoopONOFFProperty, value); }
			get { return (bool)GetValue(LoopONOFFProperty); }
		}

		/// <summary>
		/// ループボタンのアイコン
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource LoopImage
		{
			set { SetValue(LoopImageProperty, value); }
			get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(LoopImageProperty); }
		}

		/// <summary>
		/// ミュートとするか
		/// </summary>
		public bool MuteONOFF
		{
			set { SetValue(MuteONOFFProperty, value); }
			get { return (bool)GetValue(MuteONOFFProperty); }
		}

		/// <summary>
		/// ミュートボタンのアイコン
		/// </summary>
		public System.Windows.Media.Imaging.BitmapSource MuteImage
		{
			set { SetValue(MuteImageProperty, value); }
			get { return (System.Windows.Media.Imaging.BitmapSource)GetValue(MuteImageProperty); }
		}

		/// <summary>
		/// 音量
		/// </summary>
		public double PlayVolume
		{
			set { SetValue(PlayVolumeProperty, value); }
			get { return (double)GetValue(PlayVolumeProperty); }
		}

		/// <summary>
		/// コントロールを作り終わったタイミングで発火
		/// ThumbにEvent登録をしようとしても、なぜか依存関係プロパティの値が変わるタイミングで登録されていることがわかり
		/// しかし、依存関係プロパティに新しくスーパークラスでThumbを登録しても継承先では再作成されてしまうため、
		/// control適応のタイミングでEvent登録処理をすることとした。
		/// ただ、やはりタイミングが早く登録が失敗してしまうことから、１秒程度待つようにしてメソッドを起動して登録している。
		/// </summary>
		private void UserControl_Loaded(object sender, RoutedEventArgs e)
		{

			//PARTなど内部要素操作部は個別設定

			try
			{

				// If the template is not applied yet, FindName returns null, `as Track` stays null
				// and reading Thumb throws. The catch below turns that into a retry.
				var volumeThumb =
					((volumeSlider.Template.FindName("PART_Track", volumeSlider) as Track).Thumb);
				// Removing the handler before adding it keeps exactly one subscription if Loaded
				// fires again, for example when the control is re-added to the visual tree.
				volumeThumb.MouseEnter -= Thumb_MouseEnter;//念のため削除
				volumeThumb.MouseEnter += Thumb_MouseEnter;
				var seekThumb =
					(seekingSlider.Template.FindName("PART_Track", seekingSlider) as Track).Thumb;
				seekThumb.MouseEnter -= Thumb_MouseEnter;//念のため削除
				seekThumb.MouseEnter += Thumb_MouseEnter;
			}
			catch (Exception)
			{
				//一秒後再登録
				if (!delayflg)
				{
					delayflg = true;//二重登録防止
					// The continuation calls this same method with null arguments one second
					// later, on uiScheduler. If that attempt also fails, delayflg is already true,
					// so nothing further is scheduled.
					Task.Delay(1000)
						.ContinueWith(_ => UserControl_Loaded(null,null), uiScheduler);
				}
			}
		}
		//object要素インスペクたおので参照時利用
		private void GetTypeTree(DependencyObject obj,String sp="")
		{
			// Walks the visual tree depth first. Each call stops scanning its remaining siblings
			// as soon as one of its direct children is a Thumb.
			var children = VisualTreeHelper.GetChildrenCount(obj);
			for (var i = 0; i < children; i++)
			{
				var child = VisualTreeHelper.GetChild(obj, i);
				if( child is Thumb) return;
				GetTypeTree(child, sp + " ");
			}
		}

		/// <summary>
		/// マウスが中に入った
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The call is bound at runtime by name on the DataContext. A null DataContext or one
			// without a matching method throws a RuntimeBinderException here, and the same holds
			// for every viewmodel call below.
			viewmodel.PlayerControl_MouseEnter(sender);
		}

		/// <summary>
		/// マウスが外に出た
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			viewmodel.PlayerControl_MouseLeave(sender);
		}

		/// <summary>
		/// マウスドラッグ時にマウスダウンイベントを起こす
		/// ※元が作っているスライダーは、エラーが出るわマウスイベントが上手く連動しないわでやってられない
		/// (たとえば中に入るときマウスボタン押してからでないと反応しないのに、的な)
		/// したがって別のスライダーででかめに隠しておき、実質スライダーのみのように振舞うように制御する
		/// 
		/// 今回は発生したイベントを(たまたまdragable状態なので)ボタンを押してもいないのにマウスボタンが
		/// 押されたと偽って投函する形で制御を行っている。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Thumb_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// A press that began outside the thumb still reports Pressed on entry. Captured is
			// null only when no element holds the mouse, so this does not fire again while a Thumb
			// already captures it during a drag.
			if (e.LeftButton == MouseButtonState.Pressed && e.MouseDevice.Captured == null)
			{
				// Raising MouseLeftButtonDown on the Thumb makes it capture the mouse and start
				// dragging, so the DragStarted and DragCompleted handlers below run as if the
				// thumb had been pressed directly.
				var m = new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, MouseButton.Left);
				m.RoutedEvent = UIElement.MouseLeftButtonDownEvent;
				(sender as Thumb).RaiseEvent(m);
			}
		}


		#region シークバー
		private void seekSlider_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
		{
			// The viewmodel supplies the tooltip text for the pointer position. A null or empty
			// result hides the popup instead of showing a blank one.
			string time = viewmodel.SeekSlider_ToolPopup(sender, e);
			if (String.IsNullOrEmpty(time))
			{
				if (seekPopup.IsOpen) seekPopup.IsOpen = false;
			}
			else
			{
				// The text and IsOpen are only written when they change, which avoids redundant
				// property updates on every mouse move.
				if (time != seekTime.Text) seekTime.Text = time;
				if (!seekPopup.IsOpen) seekPopup.IsOpen = true;
				var p = e.GetPosition(sender as Slider);
				// Centres the popup on the pointer. For example, with the pointer at X=200 and a
				// border 60 wide, the offset is 200 - 30 = 170. The vertical offset lifts the
				// popup by its own height.
				seekPopup.HorizontalOffset = p.X - seekBorder.ActualWidth / 2;
				seekPopup.VerticalOffset = -seekBorder.ActualHeight;
			}

		}

		private void seekSlider_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			if (seekPopup.IsOpen) seekPopup.IsOpen = false;
		}

		/// <summary>
		/// 推進ボタンを押したとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void seekSlider_DragStarted(object sender, DragStartedEventArgs e)
		{
			viewmodel.SeekSlider_DragStarted(sender);
		}

		/// <summary>
		/// 推進ボタンを離したとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void seekSlider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			// The popup is closed after the drag because the pointer may have left the slider
			// without raising MouseLeave while it was captured.
			viewmodel.SeekSlider_DragCompleted(sender);
			if (seekPopup.IsOpen) seekPopup.IsOpen = false;
		}

		#endregion

		#region 再生速度変更
		/// <summary>
		/// 再生速度変更ボタンを押したとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void speedButton_Click(object sender, RoutedEventArgs e)
		{
			// When the preceding Closed event saw the pointer on this button, the click is
			// consumed and the flag cleared, so the popup stays closed. Otherwise the click opens
			// it.
			if (closedByButton) { closedByButton = false; return; }
			speedPopup.IsOpen = true;
		}

		/// <summary>
		/// 再生速度スライダーをクローズしたとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void speedPopup_Closed(object sender, System.EventArgs e)
		{
			// Runs before the button's Click when a click outside closes the popup
			// (StaysOpen=False), before the button takes capture. If the pointer is on the speed
			// button at that moment, the same click would reopen the popup, so the flag makes the
			// next Click swallow itself.
			closedByButton = new Rect(speedButton.RenderSize).Contains(Mouse.GetPosition(speedButton));
		}

		/// <summary>
		/// 速度スライダーを押したとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void speedSlider_DragStarted(object sender, DragStartedEventArgs e)
		{
			// The speed value itself is handled by the viewmodel. Here only the start and end of a
			// drag are reported, with the slider as sender.
			viewmodel.SpeedSlider_DragStarted(sender);
		}

		/// <summary>
		/// 速度スライダーを離したとき
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void speedSlider_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			viewmodel.SpeedSlider_DragCompleted(sender);
		}

		#endregion
	}




}
