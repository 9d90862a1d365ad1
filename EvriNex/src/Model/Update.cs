/*
 * Checks for and downloads application updates over HTTP through ExWebClient and the URLs
 * inherited from UpdateCommons. A check first probes a connection URL, then posts an empty form to
 * a checker URL and compares the returned version text with the file version of the running
 * executable. UpdateCheckTask performs this check on a pool thread and raises Checked on the
 * scheduler captured in the constructor. Download starts an asynchronous file download whose
 * progress and completion are reported through Downloading and Downloaded. Each downloaded path is
 * appended to the UPDATE_LOG roaming file so that DeleteUpdateLog can later remove those temporary
 * files.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;

namespace EvriNex.Model
{
    /// <summary>
    /// プレイヤー専用アップデート管理クラス
    /// </summary>
    class PlayerUpdate : UpdateCommons
    {
        #region Local variables
        /// <summary>
        /// Scheduler of the thread that constructed this object; UpdateCheckTask posts its
        /// continuation here so Checked handlers run on that thread.
        /// </summary>
        private TaskScheduler uiScheduler;
        /// <summary>
        /// Temporary .exe path of the current download, set by Download and read back by the
        /// completion handler.
        /// </summary>
        private string tempPath;
        #endregion

        #region Event
        /// <summary>
        /// Handler on Checked-event
        /// </summary>
        public event EventHandler<CheckArgs> Checked;
        /// <summary>
        /// Event on updated checked
        /// </summary>
        /// <param name="e">event data</param>
        protected virtual void OnChecked(CheckArgs e)
        {
            // With no subscribers the null-conditional call does nothing and the result is
            // dropped.
            Checked?.Invoke(this, e);
        }

        /// <summary>
        /// Handler on Downloading-event
        /// </summary>
        public event EventHandler<DownloadingArgs> Downloading;
        /// <summary>
        /// Event on update downloading
        /// </summary>
        /// <param name="e">event data</param>
        protected virtual void OnDownloading(DownloadingArgs e)
        {
            Downloading?.Invoke(this, e);
        }

        /// <summary>
        /// Handler on Downloaded-event
        /// </summary>
        public event EventHandler<DownloadedArgs> Downloaded;
        /// <summary>
        /// Event on downloaded update
        /// </summary>
        /// <param name="e">event data</param>
        protected virtual void OnDownloaded(DownloadedArgs e)
        {
            Downloaded?.Invoke(this, e);
        }

        /// <summary>
        /// Get update progress
        /// </summary>
        public Progress UpdateProgress { get; private set; }
        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        public PlayerUpdate()
        {
            // FromCurrentSynchronizationContext throws when the constructing thread has no
            // synchronization context, so the object must be created on a thread that has one,
            // such as the UI thread.
            uiScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            tempPath = String.Empty;
            // Starts at None; UpdateCheckTask overwrites it as the check advances or stops.
            UpdateProgress = Progress.None;
        }

        #region Static methods
        /// <summary>
        /// Delete log file for update
        /// </summary>
        public static void DeleteUpdateLog()
        {
            // Each line of the roaming UPDATE_LOG file is one previously downloaded temp path, as
            // written by WebClient_DownloadFileCompleted; null means the folder or the log is
            // absent or unreadable.
            var temppathes = SettingManager.GetAppRoaming(UPDATE_LOG);
            if (temppathes == null) { return; }
            foreach (var path in temppathes)
            {
                // A file that cannot be deleted is skipped so the remaining paths are still tried.
                try { File.Delete(path); }
                catch (Exception) { }
            }
            // The log itself is removed after its entries, so any path that failed to delete is no
            // longer tracked.
            SettingManager.DeleteAppRoaming(UPDATE_LOG);
        }

        /// <summary>
        /// Check of acceso for update web-server
        /// </summary>
        /// <returns>true if can connect</returns>
        public static bool IsNetworkConnecting()
        {
            try
            {
                // These ServicePointManager settings are process-wide and affect every later
                // request in the application, not only this client: they turn off the 100-Continue
                // handshake and allow TLS 1.0 through 1.2.
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                    | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                using (var client = new ExWebClient())
                {
                    // Timeout is in milliseconds; any exception, including a failed or timed-out
                    // connection, makes the method return false.
                    client.Timeout = 5000;
                    // Opening the stream is the whole test: on success it returns true without
                    // reading any data.
                    using (client.OpenRead(URL_CONNECT))
                    {
                        return true;
                    }
                }
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// Update check
        /// </summary>
        /// <returns>true if have update file</returns>
        public static bool UpdateCheck()
        {
            // A failed probe returns false, so a caller cannot tell no network from no update.
            if (!IsNetworkConnecting())
            {
                return false;
            }

            var curVer = String.Empty;
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                    | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                using (var client = new ExWebClient())
                {
                    client.Timeout = 5000;
                    var resbytes = client.UploadValues(URL_CHECKER, new NameValueCollection());
                    curVer = Encoding.UTF8.GetString(resbytes).TrimEnd();
                }
            }
            catch (Exception)
            {
                return false;
            }

            //現在のバージョンを取得する
            FileVersionInfo version = FileVersionInfo.GetVersionInfo(Path.Combine(App.ExePath, App.ExeFile));
            // The running executable's FileVersion string is parsed into a Version for comparison.
            var nowVer = new Version(version.FileVersion);
            // バージョンとして読めない応答は更新なし
            if (!Version.TryParse(curVer, out var lat_ver)) { return false; }

            return nowVer < lat_ver;
        }

        /// <summary>
        /// Check task for update
        /// </summary>
        public void UpdateCheckTask()
        {
            Task.Run(() =>
            {
                // Each exit path records in UpdateProgress why it stopped before returning, so the
                // Checked event can report Connecting or Request when no result was obtained.
                if (!IsNetworkConnecting())
                {
                    UpdateProgress = Progress.Connecting;
                    return false;
                }
                var curVer = String.Empty;
                try
                {
                    ServicePointManager.Expect100Continue = false;
                    ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                        | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                    using (var client = new ExWebClient())
                    {
                        // Uses a 10000 ms timeout, twice that of the static check.
                        client.Timeout = 10000;
                        var resbytes = client.UploadValues(URL_CHECKER, new NameValueCollection());
                        curVer = Encoding.UTF8.GetString(resbytes).TrimEnd();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                    UpdateProgress = Progress.Request;
                    return false;
                }
                // Complete is set as soon as the reply arrives, before the version is parsed, so
                // it describes the request and not the comparison.
                UpdateProgress = Progress.Complete;

                //現在のバージョンを取得する
                FileVersionInfo version = FileVersionInfo.GetVersionInfo(Path.Combine(App.ExePath, App.ExeFile));
                var nowVer = new Version(version.FileVersion);
                // A reply that cannot be parsed as a version throws here and faults the task; the
                // continuation then reports false with Progress.Request.
                var lat_ver = new Version(curVer);
                return nowVer < lat_ver;
            })
            .ContinueWith(chk => { OnChecked(chk.Exception == null ? new CheckArgs(chk.Result, UpdateProgress) : new CheckArgs(false, Progress.Request)); }, uiScheduler);
        }

        /// <summary>
        /// Update download task
        /// </summary>
        public void Download()
        {
            // The probe runs synchronously on the caller's thread and can block for up to its
            // timeout before the download starts.
            if (!IsNetworkConnecting())
            {
                OnDownloaded(new DownloadedArgs(false));
                return;
            }
            try
            {
                ServicePointManager.Expect100Continue = false;
                ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls
                    | System.Net.SecurityProtocolType.Tls11 | System.Net.SecurityProtocolType.Tls12;
                // The client is not disposed here because the download continues after this method
                // returns; WebClient_DownloadFileCompleted disposes it.
                var client = new ExWebClient();
                client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(WebClient_DownloadProgressChanged);
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(WebClient_DownloadFileCompleted);
                // GetRandomFileName already carries its own extension, so the name ends in two
                // extensions, the second being .exe, under the user's temp folder.
                tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".exe");
                // DownloadFileAsync returns at once; progress and completion arrive later through
                // the two handlers attached above.
                client.DownloadFileAsync(new Uri(URL_DOWNLOAD), tempPath);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                OnDownloaded(new DownloadedArgs(false));
            }

        }
        #endregion

        #region Eventhandlers
        /// <summary>
        /// update http progress event handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Event data</param>
        void WebClient_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Forwards WebClient progress unchanged; TotalBytesToReceive is -1 when the server
            // sends no content length.
            OnDownloading(new DownloadingArgs(e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive));
        }

        /// <summary>
        /// Update http completed event handler
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">Event data</param>
        void WebClient_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            ((WebClient)sender).Dispose();
            // The temp path is logged before success is checked, so DeleteUpdateLog also removes
            // files left by failed or cancelled downloads.
            SettingManager.PutAppRoaming(UPDATE_LOG, tempPath);

            // Cancellation or an error reports false with an empty path; only a completed download
            // passes tempPath to subscribers.
            if (e.Cancelled || e.Error != null)
            {
                OnDownloaded(new DownloadedArgs(false));
                return;
            }
            OnDownloaded(new DownloadedArgs(true, tempPath));
        }
        #endregion
    }

    /// <summary>
    /// Arguments of update checked-event
    /// </summary>
    public class CheckArgs : EventArgs
    {
        /// <summary>アップデートチェック結果</summary>
        public bool Result { get; private set; }

        /// <summary>アップデート進捗</summary>
        public Progress Progress { get; private set; }

        /// <summary>
        /// Update chcked result set constructor
        /// </summary>
        /// <param name="res">アップデートチェック結果</param>
        /// <param name="prog">Update progress</param>
        public CheckArgs(bool res, Progress prog)
        {
            Result = res;
            Progress = prog;
        }
    }

    /// <summary>
    /// Arguments of update downloading-event
    /// </summary>
    public class DownloadingArgs : EventArgs
    {
        /// <summary>ダウンロード進捗率</summary>
        public int Percentage { get; private set; }

        /// <summary>受信済みデータ</summary>
        public long ReceiveByte { get; private set; }

        /// <summary>全データ</summary>
        public long TotalByte { get; private set; }

        /// <summary>
        /// Update downloading result set constructor
        /// </summary>
        /// <param name="percent">ダウンロード進捗率</param>
        /// <param name="receive">受信済みデータ</param>
        /// <param name="total">全データ</param>
        public DownloadingArgs(int percent, long receive, long total)
        {
            Percentage = percent;
            ReceiveByte = receive;
            TotalByte = total;
        }
    }

    /// <summary>
    /// Arguments of update downloaded-event
    /// </summary>
    public class DownloadedArgs : EventArgs
    {
        /// <summary>ダウンロード終了ステータス</summary>
        public bool Result { get; private set; }

        /// <summary>ダウンロード先パス</summary>
        public string Path { get; private set; }

        /// <summary>
        /// Update downloaded result set constructor
        /// </summary>
        /// <param name="res">ダウンロード終了ステータス</param>
        /// <param name="path">ダウンロード先パス</param>
        public DownloadedArgs(bool res, string path = "")
        {
            // Path defaults to an empty string, which is what failure reports carry.
            Result = res;
            Path = path;
        }
    }
    /// <summary>
    /// Exception on update
    /// </summary>
    public class UpdeteExeption : Exception
    {
        /// <inheritdoc />
        public UpdeteExeption() : base() { }

        /// <inheritdoc />
        public UpdeteExeption(string message) : base(message) { }

        /// <inheritdoc />
        public UpdeteExeption(string message, Exception inner) : base(message, inner) { }
    }
}
