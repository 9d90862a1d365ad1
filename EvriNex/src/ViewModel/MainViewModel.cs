/*
 * Drives the player window. Opening a file builds a TBCFileReader and a table of cumulative block
 * start times. The file then plays one block at a time. Each block gets a background image or a
 * temp-file video, three drawing bitmaps, a control operator, answer areas and audio. A
 * DispatcherTimer moves drawing, control and time displays to the current position. That position
 * comes from the audio player or, for timed or silent blocks, from a Stopwatch. BlockEnded chooses
 * what follows a block. StartUp must run before anything else, because it creates the player and
 * timer that every block change uses.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using BrariRel;
using BrariRel.Contents;
using BrariRel.Contents.Decode;
using BrariRelCodec.BrariRel.Contents.Data;
using EvriNex.Model;
using SymeVia.ViewModels;

using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace EvriNex.ViewModel
{
    /// <summary>
    /// プレイヤー画面(MainWindow)のビューモデル
    /// MainWindow・PlayerControlからdynamicで呼び出される。
    /// </summary>
    class MainViewModel : PlayerViewModel
    {
        #region メンバ
        /// <summary>
        /// The two arrays are parallel and indexed alike. Index 0 is left click, 1 is left double
        /// click, 2 is the wheel button, 3 is the fourth button and 4 is the fifth button.
        /// PlayerGrid_MouseEvent and GraffitiCanvas_MouseEvent read mouseActions by these same
        /// indexes.
        /// </summary>
        private static readonly string[] MOUSE_KEYS = { SettingData.MOUSEELEM_LEFTS, SettingData.MOUSEELEM_LEFTD,
            SettingData.MOUSEELEM_WHEEL, SettingData.MOUSEELEM_4TH, SettingData.MOUSEELEM_5TH };
        /// <summary>
        /// Gesture codes are stored as strings because the settings store returns strings.
        /// SettingUpdate parses them back to int.
        /// </summary>
        private static readonly string[] MOUSE_DEFAULTS = { MouseSetting.GES_PLAYPAUSE.ToString(), MouseSetting.GES_FULLWIN.ToString(),
            MouseSetting.GES_NOTHING.ToString(), MouseSetting.GES_PREBLOCK.ToString(), MouseSetting.GES_NEXTBLOCK.ToString() };

        /// <summary>
        /// Assigned in StartUp. SettingUpdate and ShutDown dereference it, so they need StartUp to
        /// have run.
        /// </summary>
        private XmlSettings settings;
        private bool bgFit;
        private bool seekPreview;
        /// <summary>
        /// Holds the gesture code for each mouse slot in MOUSE_KEYS order. Its length of 5 matches
        /// that array.
        /// </summary>
        private int[] mouseActions = new int[5];
        /// <summary>
        /// The four bar flags record what the user asked to see. UpdateBars combines them with
        /// isFullScreen to produce the actual Visibility values.
        /// </summary>
        private bool isFullScreen;
        private bool menuBar = true;
        private bool seekBar = true;
        private bool controlBar = true;
        private bool statusBar = true;
        /// <summary>
        /// Pixel size of the current background. It stays Empty until the first background is set,
        /// and FitBackground does nothing until then.
        /// </summary>
        private Size backSize = Size.Empty;

        /// <summary>
        /// Null while no file is open. Public actions that need a file return early in that case.
        /// </summary>
        private TBCFileReader reader;
        private string lastFolder = string.Empty;
        /// <summary>
        /// Cumulative start times in milliseconds, with BlockCount + 1 entries. Entry i is where
        /// block i begins in whole-file time, and the last entry is the total length.
        /// </summary>
        private int[] blockStarts;
        /// <summary>
        /// Equals reader.BlockCount while the final screen is shown. PlayPause, Stop, NextBlock,
        /// UpdateTime and ComponentOutput all test for this.
        /// </summary>
        private int blockIndex;
        /// <summary>
        /// Set when a pause block reaches its end and waits. The next PlayPause or seek uses it to
        /// continue past the block instead of replaying it.
        /// </summary>
        private bool blockFinished;
        private PlaybackState state = PlaybackState.None;

        private MFPlayer player;
        private DispatcherTimer timer;
        /// <summary>
        /// True when the current block is timed by the stopwatch rather than by the audio player.
        /// It decides both where BlockPosition reads time from and how the block ends.
        /// </summary>
        private bool useWatch;
        private Stopwatch watch = new Stopwatch();
        /// <summary>
        /// The block position, in milliseconds, that the stopwatch's zero stands for. It is set
        /// when a block loads or is seeked within.
        /// </summary>
        private int watchOffset;
        /// <summary>
        /// pendingStart and playOnOpen carry the requested start position and play flag until the
        /// audio player raises MediaOpened.
        /// </summary>
        private int pendingStart;
        private bool playOnOpen;

        private TBCDrawer drawer;
        private DrawableBitmap solid;
        private DrawableBitmap middle;
        private DrawableBitmap cursor;
        /// <summary>
        /// Position up to which drawing has been applied. It is the start of the range for the next
        /// DrawRangeMilli call and is reset to 0 on every block load.
        /// </summary>
        private int lastDraw;
        private TBCOperator controlOperator;
        /// <summary>
        /// Backing field of BackVideo. It is non-null only while a video block is shown.
        /// </summary>
        private MediaElement media;
        /// <summary>
        /// Path of the temporary copy of the current video background. ReleaseBlock deletes it.
        /// </summary>
        private string tempVideo;

        /// <summary>
        /// While the speed slider is dragged, PlaySpeed is stored but not pushed to the player.
        /// SpeedSlider_DragCompleted applies it.
        /// </summary>
        private bool speedDragging;
        /// <summary>
        /// Press position and button are recorded on mouse down. A release counts as a click only
        /// if it matches both.
        /// </summary>
        private Point pressPoint;
        private MouseButton pressButton;

        private Rect captureArea;
        /// <summary>
        /// Non-null only while range selection is active, from CAP_RNG until ResetCapture.
        /// capPath_MouseLeftButtonDown refuses to start without it.
        /// </summary>
        private CombinedGeometry captureGeometry;
        private bool capturing;
        private Point captureStart;
        /// <summary>
        /// Last folder chosen in a save dialog. It is the initial folder for the next capture or
        /// component output.
        /// </summary>
        private string captureFolder = string.Empty;
        /// <summary>
        /// Both cursors are built from resources in StartUp. GraffitiSelect switches between them.
        /// </summary>
        private Cursor penCursor;
        private Cursor eraseCursor;
        #endregion

        #region プロパティ… 画面
        /// <summary>
        /// 画面を閉じる動作
        /// </summary>
        public Action CloseAction { get; set; }

        /// <summary>
        /// 背景のスクロールビューア(制御データでスクロールされる)
        /// </summary>
        public ScrollViewer BackScroller { get; set; }

        /// <summary>
        /// The four bar Visibility properties are normally written by UpdateBars, which overwrites
        /// any direct assignment the next time it runs.
        /// </summary>
        public Visibility MenuVisible
        {
            get { return _menuvisible; }
            set { _menuvisible = value; RaisePropertyChanged("MenuVisible"); }
        }
        private Visibility _menuvisible = Visibility.Visible;

        public Visibility SeekVisible
        {
            get { return _seekvisible; }
            set { _seekvisible = value; RaisePropertyChanged("SeekVisible"); }
        }
        private Visibility _seekvisible = Visibility.Visible;

        public Visibility ControlVisible
        {
            get { return _controlvisible; }
            set { _controlvisible = value; RaisePropertyChanged("ControlVisible"); }
        }
        private Visibility _controlvisible = Visibility.Visible;

        public Visibility StatusVisible
        {
            get { return _statusvisible; }
            set { _statusvisible = value; RaisePropertyChanged("StatusVisible"); }
        }
        private Visibility _statusvisible = Visibility.Visible;

        /// <summary>
        /// 背景画像
        /// </summary>
        public BitmapSource BackImage
        {
            get { return _backimage; }
            set { _backimage = value; RaisePropertyChanged("BackImage"); }
        }
        private BitmapSource _backimage;

        /// <summary>
        /// 背景動画(Movie、TestMovieのブロック)
        /// </summary>
        public MediaElement BackVideo
        {
            get { return media; }
            set { media = value; RaisePropertyChanged("BackVideo"); }
        }

        /// <summary>
        /// 描画レイヤー(確定描画)
        /// </summary>
        public BitmapSource SolidImage
        {
            get { return _solidimage; }
            set { _solidimage = value; RaisePropertyChanged("SolidImage"); }
        }
        private BitmapSource _solidimage;

        /// <summary>
        /// 描画レイヤー(図形のドラッグ中)
        /// </summary>
        public BitmapSource MiddleImage
        {
            get { return _middleimage; }
            set { _middleimage = value; RaisePropertyChanged("MiddleImage"); }
        }
        private BitmapSource _middleimage;

        /// <summary>
        /// 描画レイヤー(カーソル)
        /// </summary>
        public BitmapSource CursorImage
        {
            get { return _cursorimage; }
            set { _cursorimage = value; RaisePropertyChanged("CursorImage"); }
        }
        private BitmapSource _cursorimage;

        /// <summary>
        /// 背景と描画レイヤーの表示幅
        /// </summary>
        public double ImageWidth
        {
            get { return _imagewidth; }
            set { _imagewidth = value; RaisePropertyChanged("ImageWidth"); }
        }
        /// <summary>
        /// NaN leaves the bound element's size unset (WPF auto size) until FitBackground assigns a
        /// real value.
        /// </summary>
        private double _imagewidth = double.NaN;

        /// <summary>
        /// 背景と描画レイヤーの表示高さ
        /// </summary>
        public double ImageHeight
        {
            get { return _imageheight; }
            set { _imageheight = value; RaisePropertyChanged("ImageHeight"); }
        }
        private double _imageheight = double.NaN;

        /// <summary>
        /// 解答領域(Test、TestMovieのブロック)
        /// </summary>
        public ObservableCollection<AnswersRect> AnswersList { get; } = new ObservableCollection<AnswersRect>();

        /// <summary>
        /// 参照URLの表示状態
        /// </summary>
        public Visibility ReferVisible
        {
            get { return _refervisible; }
            set { _refervisible = value; RaisePropertyChanged("ReferVisible"); }
        }
        private Visibility _refervisible = Visibility.Collapsed;
        #endregion

        #region プロパティ… コントロールバー
        public string CurrentTime
        {
            get { return _currenttime; }
            set { _currenttime = value; RaisePropertyChanged("CurrentTime"); }
        }
        /// <summary>
        /// TimeText is static, so it can run in field initializers. Every time field starts as
        /// "00:00:00".
        /// </summary>
        private string _currenttime = TimeText(0);

        public string DurationTime
        {
            get { return _durationtime; }
            set { _durationtime = value; RaisePropertyChanged("DurationTime"); }
        }
        private string _durationtime = TimeText(0);

        public string BlockCounter
        {
            get { return _blockcounter; }
            set { _blockcounter = value; RaisePropertyChanged("BlockCounter"); }
        }
        private string _blockcounter = string.Empty;

        /// <summary>
        /// シークバーの終了値(ファイル全体の再生時間、ミリ秒)
        /// </summary>
        public double SeekMaximum
        {
            get { return _seekmaximum; }
            set { _seekmaximum = value; RaisePropertyChanged("SeekMaximum"); }
        }
        private double _seekmaximum = 0;

        /// <summary>
        /// シークバーの位置(ファイル全体での再生位置、ミリ秒)
        /// </summary>
        public double SeekValue
        {
            get { return _seekvalue; }
            set { _seekvalue = value; RaisePropertyChanged("SeekValue"); }
        }
        private double _seekvalue = 0;

        public BitmapSource PlayPauseImage
        {
            get { return _playpauseimage; }
            set { _playpauseimage = value; RaisePropertyChanged("PlayPauseImage"); }
        }
        private BitmapSource _playpauseimage = ToBitmap(Properties.Resources.tbp_play);

        public Visibility ChapterVisible
        {
            get { return _chaptervisible; }
            set { _chaptervisible = value; RaisePropertyChanged("ChapterVisible"); }
        }
        private Visibility _chaptervisible = Visibility.Collapsed;

        public Array ChapterList
        {
            get { return _chapterlist; }
            set { _chapterlist = value; RaisePropertyChanged("ChapterList"); }
        }
        /// <summary>
        /// Stays null when the open file has no chapters. ChapterVisible then hides the chapter
        /// selector.
        /// </summary>
        private Array _chapterlist;

        /// <summary>
        /// 章の選択(選択した章の先頭ブロックに移動する)
        /// </summary>
        public int ChapterIndex
        {
            get { return _chapterindex; }
            set
            {
                _chapterindex = value;
                RaisePropertyChanged("ChapterIndex");
                // Only an index inside the list loads a block, and -1 (no selection) is just
                // stored. The chapter's first block loads from position 0 and keeps playing if
                // playback was running.
                if (reader != null && value >= 0 && value < ChapterList.Length)
                    LoadBlock(((ChapterData)ChapterList.GetValue(value)).Number, 0, state == PlaybackState.Play);
            }
        }
        /// <summary>
        /// -1 means no chapter is selected. FileOpen restores this value for every newly opened
        /// file.
        /// </summary>
        private int _chapterindex = -1;

        /// <summary>
        /// 再生速度(ファイルが高速再生を許可している場合のみ変更できる)
        /// </summary>
        public double PlaySpeed
        {
            get { return _playspeed; }
            set
            {
                // Files that do not allow fast playback force the speed to 1.0, so setting 2.0 on
                // such a file stores 1.0. With no file open the speed is also forced to 1.0.
                _playspeed = (reader != null && reader.IsSpeedPlay) ? value : 1.0;
                // During a slider drag the value is kept but not applied. DragCompleted assigns it
                // again with the flag cleared.
                if (!speedDragging) ApplySpeed();
                RaisePropertyChanged("PlaySpeed");
            }
        }
        private double _playspeed = 1.0;

        /// <summary>
        /// ブロックのループ再生
        /// </summary>
        public bool LoopONOFF
        {
            get { return _looponoff; }
            set
            {
                _looponoff = value;
                LoopImage = ToBitmap(value ? Properties.Resources.tbp_repeat_on : Properties.Resources.tbp_repeat_off);
                RaisePropertyChanged("LoopONOFF");
                // The status bar lists loop mode, so it is refreshed on every change.
                UpdateStatus();
            }
        }
        private bool _looponoff;

        public bool MuteONOFF
        {
            get { return _muteonoff; }
            set
            {
                _muteonoff = value;
                // Mute goes to both the audio player and the video element when they exist. Blocks
                // loaded later copy MuteONOFF in LoadBlock and Player_MediaOpened.
                if (player != null) player.IsMute = value;
                if (media != null) media.IsMuted = value;
                MuteImage = ToBitmap(value ? Properties.Resources.tbp_mute : Properties.Resources.tbp_volume);
                RaisePropertyChanged("MuteONOFF");
            }
        }
        private bool _muteonoff;

        public BitmapSource MuteImage
        {
            get { return _muteimage; }
            set { _muteimage = value; RaisePropertyChanged("MuteImage"); }
        }
        private BitmapSource _muteimage = ToBitmap(Properties.Resources.tbp_volume);

        /// <summary>
        /// 音量(0～100)
        /// </summary>
        public double PlayVolume
        {
            get { return _playvolume; }
            set
            {
                _playvolume = value;
                // The 0–100 value is scaled to the players' 0–1 range, so 75 becomes 0.75.
                if (player != null) player.Volume = value / 100;
                if (media != null) media.Volume = value / 100;
                RaisePropertyChanged("PlayVolume");
            }
        }
        private double _playvolume = 100;
        #endregion

        #region プロパティ… ステータスバー
        public string TotalTime
        {
            get { return _totaltime; }
            set { _totaltime = value; RaisePropertyChanged("TotalTime"); }
        }
        private string _totaltime = TimeText(0);

        public string ConnectTime
        {
            get { return _connecttime; }
            set { _connecttime = value; RaisePropertyChanged("ConnectTime"); }
        }
        private string _connecttime = TimeText(0);

        public string ProgressState
        {
            get { return _progressstate; }
            set { _progressstate = value; RaisePropertyChanged("ProgressState"); }
        }
        private string _progressstate = string.Empty;

        public string SpecialState
        {
            get { return _specialstate; }
            set { _specialstate = value; RaisePropertyChanged("SpecialState"); }
        }
        private string _specialstate = string.Empty;
        #endregion

        #region プロパティ… 落書き
        public Visibility GraffitiVisible
        {
            get { return _graffitivisible; }
            set { _graffitivisible = value; RaisePropertyChanged("GraffitiVisible"); }
        }
        private Visibility _graffitivisible = Visibility.Collapsed;

        public InkCanvasEditingMode GraffitiMode
        {
            get { return _graffitimode; }
            set { _graffitimode = value; RaisePropertyChanged("GraffitiMode"); }
        }
        private InkCanvasEditingMode _graffitimode = InkCanvasEditingMode.Ink;

        public Cursor GraffitiCursor
        {
            get { return _graffiticursor; }
            set { _graffiticursor = value; RaisePropertyChanged("GraffitiCursor"); }
        }
        private Cursor _graffiticursor;

        public System.Windows.Ink.DrawingAttributes GraffitiAttributes { get; } =
            new System.Windows.Ink.DrawingAttributes { Color = Colors.Black, Width = 4, Height = 4 };

        public System.Windows.Ink.StrokeCollection GraffitiStrokes { get; } = new System.Windows.Ink.StrokeCollection();

        /// <summary>
        /// 落書きコントロールの選択(ペン・消しゴム、太さ、色)
        /// </summary>
        public RelayCommand GraffitiCommand
        {
            get
            {
                // The command is created on first access and reused afterwards. The parameter is
                // passed on as a string.
                if (_graffiticommand == null)
                    _graffiticommand = new RelayCommand(param => GraffitiSelect(param as string));
                return _graffiticommand;
            }
        }
        private RelayCommand _graffiticommand;
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainViewModel()
        {
            // The backing field starts false without running the setter, so the matching loop icon
            // is set here.
            LoopImage = ToBitmap(Properties.Resources.tbp_repeat_off);
        }

        #region 起動・設定・終了
        /// <summary>
        /// 起動時処理(設定の読み込み、アップデートの確認)
        /// </summary>
        /// <param name="xmlSettings">設定</param>
        public void StartUp(XmlSettings xmlSettings)
        {
            settings = xmlSettings;
            // The player and timer created here are used by ReleaseBlock, which every LoadBlock
            // and ShutDownReader call. Opening a file before StartUp would therefore fail.
            player = new MFPlayer();
            player.MediaOpened += Player_MediaOpened;
            // For stopwatch-timed blocks the audio player's end event is ignored, because
            // PlayingTick ends those blocks by elapsed time.
            player.MediaEnded += (s, e) => { if (!useWatch) BlockEnded(false); };
            player.MediaFailed += (s, e) => DialogMessenger.SendError(this, Detail("dmediaerr", e.ErrorCode.ToString()));
            // The tick interval comes from SettingData.TBP_BLOCK_TRANS and sets how often drawing,
            // control and time displays catch up with the playback position.
            timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(SettingData.TBP_BLOCK_TRANS) };
            timer.Tick += (s, e) => PlayingTick();
            penCursor = new Cursor(new MemoryStream(Properties.Resources.tbp_pen));
            eraseCursor = new Cursor(new MemoryStream(Properties.Resources.tbp_erase));
            GraffitiCursor = penCursor;

            // The volume is stored as text and parsed as a double. It defaults to "100" when no
            // setting exists.
            PlayVolume = Convert.ToDouble(settings.GetSetting(SettingData.MAINELEM_PLAYER, SettingData.PLAYELEM_VOLUME, "100"));
            // A background is shown before any file is opened, which also gives backSize a value
            // so FitBackground can work.
            SetBackground(ToBitmap(Properties.Resources.tbp_initial));
            SettingUpdate();
            UpdateStatus();

            PlayerUpdate.DeleteUpdateLog();
            // The check runs only when the update setting is true, which is also the default. The
            // updater window is shown only if UpdateCheck reports an update.
            if (Convert.ToBoolean(settings.GetSetting(SettingData.MAINELEM_PLAYER, SettingData.PLAYELEM_UPDATE, bool.TrueString))
                && PlayerUpdate.UpdateCheck())
            {
                var uvm = new UpdateViewModel(true);
                // uvm.IsUpdate is read after Send returns. If it is true, the player window
                // closes.
                Messenger.Default.Send(this, new WindowMessage(this) { Type = WinMsgType.Updater, Context = uvm });
                // アップデートを実行した場合はプレイヤーを閉じる
                if (uvm.IsUpdate) CloseAction();
            }
        }

        /// <summary>
        /// 設定の再読み込み
        /// </summary>
        public void SettingUpdate()
        {
            bgFit = Convert.ToBoolean(settings.GetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_BGFIT, bool.FalseString));
            seekPreview = Convert.ToBoolean(settings.GetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_SEEK, bool.FalseString));
            // Each mouse slot is read with its own default, so a missing setting falls back to the
            // matching entry in MOUSE_DEFAULTS.
            for (int i = 0; i < MOUSE_KEYS.Length; i++)
                mouseActions[i] = Convert.ToInt32(settings.GetSetting(SettingData.OPTELEM_MOUSE, MOUSE_KEYS[i], MOUSE_DEFAULTS[i]));
            // bgFit may have changed, so the display size is recalculated.
            FitBackground();
        }

        /// <summary>
        /// 終了時処理(再生の停止、リソースの解放、音量の保存)
        /// </summary>
        public void ShutDown()
        {
            // If StartUp never ran there is no player to release and no settings to save.
            if (player == null) return;
            // The reader is released before the player is disposed, because ReleaseBlock still
            // calls player.CloseMedia.
            ShutDownReader();
            player.Dispose();
            // The volume is saved truncated to an integer, so 62.7 is stored as "62".
            settings.SetSetting(SettingData.MAINELEM_PLAYER, SettingData.PLAYELEM_VOLUME, ((int)PlayVolume).ToString());
            settings.SettingsSave();
        }
        #endregion

        #region ウィンドウ
        /// <summary>
        /// バーの表示切り替え
        /// </summary>
        /// <param name="barname">SettingData.BAR_*</param>
        public void BarIsChecked(string barname)
        {
            // Each call flips only the named bar. An unknown name changes nothing but still
            // refreshes the visibilities.
            switch (barname)
            {
                case SettingData.BAR_MENU: menuBar = !menuBar; break;
                case SettingData.BAR_SEEK: seekBar = !seekBar; break;
                case SettingData.BAR_CONT: controlBar = !controlBar; break;
                case SettingData.BAR_STTS: statusBar = !statusBar; break;
            }
            UpdateBars();
        }

        /// <summary>
        /// 全画面表示の切り替え(枠なし最大化、バー非表示)
        /// </summary>
        public void FullScreen()
        {
            var win = Application.Current.MainWindow;
            isFullScreen = !isFullScreen;
            // The window is set to Normal before its style changes and maximised again only when
            // entering full screen. Leaving full screen therefore always ends in Normal, whatever
            // state the window had before.
            win.WindowState = WindowState.Normal;
            win.WindowStyle = isFullScreen ? WindowStyle.None : WindowStyle.SingleBorderWindow;
            if (isFullScreen) win.WindowState = WindowState.Maximized;
            UpdateBars();
        }

        /// <summary>
        /// 全画面表示中はポインタがコントロールバー上にある間だけ表示する
        /// </summary>
        public void PlayerControl_MouseEnter(object sender)
        {
            // Outside full screen the bars already follow UpdateBars. In full screen only the seek
            // and control bars the user enabled are revealed, and PlayerControl_MouseLeave hides
            // them again.
            if (!isFullScreen) return;
            if (seekBar) SeekVisible = Visibility.Visible;
            if (controlBar) ControlVisible = Visibility.Visible;
        }

        public void PlayerControl_MouseLeave(object sender)
        {
            UpdateBars();
        }

        /// <summary>
        /// キー操作(Escapeで全画面表示を解除)
        /// </summary>
        public void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Escape is consumed only in full screen. Marking it Handled keeps other key handlers
            // from acting on it.
            if (e.Key == Key.Escape && isFullScreen)
            {
                FullScreen();
                e.Handled = true;
            }
        }

        public void window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Resizing matters only when bgFit is on, but FitBackground is called every time and
            // decides for itself.
            FitBackground();
        }

        /// <summary>
        /// 開いているファイルの情報
        /// </summary>
        /// <returns>ファイル情報、ファイルを開いていない場合はnull</returns>
        public object FileProperty(HwndSource source)
        {
            // Returns null when no file is open. Otherwise it returns a new view model filled from
            // the current reader.
            if (reader == null) return null;
            var info = new InfomationViewModel();
            info.InfomationLoaded(reader);
            return info;
        }

        /// <summary>
        /// ヘルプの表示
        /// </summary>
        public void HelpShow()
        {
            // An error dialog is shown when HelpFileOpen reports failure.
            if (!SettingManager.HelpFileOpen())
                DialogMessenger.SendError(this, Resource("dhelpnull"));
        }

        /// <summary>
        /// バーの表示状態を反映する(全画面表示中はメニュー・ステータスを隠し、シーク・コントロールは領域を残す)
        /// </summary>
        private void UpdateBars()
        {
            // In full screen, enabled seek and control bars become Hidden, which keeps their
            // layout space, while the menu and status bars become Collapsed. For example, full
            // screen with seekBar true gives SeekVisible Hidden and MenuVisible Collapsed.
            Visibility shown = isFullScreen ? Visibility.Hidden : Visibility.Visible;
            MenuVisible = menuBar && !isFullScreen ? Visibility.Visible : Visibility.Collapsed;
            StatusVisible = statusBar && !isFullScreen ? Visibility.Visible : Visibility.Collapsed;
            SeekVisible = seekBar ? shown : Visibility.Collapsed;
            ControlVisible = controlBar ? shown : Visibility.Collapsed;
        }

        /// <summary>
        /// 背景画像を表示する
        /// </summary>
        private void SetBackground(BitmapSource image)
        {
            BackImage = image;
            // The size is taken in pixels, not DIPs. The drawing layers in LoadBlock are created
            // at this size.
            backSize = new Size(image.PixelWidth, image.PixelHeight);
            FitBackground();
        }

        /// <summary>
        /// 背景と描画レイヤーの表示サイズ(BGFitの場合は表示領域に合わせる、それ以外は原寸)
        /// </summary>
        private void FitBackground()
        {
            if (backSize.IsEmpty) return;
            double scale = 1.0;
            // Scaling applies only with bgFit on and after the scroller has been laid out. Before
            // layout, ActualWidth is 0 and the original size is used.
            if (bgFit && BackScroller != null && BackScroller.ActualWidth > 0)
            {
                // The smaller ratio keeps the aspect ratio and fits both dimensions. A 1280×720
                // background in a 640×480 viewer gives min(0.5, 0.667) = 0.5, so the display is
                // 640×360.
                scale = Math.Min(BackScroller.ActualWidth / backSize.Width, BackScroller.ActualHeight / backSize.Height);
            }
            ImageWidth = backSize.Width * scale;
            ImageHeight = backSize.Height * scale;
        }
        #endregion

        #region ファイル
        /// <summary>
        /// ファイルを開いて先頭ブロックを再生する
        /// </summary>
        /// <param name="path">ファイルのパス(nullの場合はファイル選択ダイアログ)</param>
        public void FileOpen(string path)
        {
            // A null path opens a file dialog starting in the last used folder. A cancelled dialog
            // gives an empty path and nothing happens.
            if (path == null)
                path = tbpFileManager.SelectFile(Resource("dopen"), TBCFileReader.GetFilter(), lastFolder);
            if (string.IsNullOrEmpty(path)) return;

            // The new file is read and checked completely before the current file is replaced. Any
            // rejection leaves the current file playing.
            var newreader = new TBCFileReader(path);
            try
            {
                // Only TBCReadException is caught here. The new reader is disposed before the
                // error is shown.
                newreader.Read();
            }
            catch (TBCReadException e)
            {
                newreader.Dispose();
                DialogMessenger.SendError(this, Detail("dreaderr", e.Message));
                return;
            }
            // The folder is remembered once the file reads correctly, even if the password or
            // period check then rejects it.
            lastFolder = Path.GetDirectoryName(path);

            // 参加者パスワード
            if (newreader.IsPassword)
            {
                var pvm = new PasswordsViewModel(newreader.GetPasswords());
                Messenger.Default.Send(this, new WindowMessage(this) { Type = WinMsgType.Passwords, Context = pvm });
                // A failed or cancelled password entry discards the new reader.
                if (!pvm.Result)
                {
                    newreader.Dispose();
                    return;
                }
            }

            // 表示期間
            if (newreader.IsPeriod)
            {
                var period = newreader.GetViewablePeriod();
                // Only dates are compared, and both ends of the period are inclusive, so a file
                // opened on the period's last day is still accepted.
                if (DateTime.Today < period.Item1 || DateTime.Today > period.Item2)
                {
                    newreader.Dispose();
                    DialogMessenger.SendError(this, Detail("dperiod", $"{period.Item1:yyyy/MM/dd} - {period.Item2:yyyy/MM/dd}"));
                    return;
                }
            }

            // The old file's block and reader are released only after the new one has passed every
            // check.
            ShutDownReader();
            reader = newreader;

            // 章
            var chapters = reader.GetChapter();
            ChapterList = chapters?.ToArray();
            ChapterVisible = chapters == null ? Visibility.Collapsed : Visibility.Visible;
            // The backing field is set directly so the ChapterIndex setter does not load a block.
            // Raising the change clears the selection in the UI.
            _chapterindex = -1;
            RaisePropertyChanged("ChapterIndex");

            // 再生時間(静止画ブロックは表示時間)
            var durations = reader.GetDuration();
            // Each block lasts the longer of its audio duration and its show time in seconds ×
            // 1000. With durations 3.5 s and 0 s and show times 0 and 5, blockStarts becomes [0,
            // 3500, 8500].
            blockStarts = new int[reader.BlockCount + 1];
            for (int i = 0; i < reader.BlockCount; i++)
            {
                blockStarts[i + 1] = blockStarts[i] + Math.Max((int)durations[i].TotalMilliseconds, reader.GetShowTime(i) * 1000);
            }
            // The seek bar's range is the whole-file length, which is the last cumulative entry.
            SeekMaximum = blockStarts[reader.BlockCount];
            DurationTime = TotalTime = TimeText(blockStarts[reader.BlockCount]);

            // Speed goes through the setter, so a file that forbids fast playback still gets 1.0
            // and the players are updated.
            PlaySpeed = 1.0;
            // Opening a file always starts playing block 0 from its beginning.
            LoadBlock(0, 0, true);
        }

        /// <summary>
        /// ドロップできるファイルか(再生できるファイル1つ)
        /// </summary>
        public bool DragFileCheck(string[] files)
        {
            // Accepts only a single dropped file whose category TBCFileReader recognises.
            return files != null && files.Length == 1 && TBCFileReader.GetCategory(files[0]) != FileCategory.None;
        }

        /// <summary>
        /// 開いているファイルを閉じる
        /// </summary>
        private void ShutDownReader()
        {
            // The block is released before the reader is disposed, so nothing from the old file
            // stays in use.
            ReleaseBlock();
            reader?.Dispose();
            reader = null;
        }
        #endregion

        #region ブロック
        /// <summary>
        /// ブロックを読み込む(背景、描画、制御、音声、リンク、解答領域)
        /// </summary>
        /// <param name="num">ブロック番号</param>
        /// <param name="start">開始位置(ミリ秒)</param>
        /// <param name="play">再生するか</param>
        private void LoadBlock(int num, int start, bool play)
        {
            // Releasing first stops the timer and audio, disposes the old layers and deletes any
            // previous temp video before the new block's resources are created.
            ReleaseBlock();
            blockIndex = num;
            blockFinished = false;
            var names = reader.GetResourceName(num);
            var category = (FileCategory)reader.Category;

            // 背景(動画ファイルは MediaElement で表示する)
            if ((category == FileCategory.Movie || category == FileCategory.TestMovie)
                && tbpCommon.VIDEO_EXTENSIONS.Contains(Path.GetExtension(names.Background).ToLower()))
            {
                // MediaElement plays from a Uri, so the video bytes are written to a randomly
                // named temp file that keeps the original extension.
                tempVideo = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + Path.GetExtension(names.Background));
                File.WriteAllBytes(tempVideo, reader.GetBackgroundData(num));
                // Manual load and unload behaviour means the video starts or pauses only through
                // explicit calls such as ApplyVideoState. Speed, volume and mute are copied from
                // the current settings.
                BackVideo = new MediaElement
                {
                    LoadedBehavior = MediaState.Manual,
                    UnloadedBehavior = MediaState.Manual,
                    ScrubbingEnabled = true,
                    Stretch = Stretch.Fill,
                    SpeedRatio = PlaySpeed,
                    Volume = PlayVolume / 100,
                    IsMuted = MuteONOFF,
                    Source = new Uri(tempVideo)
                };
                // A video block has no bitmap, so the display size comes from the reader instead
                // of the image.
                BackImage = null;
                backSize = reader.GetDisplaySize(num);
                FitBackground();
            }
            else
            {
                // The resource stream is disposed as soon as the image has been decoded from it.
                using (var back = reader.GetBackgroundResource(num))
                {
                    SetBackground(ImageExchanger.GetImageFileIgnoreDPI(back));
                }
            }

            // 描画レイヤー(背景のピクセルサイズ)
            var size = backSize;
            if (!size.IsEmpty)
            {
                // All three layers match the background's pixel size at 96 DPI, so one pixel
                // equals one WPF unit. They are recreated for every block.
                solid = new DrawableBitmap((int)size.Width, (int)size.Height, 96);
                middle = new DrawableBitmap((int)size.Width, (int)size.Height, 96);
                cursor = new DrawableBitmap((int)size.Width, (int)size.Height, 96);
                SolidImage = solid.DrawingBitmap;
                MiddleImage = middle.DrawingBitmap;
                CursorImage = cursor.DrawingBitmap;
                // Drawing data is optional. Without it the layers stay blank and MoveTo skips
                // drawing.
                var pmd = reader.GetDrawingResource(num);
                if (pmd != null)
                {
                    drawer = new TBCDrawer(pmd, new System.Drawing.Size((int)size.Width, (int)size.Height));
                    // The drawer writes its initial content before any playback range is drawn.
                    drawer.DrawPreWrite(solid, middle, cursor);
                }
            }
            lastDraw = 0;

            // 制御
            var bcd = reader.GetControlResource(num);
            if (bcd != null)
            {
                controlOperator = new TBCOperator(bcd);
                // The operator prepares the scroller and video before playback. media is null for
                // image blocks.
                controlOperator.PreOperation(BackScroller, media);
            }

            // リンク(表示状態の変化で urlGrid を作り直す)
            var link = reader.GetLinkData(num);
            ReferVisible = Visibility.Collapsed;
            // The link is shown only when its URL (Item2) is non-empty. The caption can be empty.
            if (link != null && !string.IsNullOrEmpty(link.Item2)) ReferVisible = Visibility.Visible;

            // 解答領域
            if (category == FileCategory.Test || category == FileCategory.TestMovie)
            {
                var answers = reader.GetAnswerData(num);
                // Rectangles are paired with number lists by index. If there are 3 rectangles but
                // only 2 lists, the third gets null and clicking it does not jump.
                for (int i = 0; i < answers.Item1.Count; i++)
                {
                    AnswersList.Add(new AnswersRect(answers.Item1[i], i < answers.Item2.Count ? answers.Item2[i] : null));
                }
            }

            // The counter is 1-based, so block index 0 of 5 shows "1 / 5".
            BlockCounter = $"{num + 1} / {reader.BlockCount}";
            // The current-time label shows the block's start in whole-file time.
            CurrentTime = TimeText(blockStarts[num]);

            // 音声(表示時間のあるブロック、音声のないブロックは経過時間で進める)
            var audio = reader.GetAudioData(num);
            // The stopwatch times the block when it has a show time or no audio. In that case the
            // audio is never loaded, so a block with both audio and a show time plays silently for
            // its computed length.
            useWatch = reader.GetShowTime(num) > 0 || audio.Length == 0;
            watchOffset = start;
            pendingStart = start;
            playOnOpen = play;
            // A nonzero start first advances drawing and control to that point as a seek, so the
            // screen matches before playback.
            if (start > 0) MoveTo(start, true);
            UpdateTime(start);
            if (useWatch)
            {
                // Stopwatch blocks can start immediately. Audio blocks wait below for MediaOpened.
                if (play) StartPlayback(); else SetState(PlaybackState.Stop);
            }
            else
            {
                // Loading only requests the media. Position and play state come from pendingStart
                // and playOnOpen when MediaOpened fires.
                player.LoadMedia(audio, names.Audio);
            }
        }

        /// <summary>
        /// ブロックの再生を止めて表示を解放する
        /// </summary>
        private void ReleaseBlock()
        {
            // The timer stops first, so no tick runs against layers that are about to be disposed.
            timer.Stop();
            player.CloseMedia();
            // Reset zeroes the elapsed time. Each block starts counting from its own watchOffset.
            watch.Reset();
            drawer = null;
            controlOperator = null;
            AnswersList.Clear();
            solid?.Dispose();
            middle?.Dispose();
            cursor?.Dispose();
            solid = middle = cursor = null;
            // The bound images are cleared together with the disposed bitmaps, so the view keeps
            // no reference to them.
            SolidImage = MiddleImage = CursorImage = null;
            if (media != null)
            {
                // The video element is closed before it is removed, which lets the temp file below
                // be deleted.
                media.Close();
                BackVideo = null;
            }
            if (tempVideo != null)
            {
                // A failed delete, for example when the file is still locked, is ignored. The path
                // is cleared either way.
                try { File.Delete(tempVideo); } catch (Exception) { }
                tempVideo = null;
            }
        }

        /// <summary>
        /// 音声の読み込み完了(開始位置に移動して再生する)
        /// </summary>
        private void Player_MediaOpened(object sender, EventArgs e)
        {
            // The freshly loaded media gets the pending start position and the current speed,
            // volume and mute before playback is decided.
            player.Position = TimeSpan.FromMilliseconds(pendingStart);
            player.SpeedRate = PlaySpeed;
            player.Volume = PlayVolume / 100;
            player.IsMute = MuteONOFF;
            if (playOnOpen) StartPlayback(); else SetState(PlaybackState.Stop);
        }

        /// <summary>
        /// ブロック内の再生位置(ミリ秒)
        /// </summary>
        private int BlockPosition
        {
            // In stopwatch mode the position is offset plus scaled elapsed time: offset 2000, 1500
            // ms elapsed at speed 2.0 gives 5000. Otherwise it is the player's own position.
            get { return useWatch ? watchOffset + (int)(watch.ElapsedMilliseconds * PlaySpeed) : (int)player.Position.TotalMilliseconds; }
        }

        /// <summary>
        /// 再生中の定期処理(描画と制御を音声の位置に合わせる)
        /// </summary>
        private void PlayingTick()
        {
            int pos = BlockPosition;
            if (useWatch)
            {
                // Stopwatch blocks end when the position reaches the block length from
                // blockStarts. Audio blocks end through the player's MediaEnded event instead.
                int length = blockStarts[blockIndex + 1] - blockStarts[blockIndex];
                if (pos >= length)
                {
                    BlockEnded(false);
                    return;
                }
            }
            // Drawing and control catch up first, then the time displays.
            MoveTo(pos, false);
            UpdateTime(pos);
        }

        /// <summary>
        /// 描画と制御を指定位置まで進める(戻る場合は先頭から描き直す)
        /// </summary>
        /// <param name="pos">ブロック内の位置(ミリ秒)</param>
        /// <param name="isseek">シークの場合はtrue(再生状態は再現しない)</param>
        private void MoveTo(int pos, bool isseek)
        {
            // The drawer receives the range from the last drawn position to the new one.
            if (drawer != null) drawer.DrawRangeMilli(solid, middle, cursor, lastDraw, pos);
            lastDraw = pos;
            // isseek is passed through, so a seek lands on the operator's state at that position.
            controlOperator?.OperationRangeMilli(BackScroller, media, pos, isseek);
        }

        /// <summary>
        /// ブロックの終了(ループ、ポーズブロック、次のブロック、最終画面)
        /// </summary>
        /// <param name="passPause">ポーズブロックの待機から再開する場合はtrue</param>
        private void BlockEnded(bool passPause)
        {
            timer.Stop();
            watch.Stop();
            // The branches are tried in order: block loop, pause block wait, next block,
            // whole-file loop, final screen. passPause skips the first two, so continuing from a
            // pause block moves on even when block loop is on.
            if (LoopONOFF && !passPause)
            {
                LoadBlock(blockIndex, 0, true);
            }
            else if (reader.GetBlockCategory(blockIndex) == BlockCategory.Pause && !passPause)
            {
                // The block stays on screen, paused. PlayPause or a seek later continues from
                // here.
                blockFinished = true;
                SetState(PlaybackState.Pause);
            }
            else if (blockIndex + 1 < reader.BlockCount)
            {
                LoadBlock(blockIndex + 1, 0, true);
            }
            else if (reader.IsLoopPlay)
            {
                // The whole-file loop applies only after the last block.
                LoadBlock(0, 0, true);
            }
            else
            {
                ShowFinalScreen();
            }
        }

        /// <summary>
        /// 最終画面の表示
        /// </summary>
        private void ShowFinalScreen()
        {
            ReleaseBlock();
            // Setting the index one past the last block marks the final screen for the other
            // controls.
            blockIndex = reader.BlockCount;
            ReferVisible = Visibility.Collapsed;
            // The final screen's background is read at index BlockCount, one past the last block.
            using (var final = reader.GetBackgroundResource(reader.BlockCount))
            {
                SetBackground(ImageExchanger.GetImageFileIgnoreDPI(final));
            }
            CurrentTime = TimeText(SeekMaximum);
            // With blockIndex at BlockCount, UpdateTime ignores its argument and shows the full
            // length.
            UpdateTime(0);
            SetState(PlaybackState.Stop);
        }

        /// <summary>
        /// 参照URLの表示(urlGrid にブロックのリンクを置く)
        /// </summary>
        public void ReferURL_IsVisibleChanged(object sender)
        {
            var grid = sender as Grid;
            // The grid is emptied on every change, so an old block's link never stays. A new link
            // is added only while the grid is visible and the block has a URL.
            grid.Children.Clear();
            var link = reader?.GetLinkData(blockIndex);
            if (!grid.IsVisible || link == null || string.IsNullOrEmpty(link.Item2)) return;

            // The link text is the caption when one exists, otherwise the URL itself.
            var hyperlink = new Hyperlink(new Run(string.IsNullOrEmpty(link.Item1) ? link.Item2 : link.Item1));
            // Process.Start hands the URL to the system's default handler.
            hyperlink.Click += (s, e) => Process.Start(link.Item2);
            grid.Children.Add(new TextBlock(hyperlink)
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Bottom,
                Background = Brushes.White
            });
        }
        #endregion

        #region 再生操作
        public void PlayPause()
        {
            if (reader == null) return;
            // On the final screen, play restarts from block 0. A finished pause block continues to
            // the next step through BlockEnded(true).
            if (blockIndex >= reader.BlockCount)
                LoadBlock(0, 0, true);
            else if (state == PlaybackState.Play)
                PausePlayback();
            else if (blockFinished)
                BlockEnded(true);
            else
                StartPlayback();
        }

        /// <summary>
        /// 停止(ブロックの先頭に戻る)
        /// </summary>
        public void Stop()
        {
            if (reader == null || blockIndex >= reader.BlockCount) return;
            // Stop reloads the current block at position 0 without playing. It is ignored on the
            // final screen.
            LoadBlock(blockIndex, 0, false);
        }

        public void PreviousBlock()
        {
            if (reader == null) return;
            // The index is clamped at 0. On the final screen blockIndex is BlockCount, so this
            // loads the last block.
            LoadBlock(Math.Max(blockIndex - 1, 0), 0, state == PlaybackState.Play);
        }

        public void NextBlock()
        {
            // Ignored on the last block and on the final screen.
            if (reader == null || blockIndex + 1 >= reader.BlockCount) return;
            LoadBlock(blockIndex + 1, 0, state == PlaybackState.Play);
        }

        public void TopBlock()
        {
            if (reader == null) return;
            LoadBlock(0, 0, state == PlaybackState.Play);
        }

        public void LoopBlockSwitch()
        {
            LoopONOFF = !LoopONOFF;
        }

        private void StartPlayback()
        {
            // Only one clock runs, matching useWatch. The timer then keeps the display in step
            // with it.
            if (useWatch) watch.Start(); else player.Play();
            timer.Start();
            SetState(PlaybackState.Play);
        }

        private void PausePlayback()
        {
            timer.Stop();
            // The timer stops first, so no tick reads a position while the clock is being paused.
            if (useWatch) watch.Stop(); else player.Pause();
            SetState(PlaybackState.Pause);
        }

        private void SetState(PlaybackState newstate)
        {
            state = newstate;
            // The button shows pause while playing and play in every other state.
            PlayPauseImage = ToBitmap(state == PlaybackState.Play ? Properties.Resources.tbp_pause : Properties.Resources.tbp_play);
            UpdateStatus();
            // Every state change also brings the video element into line.
            ApplyVideoState();
        }

        /// <summary>
        /// 動画を再生状態に合わせる(再生中で記録が再生の場合は再生、それ以外は一時停止)
        /// </summary>
        private void ApplyVideoState()
        {
            if (media == null) return;
            // Video plays only while playback is running and the operator's last recorded video
            // event is VC_PLAY. Otherwise it is paused.
            if (state == PlaybackState.Play && controlOperator != null && controlOperator.LastPlayState == BCE_TYPE.VC_PLAY) media.Play(); else media.Pause();
        }

        private void ApplySpeed()
        {
            if (player != null) player.SpeedRate = PlaySpeed;
            if (media != null) media.SpeedRatio = PlaySpeed;
            UpdateStatus();
        }

        public void SpeedSlider_DragStarted(object sender)
        {
            speedDragging = true;
        }

        public void SpeedSlider_DragCompleted(object sender)
        {
            speedDragging = false;
            // Assigning the slider's final value with the drag flag cleared makes the setter apply
            // it.
            PlaySpeed = ((Slider)sender).Value;
        }
        #endregion

        #region シーク
        public void SeekSlider_DragStarted(object sender)
        {
            if (reader == null) return;
            // Stopping the timer keeps ticks from writing SeekValue while the thumb is being
            // dragged.
            timer.Stop();
        }

        /// <summary>
        /// シーク(その時間のブロックに移動し、音声・描画・制御を合わせる)
        /// </summary>
        public void SeekSlider_DragCompleted(object sender)
        {
            if (reader == null) return;
            int value = (int)((Slider)sender).Value;
            // Finds the last block that starts at or before the value, searching only real block
            // starts. With blockStarts [0, 3500, 8500] and value 4000, num is 1 and offset 500. A
            // value of 8500 gives num 1, offset 5000.
            int num = Math.Max(Array.FindLastIndex(blockStarts, 0, reader.BlockCount, s => s <= value), 0);
            int offset = value - blockStarts[num];
            bool play = state == PlaybackState.Play;
            // Moving to another block, or leaving a finished pause block, needs a full reload.
            // Within the same block the position is changed in place.
            if (num != blockIndex || blockFinished)
            {
                LoadBlock(num, offset, play);
                return;
            }
            if (useWatch)
            {
                // The stopwatch restarts from zero at the new offset and runs again only if
                // playback was running.
                watchOffset = offset;
                watch.Reset();
                if (play) watch.Start();
            }
            else
            {
                player.Position = TimeSpan.FromMilliseconds(offset);
            }
            MoveTo(offset, true);
            ApplyVideoState();
            UpdateTime(offset);
            // The timer stopped by DragStarted resumes only if playback was running.
            if (play) timer.Start();
        }

        /// <summary>
        /// シークプレビュー(ポインタ位置の時間)
        /// </summary>
        /// <returns>時間、表示しない場合はnull</returns>
        public string SeekSlider_ToolPopup(object sender, MouseEventArgs e)
        {
            var slider = sender as Slider;
            if (!seekPreview || reader == null || slider.ActualWidth <= 0) return null;
            // The pointer's X is turned into a 0–1 fraction of the slider width, so 150 px of 300
            // px with a 60000 ms maximum shows "00:01:00" × 0.5 = "00:00:30".
            double ratio = Math.Min(Math.Max(e.GetPosition(slider).X / slider.ActualWidth, 0), 1);
            return TimeText(ratio * SeekMaximum);
        }

        /// <summary>
        /// 再生位置の表示(ファイル全体での位置)
        /// </summary>
        private void UpdateTime(double pos)
        {
            // Block-relative positions become whole-file time by adding the block's start.
            double whole = blockIndex >= reader.BlockCount ? SeekMaximum : blockStarts[blockIndex] + pos;
            SeekValue = whole;
            ConnectTime = TimeText(whole);
        }
        #endregion

        #region マウス
        /// <summary>
        /// 押したボタンと位置を保持する(離した時にドラッグかどうかを判定する)
        /// </summary>
        public void PlayGrid_DragEvent(object sender, MouseButtonEventArgs e)
        {
            // Stored on press, so the release handler can tell a click from a drag.
            pressPoint = e.GetPosition(sender as IInputElement);
            pressButton = e.ChangedButton;
        }

        /// <summary>
        /// 再生画面のクリック(解答領域、設定されたマウス操作)
        /// </summary>
        public void PlayerGrid_MouseEvent(object sender, MouseButtonEventArgs e)
        {
            // 落書き中はキャンバスが受け取る
            if (GraffitiVisible == Visibility.Visible) return;
            if (e.ButtonState == MouseButtonState.Released)
            {
                var p = e.GetPosition(sender as IInputElement);
                // A release counts as a click only with the same button and within the system's
                // minimum drag distance in both directions.
                if (e.ChangedButton != pressButton
                    || Math.Abs(p.X - pressPoint.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(p.Y - pressPoint.Y) > SystemParameters.MinimumVerticalDragDistance) return;
            }

            // 解答領域はそのグループの先頭ブロックへ
            var answer = (e.OriginalSource as FrameworkElement)?.DataContext as AnswersRect;
            // An answer area with at least one block number jumps to the first of them and plays.
            // Other clicks fall through to the gesture settings.
            if (answer != null && reader != null && answer.NumberList != null && answer.NumberList.Count > 0)
            {
                LoadBlock(answer.NumberList[0], 0, true);
                return;
            }

            switch (e.ChangedButton)
            {
                // A left click with ClickCount of 2 or more uses the double-click slot.
                case MouseButton.Left: MouseAction(mouseActions[e.ClickCount >= 2 ? 1 : 0]); break;
                case MouseButton.Middle: MouseAction(mouseActions[2]); break;
                case MouseButton.XButton1: MouseAction(mouseActions[3]); break;
                case MouseButton.XButton2: MouseAction(mouseActions[4]); break;
            }
        }

        /// <summary>
        /// 落書きキャンバス上の左ダブルクリック
        /// </summary>
        public void GraffitiCanvas_MouseEvent()
        {
            MouseAction(mouseActions[1]);
        }

        private void MouseAction(int action)
        {
            // Codes not listed here, such as GES_NOTHING, do nothing.
            switch (action)
            {
                case MouseSetting.GES_PLAYPAUSE: PlayPause(); break;
                case MouseSetting.GES_STOP: Stop(); break;
                case MouseSetting.GES_PREBLOCK: PreviousBlock(); break;
                case MouseSetting.GES_NEXTBLOCK: NextBlock(); break;
                case MouseSetting.GES_FULLWIN: FullScreen(); break;
            }
        }
        #endregion

        #region キャプチャ
        /// <summary>
        /// ウィンドウの領域を保持する
        /// </summary>
        public void CaptureArea(Rect area)
        {
            captureArea = area;
        }

        /// <summary>
        /// 画面キャプチャ
        /// </summary>
        /// <param name="kind">SettingData.CAP_*</param>
        /// <param name="canvassize">落書きキャンバスのサイズ</param>
        /// <param name="geometry">範囲選択の表示</param>
        public void ScreenCapture(string kind, Size canvassize, CombinedGeometry geometry)
        {
            switch (kind)
            {
                case SettingData.CAP_IMG:
                    {
                        // Image capture needs a background bitmap, so it does nothing on video
                        // blocks, where BackImage is null. A cancelled folder dialog also stops
                        // it.
                        if (BackImage == null || !SelectCaptureFolder()) return;
                        // Graffiti strokes are rendered from the canvas size to the background's
                        // pixel size, so they line up with the saved image. With no strokes, null
                        // is passed.
                        BitmapSource graffiti = GraffitiStrokes.Count == 0 ? null : tbpWindowManager.RenderExchange(
                            GraffitiStrokes, canvassize, new Size(BackImage.PixelWidth, BackImage.PixelHeight));
                        CaptureResult(tbpWindowManager.ImageSaving(captureFolder, BackImage, SolidImage, graffiti));
                    }
                    break;
                case SettingData.CAP_WIN:
                    if (SelectCaptureFolder()) CaptureResult(tbpWindowManager.WindowCapture(captureFolder, captureArea));
                    break;
                case SettingData.CAP_RNG:
                    // ウィンドウ全体を覆って範囲選択を受け付ける(選択範囲はくり抜いて表示する)
                    captureGeometry = geometry;
                    // Exclude mode with a window-sized Geometry1 darkens everything. Geometry2,
                    // set while dragging, becomes the hole showing the selection.
                    captureGeometry.GeometryCombineMode = GeometryCombineMode.Exclude;
                    captureGeometry.Geometry1 = new RectangleGeometry(new Rect(captureArea.Size));
                    break;
            }
        }

        public bool capPath_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (captureGeometry == null) return false;
            captureStart = e.GetPosition(sender as IInputElement);
            // Selection starts only if capturing the mouse succeeds. The result is also returned
            // to the caller.
            capturing = ((UIElement)sender).CaptureMouse();
            return capturing;
        }

        public void capPath_MouseMove(object sender, MouseEventArgs e)
        {
            if (!capturing) return;
            // Rect built from two points normalises them, so dragging in any direction gives a
            // valid rectangle.
            captureGeometry.Geometry2 = new RectangleGeometry(new Rect(captureStart, e.GetPosition(sender as IInputElement)));
        }

        /// <summary>
        /// 範囲選択の終了
        /// </summary>
        /// <returns>選択した範囲の2点、選択していない場合はnull</returns>
        public Point[] capPath_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!capturing) return null;
            ((UIElement)sender).ReleaseMouseCapture();
            capturing = false;
            var end = e.GetPosition(sender as IInputElement);
            // A selection with zero width or height counts as no selection.
            if (end.X == captureStart.X || end.Y == captureStart.Y) return null;
            return new[] { captureStart, end };
        }

        /// <summary>
        /// 範囲キャプチャ(スクリーン座標)
        /// </summary>
        public void RectangleCapture(Point p1, Point p2)
        {
            if (SelectCaptureFolder()) CaptureResult(tbpWindowManager.WindowCapture(captureFolder, new Rect(p1, p2)));
        }

        public void ResetCapture()
        {
            capturing = false;
            captureGeometry = null;
        }

        private bool SelectCaptureFolder()
        {
            // A cancelled dialog keeps the previous folder and aborts the operation.
            var folder = tbpFileManager.UnpackSave_Dialog(captureFolder);
            if (string.IsNullOrEmpty(folder)) return false;
            captureFolder = folder;
            return true;
        }

        private void CaptureResult(bool result)
        {
            if (result) DialogMessenger.SendInformation(this, Detail("dcapture", captureFolder));
            else DialogMessenger.SendError(this, Resource("dcapturefail"));
        }
        #endregion

        #region 落書き・コンポーネント出力
        /// <summary>
        /// 落書きモードの切り替え(開始時は再生を一時停止する)
        /// </summary>
        public void ScribbleMode()
        {
            if (GraffitiVisible == Visibility.Visible)
            {
                GraffitiVisible = Visibility.Collapsed;
                // Closing scribble mode discards all strokes.
                GraffitiStrokes.Clear();
            }
            else
            {
                // Opening scribble mode pauses playback, so the picture does not change under the
                // drawing.
                if (state == PlaybackState.Play) PausePlayback();
                GraffitiVisible = Visibility.Visible;
            }
            UpdateStatus();
        }

        private void GraffitiSelect(string item)
        {
            switch (item)
            {
                case "pen": GraffitiMode = InkCanvasEditingMode.Ink; GraffitiCursor = penCursor; break;
                case "eraser": GraffitiMode = InkCanvasEditingMode.EraseByPoint; GraffitiCursor = eraseCursor; break;
                case "small": GraffitiAttributes.Width = GraffitiAttributes.Height = 2; break;
                case "medium": GraffitiAttributes.Width = GraffitiAttributes.Height = 4; break;
                case "large": GraffitiAttributes.Width = GraffitiAttributes.Height = 8; break;
                // Any other item is parsed as a colour string such as "Red" or "#FF0000".
                default: GraffitiAttributes.Color = (Color)ColorConverter.ConvertFromString(item); break;
            }
        }

        /// <summary>
        /// 表示中ブロックのデータを出力する
        /// </summary>
        /// <param name="kind">SettingData.COMP_*</param>
        public void ComponentOutput(string kind)
        {
            // Output needs a real block, so it is ignored on the final screen.
            if (reader == null || blockIndex >= reader.BlockCount) return;
            var folder = tbpFileManager.UnpackSave_Dialog(captureFolder);
            if (string.IsNullOrEmpty(folder)) return;

            var names = reader.GetResourceName(blockIndex);
            var parts = new List<Tuple<string, byte[]>>();
            // COMP_ALL collects all four parts. Any other kind collects only its matching part.
            bool all = kind == SettingData.COMP_ALL;
            if (all || kind == SettingData.COMP_IMG) parts.Add(Tuple.Create(names.Background, reader.GetBackgroundData(blockIndex)));
            if (all || kind == SettingData.COMP_CTL) parts.Add(Tuple.Create(names.Control, reader.GetControlData(blockIndex)));
            if (all || kind == SettingData.COMP_DRW) parts.Add(Tuple.Create(names.Drawing, reader.GetDrawingData(blockIndex)));
            if (all || kind == SettingData.COMP_SND) parts.Add(Tuple.Create(names.Audio, reader.GetAudioData(blockIndex)));
            try
            {
                // Parts without a resource name are skipped. Files are named after the resource's
                // file name and overwrite existing files in the folder.
                foreach (var part in parts.Where(p => !string.IsNullOrEmpty(p.Item1)))
                    File.WriteAllBytes(Path.Combine(folder, Path.GetFileName(part.Item1)), part.Item2);
                DialogMessenger.SendInformation(this, Detail("doutput", folder));
            }
            catch (Exception e)
            {
                // The first failed write stops the output. Files written before it remain.
                DialogMessenger.SendError(this, Detail("doutputfail", e.Message));
            }
        }
        #endregion

        #region 共通
        /// <summary>
        /// ステータスバーの状態表示(再生状態、ループ・速度・落書き)
        /// </summary>
        private void UpdateStatus()
        {
            switch (state)
            {
                case PlaybackState.Play: ProgressState = Resource("splay"); break;
                case PlaybackState.Pause: ProgressState = Resource("spause"); break;
                default: ProgressState = Resource("sstop"); break;
            }
            var special = new List<string>();
            if (LoopONOFF) special.Add(Resource("sloop"));
            // Any speed other than 1.0 is shown with its value, for example "x1.5".
            if (PlaySpeed != 1.0) special.Add($"{Resource("sspeed")} x{PlaySpeed}");
            if (GraffitiVisible == Visibility.Visible) special.Add(Resource("sscribble"));
            SpecialState = string.Join(" ", special);
        }

        private static string Resource(string key)
        {
            // A missing resource key yields null instead of throwing.
            return Application.Current.TryFindResource(key) as string;
        }

        /// <summary>
        /// メッセージと詳細(2行目)
        /// </summary>
        private static string Detail(string key, string detail)
        {
            // The detail goes on a second line under the looked-up message.
            return Resource(key) + Environment.NewLine + detail;
        }

        private static string TimeText(double milliseconds)
        {
            // The "hh" format shows the hours component only, so whole days are dropped: 90061000
            // ms shows "01:01:01".
            return TimeSpan.FromMilliseconds(milliseconds).ToString(@"hh\:mm\:ss");
        }

        /// <summary>
        /// リソース画像の変換
        /// </summary>
        private static BitmapSource ToBitmap(System.Drawing.Bitmap bmp)
        {
            // Resource bitmaps are converted through PNG into WPF BitmapSource objects.
            return ImageExchanger.GetBitmap(bmp, ImageFormat.Png);
        }
        #endregion
    }
}
