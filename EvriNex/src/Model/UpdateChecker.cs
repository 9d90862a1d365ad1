/*
 * Holds the fixed addresses and log file name used by the update process, and a WebClient subclass
 * whose per-request timeout can be changed. The DesignerCategory attribute makes Visual Studio
 * open the class as code instead of a designer.
 */
using System;
using System.ComponentModel;
using System.Net;

namespace EvriNex.Model
{
    internal abstract class UpdateCommons
    {
        /// <summary>
        /// アップデートチェック専用
        /// </summary>
        public static readonly string URL_CHECKER = "https://www.vendor.example/DL/TBP_Update/check.php";
        /// <summary>
        /// アップデーターダウンロード専用
        /// </summary>
        public static readonly string URL_DOWNLOAD = "https://www.vendor.example/DL/TBP_Update/down.php";
        /// <summary>
        /// アップデートファイルダウンロード専用
        /// </summary>
        public static readonly string URL_DUMP = "https://www.vendor.example/DL/TBP_Update/dump.php";
        /// <summary>
        /// アップデートログ
        /// </summary>
        public static readonly string UPDATE_LOG = "update.log";
        /// <summary>
        /// 生存確認チェック
        /// </summary>
        public static readonly string URL_CONNECT = "https://www.vendor.example/";
    }

    // タイムアウト値を変更できるWebClient  
    [System.ComponentModel.DesignerCategory("Code")]
    internal class ExWebClient: WebClient
    {
        // タイムアウト（ミリ秒） 
        private int _timeout = 0;
        /// <summary>
        /// Setting Timeout, even to zero, turns on the override; until then each request keeps
        /// WebRequest's own default timeout.
        /// </summary>
        public int Timeout
        {
            get
            {
                return this._timeout;
            }
            set
            {
                this._timeout = value;
                this.setTimeout = true;
            }
        }
        bool setTimeout = false;

        /// <summary>
        /// WebClient calls this for each request it makes, so the chosen timeout applies to every
        /// download and upload through this client.
        /// </summary>
        protected override WebRequest GetWebRequest(Uri address)
        {
            // 継承元のメソッドを実行して、WebRequestを取得  
            WebRequest req = base.GetWebRequest(address);
            if (this.setTimeout)
            {
                // WebRequestのタイムアウトを設定  
                req.Timeout = this.Timeout;
            }
            return req;
        }
    }
}
