/*
 * Drives an update dialog that either starts from a confirmed state or asks PlayerUpdate to run a
 * check. It then reacts to PlayerUpdate's Checked, Downloading and Downloaded events by updating
 * bindable status, progress and button-state properties. IsNewer decides whether the download and
 * retry commands download or check again. A successful download starts the installer and closes
 * through CClose, which unsubscribes the handlers and calls CloseAction. The failure handlers and
 * CRetry share the delayReverse flag, so a failure arriving just after a retry keeps retry
 * enabled.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using EvriNex.Model;

namespace EvriNex.ViewModel
{
    // バージョン更新用
    internal class UpdateViewModel : ViewModelBase
    {

        public string UpdateTitle { get; set; }

        // 進行状況
        private string _progressState;
        public string ProgressState
        {
            get { return _progressState; }
            set
            {
                _progressState = value;
                RaisePropertyChanged("ProgressState");
            }
        }

        // ぐるぐる
        private bool _indeterminate;
        public bool Indeterminate
        {
            get { return _indeterminate; }
            set
            {
                _indeterminate = value;
                RaisePropertyChanged("Indeterminate");
            }
        }

        // progress
        private double _nowProgress;
        public double NowProgress
        {
            get { return _nowProgress; }
            set
            {
                _nowProgress = value;
                RaisePropertyChanged("NowProgress");
            }
        }

        private double _maxProgress;
        public double MaxProgress
        {
            get { return _maxProgress; }
            set
            {
                _maxProgress = value;
                RaisePropertyChanged("MaxProgress");
            }
        }

        // 処理bytes
        private double _nowBytes;
        public double NowBytes
        {
            get { return _nowBytes; }
            set
            {
                _nowBytes = value;
                RaisePropertyChanged("NowBytes");
            }
        }

        private double _maxBytes;
        public double MaxBytes
        {
            get { return _maxBytes; }
            set
            {
                _maxBytes = value;
                RaisePropertyChanged("MaxBytes");
            }
        }

        // 速度
        private string _byteRate;
        public string ByteRate
        {
            get { return _byteRate; }
            set
            {
                _byteRate = value;
                RaisePropertyChanged("ByteRate");
            }
        }

        // リトライボタン
        public string RetryButton { get; set; }

        // ダウンロードボタン
        public string DownloadButton { get; set; }

        // 閉じるボタン
        public string CloseButton { get; set; }

        // アップデート実行
        public bool IsUpdate { get; private set; }

        // 最新ならtrue
        private bool _isNewer;
        public bool IsNewer
        {
            get { return _isNewer; }
            set
            {
                _isNewer = value;
                RaisePropertyChanged("IsNewer");
            }
        }

        // リトライできるならtrue
        private bool _isRetry;
        public bool IsRetry
        {
            get { return _isRetry; }
            set
            {
                _isRetry = value;
                RaisePropertyChanged("IsRetry");
            }
        }

        // 保存したり
        private PlayerUpdate playerUpdate;
        /// <summary>
        /// Each failure path sets this to true and each retry first clears it; CRetry's delayed
        /// continuation disables retry only while it is still false.
        /// </summary>
        private bool delayReverse;
        /// <summary>
        /// Divisor that turns raw byte counts into the unit chosen by GetByteRate; it is 1 until
        /// the first Downloading event and is reset to 1 when a download ends.
        /// </summary>
        private int rateweight;

        // コンストラクタ
        public UpdateViewModel(bool upchecked)
        {
            ProgressState = string.Empty;
            // A check still to run shows the indeterminate indicator, while an already confirmed
            // state shows a determinate bar.
            Indeterminate = upchecked ? false : true;
            NowProgress = 0.0D;
            MaxProgress = 100.0D;
            NowBytes = 0.0D;
            MaxBytes = 0.0D;
            ByteRate = string.Empty;

            IsNewer = upchecked;
            IsUpdate = false;
            IsRetry = false;
            rateweight = 1;
            delayReverse = false;

            // アップデートをハンドル
            playerUpdate = new PlayerUpdate();
            // The handlers are attached before UpdateCheckTask starts below, so an early Checked
            // event still reaches Update_Checked.
            playerUpdate.Checked += Update_Checked;
            playerUpdate.Downloading += Update_Downloading;
            playerUpdate.Downloaded += Update_Downloaded;

            if (upchecked)
            {
                // すでに最新確認済みなら
                ProgressState = Application.Current.TryFindResource("unewer") as string;
            }
            else
            {
                // アップデートチェックから始まる
                ProgressState = Application.Current.TryFindResource("ucheck") as string;
                playerUpdate.UpdateCheckTask();
            }
        }

        // アップデートチェック完了
        private void Update_Checked(object sender, CheckArgs e)
        {
            Indeterminate = false;

            // 最新
            IsNewer = e.Result;
            // When true, the dialog waits for CDownload, and IsRetry is left as it was.
            if (IsNewer)
            {
                ProgressState = Application.Current.TryFindResource("unewer") as string;
                return;
            }

            // 更新取得できなかった
            delayReverse = true;

            // Only a failed Connecting or Request stage enables retry. Complete reports the
            // "ulatest" text without retry, and any other Progress value leaves the status text
            // empty.
            string ucheck = string.Empty;
            switch (e.Progress)
            {
                case Progress.Connecting:
                    ucheck = Application.Current.TryFindResource("uconfailed") as string;
                    IsRetry = true;
                    break;
                case Progress.Request:
                    ucheck = Application.Current.TryFindResource("ureqfailed") as string;
                    IsRetry = true;
                    break;
                case Progress.Complete:
                    ucheck = Application.Current.TryFindResource("ulatest") as string;
                    break;
            }
            ProgressState = ucheck;

        }

        // donwloading
        private void Update_Downloading(object sender, DownloadingArgs e)
        {
            NowProgress = e.Percentage;

            // byterate
            if (string.IsNullOrEmpty(ByteRate))
            {
                // An empty ByteRate means no unit has been chosen for this download, so the unit
                // and MaxBytes are fixed once from TotalByte. For example, 5,242,880 total bytes
                // gives "MB" with weight 1,048,576, so MaxBytes is 5 and 2,621,440 received bytes
                // show as 2.5.
                ByteRate = GetByteRate(e.TotalByte, out rateweight);
                MaxBytes = (double)e.TotalByte / rateweight;
            }
            NowBytes = (double)e.ReceiveByte / rateweight;
        }

        // KB表現に変更
        private string GetByteRate(long bytes, out int rate)
        {
            // Picks B, KB or MB, the largest unit in which the size is at least 1, and returns the
            // matching divisor through rate. For example, 2048 bytes gives kb2 = 2 and mb2 below
            // 1, so the result is "KB" with rate 1024.
            rate = 1;

            decimal kb2 = bytes / (decimal)(1024);
            if (kb2 < 1) return "B";
            rate *= 1024;

            decimal mb2 = kb2 / (decimal)(1024);
            if (mb2 < 1) return "KB";
            rate *= 1024;

            return "MB";
        }

        // donwloaded
        private void Update_Downloaded(object sender, DownloadedArgs e)
        {
            // Clearing ByteRate and rateweight lets the next download choose its unit again in
            // Update_Downloading.
            NowProgress = 0;
            NowBytes = 0;
            MaxBytes = 0;
            ByteRate = string.Empty;
            rateweight = 1;

            IsUpdate = e.Result;
            // On success the file at e.Path is started with the /SILENT argument and the dialog
            // closes through CClose. On failure retry is enabled, and delayReverse keeps CRetry's
            // pending reset from disabling it.
            if (IsUpdate)
            {
                // ダウンロード完了、インストーラ実行
                Process.Start(e.Path, "/SILENT");

                // 閉じる
                CClose.Execute(null);
            }
            else
            {
                // ダウンロード失敗、リトライ
                delayReverse = true;
                ProgressState = Application.Current.TryFindResource("udownfailed") as string;
                IsRetry = true;
            }

        }

        // update終了
        private void UpdateCleanup()
        {
            // Detaches all three handlers, so this PlayerUpdate instance stops calling into the
            // view model once the dialog closes.
            playerUpdate.Checked -= Update_Checked;
            playerUpdate.Downloading -= Update_Downloading;
            playerUpdate.Downloaded -= Update_Downloaded;
        }

        // 画面が閉じられるときの動作のアクセサ
        public Action CloseAction { get; set; }

        // 閉じる
        private RelayCommand _cClose;
        public RelayCommand CClose
        {
            get
            {
                // The command is created once, on first access. CloseAction is called without a
                // null check, so the view must assign it before this command runs.
                if (_cClose == null)
                    _cClose = new RelayCommand(param =>
                    {
                        UpdateCleanup();
                        CloseAction();
                    });
                return _cClose;
            }
        }

        // リトライ系
        private RelayCommand _cRetry;
        public RelayCommand CRetry
        {
            get
            {
                if (_cRetry == null)
                    _cRetry = new RelayCommand(param =>
                    {

                        // Cleared before the new attempt, so only a failure reported within the
                        // 250 ms window below can set it again.
                        delayReverse = false;

                        // With IsNewer true the retry repeats the download, as CDownload would;
                        // otherwise the update check runs again with the indeterminate indicator.
                        if (IsNewer)
                        {
                            // ダウンロードリトライ
                            ProgressState = Application.Current.TryFindResource("udownload") as string;
                            playerUpdate.Download();
                        }
                        else
                        {
                            // アップデートリトライ
                            Indeterminate = true;
                            ProgressState = Application.Current.TryFindResource("ucheck") as string;
                            playerUpdate.UpdateCheckTask();
                        }

                        // 誤task完了を排除
                        Task.Delay(250).ContinueWith(_ =>
                        {
                            // After 250 ms, retry is disabled unless a failure handler set
                            // delayReverse in the meantime. For example, a connection failure
                            // reported 100 ms after the click leaves IsRetry true.
                            if (!delayReverse)
                                IsRetry = false;
                        });

                    });
                return _cRetry;
            }
        }

        // ダウンロード
        private RelayCommand _cDownload;
        public RelayCommand CDownload
        {
            get
            {
                if (_cDownload == null)
                    _cDownload = new RelayCommand(param =>
                    {

                        // Does nothing unless IsNewer is true, whether the constructor argument or
                        // a Checked result set it.
                        if (IsNewer)
                        {
                            // ダウンロード
                            ProgressState = Application.Current.TryFindResource("udownload") as string;
                            playerUpdate.Download();
                        }
                    });
                return _cDownload;
            }
        }

        // 1フレーム処理する
        private void DoEvents()
        {
            // Runs a nested dispatcher loop until a Background-priority callback queued on the
            // current dispatcher sets Continue to false. Queued work of higher priority is
            // therefore processed before this returns.
            var frame = new System.Windows.Threading.DispatcherFrame();

            var callback = new System.Windows.Threading.DispatcherOperationCallback(obj =>
            {
                ((System.Windows.Threading.DispatcherFrame)obj).Continue = false;
                return null;
            });

            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Background, callback, frame);

            System.Windows.Threading.Dispatcher.PushFrame(frame);
        }
    }
}
