/*
 * Checks a fixed server for a newer program version, downloads the update binary, and later
 * deletes the files that downloads left behind. UpdateCheck compares the server's reply, parsed as
 * a Version, with the running executable's file version. UpdateDownload saves the reply bytes as a
 * temp .exe and records its path under the UPDATE_LOG key. UpdateLog reads that key back and
 * deletes each listed file, then update.log itself. Each method catches every exception and
 * reports failure only through its return value.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace EvriNex.Model
{
    /// <summary>
    /// Shared endpoint URLs and the log key for the updater; being abstract, it cannot be created
    /// on its own.
    /// </summary>
    public abstract class tbpUpData
    {
        public const string UPCHECK_URL = "https://www.vendor.example/DL/TBP_Update/check.php";
        public const string UPDOWN_URL  = "https://www.vendor.example/DL/TBP_Update/down.php";
        public const string UPDATE_LOG  = "update.log";
    }

    internal class tbpUpdater : tbpUpData
    {
        private const  int      MOVEFILE_DELAY_UNTIL_REBOOT = 4;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern bool MoveFileEx(string lpExistingFileName, string lpNewFileName, int dwFlags);

        public static bool UpdateLog()
        {
            string  localInput;
            bool    ret;

            localInput = tbpSettings.LocalInput(UPDATE_LOG);
            // Nothing recorded, whether null or empty, counts as success because there is nothing
            // to clean up.
            if (string.IsNullOrEmpty(localInput) == true)
            {
                return true;
            }
            try
            {
                // 消えていない場合は強制削除
                string[]    split = localInput.Split(new string[]{ Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                // Each non-empty line is treated as one file path, so two recorded downloads give
                // two deletions. The first exception stops the loop and returns false, leaving the
                // remaining files in place.
                foreach (var item in split)
                {
                    if (File.Exists(item) == true)
                    {
                        File.Delete(item);
                    }
                }
                // ログファイル削除
                string  UpdateLogFilePath = Path.Combine(SettingData.tbp_LocalPath, UPDATE_LOG);
                if (File.Exists(UpdateLogFilePath) == true)
                {
                    File.Delete(UpdateLogFilePath);
                }
                ret = true;
            }
            catch (Exception)
            {
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// アップデートの有無を確認する
        /// </summary>
        /// <returns>ture:あり, false:なし</returns>
        public static bool UpdateCheck()
        {
            try
            {
                byte[]  binaryVersion;
                using (ExWebClient client = new ExWebClient())
                {
                    client.Timeout          = 5000;
                    // ５秒まで通信待ち
                    binaryVersion = client.UploadValues(UPCHECK_URL, new NameValueCollection());
                }
                // アップデートあり判定
                string now = Encoding.UTF8.GetString(binaryVersion);
                FileVersionInfo info        = FileVersionInfo.GetVersionInfo(Application.ExecutablePath);
                Version UpVer   = new Version(now);
                Version NowVer  = new Version(info.FileVersion);
                if (UpVer > NowVer)
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // 通信できなかった、またはバージョンを読めなかった
                return false;
            }
            return false;
        }
        /// <summary>
        /// バイナリをダウンロードする
        /// </summary>
        /// <returns>成功:保存先パス, 失敗:空文字列</returns>
        public static string UpdateDownload()
        {
            try
            {
                byte[] binary;
                using (ExWebClient client = new ExWebClient())
                {
                    // No timeout is set here, unlike UpdateCheck, so the client's own default
                    // applies.
                    binary = client.UploadValues(UPDOWN_URL, new NameValueCollection());
                }
                string  tempFilePath    = Path.GetTempFileName();
                // GetTempFileName creates an empty .tmp file. It is deleted so that only the .exe
                // with the same base name remains, e.g. tmpA1B2.exe beside the removed
                // tmpA1B2.tmp.
                File.Delete(tempFilePath);
                string  exeFilePath = Path.Combine(Path.GetDirectoryName(tempFilePath), Path.GetFileNameWithoutExtension(tempFilePath) + ".exe");
                File.WriteAllBytes(exeFilePath, binary);
                // The path is recorded only after the write succeeds, so UpdateLog is only given
                // files that exist.
                tbpSettings.LocalOutput(UPDATE_LOG, exeFilePath);   // 廃棄データとして残す
                return exeFilePath;
            }
            catch(Exception)
            {
                // An empty string means the request, the temp-file steps or the write failed.
                return string.Empty;
            }
        }
    }
}
