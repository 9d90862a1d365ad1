/*
 * Reads and writes per-user settings files in the roaming and local application-data folders that
 * SettingManager resolves, trying to create the folder first when it is absent. Roaming output
 * replaces a file's content, either as plain text or as a saved XDocument, while local output
 * appends a line. Roaming input returns only a path, while local input returns the file's text.
 * Read and write failures are caught and reported as null or false rather than thrown. The
 * SettingData base supplies the element names, mode codes and timing constants that callers use
 * with these files.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.Linq;

namespace EvriNex.Model
{
    /// <summary>
    /// プレイヤー設定項目抽象クラス
    /// </summary>
    public abstract class SettingData
    {
        /// <summary>Administrator only option</summary>
        public const string AdminOption = "AdminOption";

        /// <summary>Media play mode</summary>
        public const string MediaMode = "ModeMedia";

        /// <summary>Layer動画変化遅延時間(ミリ秒)</summary>
        public const int TBP_BLOCK_TRANS = 30;

        /// <summary>音量プレビュー表示時間(ミリ秒)短い</summary>
        public const int TBP_SEEK_SHORTTIME = 5000;

        /// <summary>音量プレビュー表示時間(ミリ秒)中間</summary>
        public const int TBP_SEEK_MIDDLETIME = 300000;

        /// <summary>音量プレビュー表示時間(ミリ秒)長い</summary>
        public const int TBP_SEEK_LONGTIME = 1800000;

        /// <summary>キャプチャ表示時間(なし)</summary>
        public const int TBP_SEEK_NONE = 0;

        /// <summary>キャプチャ表示時間(60秒)短い</summary>
        public const int TBP_SEEK_SHORT = 60;

        /// <summary>キャプチャ表示時間(120秒)中間</summary>
        public const int TBP_SEEK_MIDDLE = 120;

        /// <summary>キャプチャ表示時間(180秒)長い</summary>
        public const int TBP_SEEK_LONG = 180;


        /// <summary>gestureCaptureurecode-code</summary>
        public const string CAP_IMG = "view";

        /// <summary>gestureCaptureurecode-code</summary>
        public const string CAP_WIN = "full";

        /// <summary>gestureCaptureurecode-code</summary>
        public const string CAP_RNG = "rect";


        /// <summary>barName-code</summary>
        public const string BAR_MENU = "menu";

        /// <summary>barName-code</summary>
        public const string BAR_SEEK = "seek";

        /// <summary>barName-code</summary>
        public const string BAR_CONT = "control";

        /// <summary>barName-code</summary>
        public const string BAR_STTS = "status";


        /// <summary>開放システムUI機能制御用値</summary>
        public const string COMP_IMG = "back";

        /// <summary>開放システムUI機能制御用値</summary>
        public const string COMP_CTL = "ctrl";

        /// <summary>開放システムUI機能制御用値</summary>
        public const string COMP_DRW = "draw";

        /// <summary>開放システムUI機能制御用値</summary>
        public const string COMP_SND = "sound";

        /// <summary>開放システムUI機能制御用値</summary>
        public const string COMP_ALL = "all";


        /// <summary>プレイヤービジュアル状態制御－進捗</summary>
        public const string STATE_PR = "PROGRESS";

        /// <summary>プレイヤービジュアル状態制御－特殊</summary>
        public const string STATE_SP = "SPECIAL";


        /// <summary>BrariRelのセキュリティキー</summary>
        public const string TBP_SVKEY = "BRARIREL";


        /// <summary>設定XMLファイル名</summary>
        public const string SETTINGS_XML = "settings.xml";

        /// <summary>ルートエレメント名</summary>
        public const string ROOTELEM_TBP = "EvriNex";


        /// <summary>再生オプション一階層目エレメント名</summary>
        public const string MAINELEM_PLAYER = "Main";


        /// <summary>ボリューム設定</summary>
        public const string PLAYELEM_VOLUME = "Volume";


        /// <summary>自動アップデート</summary>
        public const string PLAYELEM_UPDATE = "Update";


        /// <summary>表示オプション</summary>
        public const string OPTELEM_VIEW = "View";

        /// <summary>ウィンドウの大きさに合わせて表示</summary>
        public const string VIEWELEM_BGFIT = "BGFit";

        /// <summary>シークプレビュー表示</summary>
        public const string VIEWELEM_SEEK = "Seek";


        /// <summary>マウス機能設定オプション</summary>
        public const string OPTELEM_MOUSE = "Mouse";

        /// <summary>左シングルクリック</summary>
        public const string MOUSEELEM_LEFTS = "LeftS";

        /// <summary>左ダブルクリック</summary>
        public const string MOUSEELEM_LEFTD = "LeftD";

        /// <summary>スクロール</summary>
        public const string MOUSEELEM_WHEEL = "Wheel";

        /// <summary>マウス4th</summary>
        public const string MOUSEELEM_4TH = "Side4Th";

        /// <summary>マウス5th</summary>
        public const string MOUSEELEM_5TH = "Side5Th";


        /// <summary>共通設定フォルダ</summary>
        public static readonly string tbp_LocalPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            Application.CompanyName, Application.ProductName);

        /// <summary>ユーザー設定フォルダ</summary>
        public static readonly string tbp_RoamingPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            Application.CompanyName, Application.ProductName);


    }

    /// <summary>
    /// プレイヤー設定項目IOクラス
    /// </summary>
    class tbpSettings : SettingData
    {
        /// <summary>
        /// 設定ファイル読み込み
        /// </summary>
        /// <param name="filename">設定項目名</param>
        /// <returns>読み込み結果</returns>
        public static string RoamingInput(string filename)
        {
            // CheckAppRoaming fills roaming with the folder path even when it returns false, so
            // the path can be created here; the CreateDirectory result is not checked, and a
            // failed creation simply leaves File.Exists false below.
            if (!SettingManager.CheckAppRoaming(out string roaming))
            {
                tbpFileManager.CreateDirectory(roaming);
            }

            // Returns the full path rather than the content, or null when the file does not exist,
            // so callers open and parse the file themselves.
            var combpath = Path.Combine(roaming, filename);
            return (File.Exists(combpath)) ? combpath : null;
        }

        /// <summary>
        /// 設定ファイル保存
        /// </summary>
        /// <param name="filename">設定項目名</param>
        /// <param name="content">保存する設定内容</param>
        /// <returns>保存結果</returns>
        public static bool RoamingOutput(string filename, string content)
        {
            // Same folder preparation as RoamingInput; if creation fails, the write below throws
            // and the method returns false.
            if(!SettingManager.CheckAppRoaming(out string roaming))
            {
                tbpFileManager.CreateDirectory(roaming);
            }

            // Path.Combine sits inside the try, so an invalid file name is also turned into false.
            try
            {
                // WriteAllText replaces any existing content and adds one newline, so content "1"
                // is stored as "1" followed by a line break.
                File.WriteAllText(Path.Combine(roaming, filename), content + Environment.NewLine);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// 設定ファイル保存(XML)
        /// </summary>
        /// <param name="filename">設定項目名</param>
        /// <param name="xDoc">保存するXML</param>
        /// <returns>保存結果</returns>
        public static bool RoamingOutput_XML(string filename, XDocument xDoc)
        {
            if (!SettingManager.CheckAppRoaming(out string roaming))
            {
                tbpFileManager.CreateDirectory(roaming);
            }

            try
            {
                var combpath = Path.Combine(roaming, filename);
                // XDocument.Save overwrites any file at combpath; IO or permission exceptions
                // become false.
                xDoc.Save(combpath);
                return true;
            }
            catch (Exception) { return false; }
        }

        /// <summary>
        /// 設定ファイル読み込み
        /// </summary>
        /// <param name="filename">設定項目名</param>
        /// <returns>読み込み結果</returns>
        public static string LocalInput(string filename)
        {
            // Unlike the roaming methods, this one checks the folder again after trying to create
            // it and returns null when it still does not exist.
            if (!SettingManager.CheckAppLocal(out string local))
            {
                tbpFileManager.CreateDirectory(local);
            }
            if (!Directory.Exists(local))
            {
                return null;
            }
            try
            {
                // Returns the whole file text, including the trailing newline that LocalOutput
                // adds; a missing file or any read error gives null.
                return File.ReadAllText(Path.Combine(local, filename));
            }
            catch (Exception) { return null; }
        }

        /// <summary>
        /// 設定ファイル保存
        /// </summary>
        /// <param name="filename">設定項目名</param>
        /// <param name="content">保存する設定内容</param>
        /// <returns>保存結果</returns>
        public static bool LocalOutput(string filename, string content)
        {
            // The creation result is not checked here; if the folder is still missing, the append
            // below throws and false is returned.
            if (!SettingManager.CheckAppLocal(out string local))
            {
                tbpFileManager.CreateDirectory(local);
            }
            try
            {
                // AppendAllText creates the file when needed and otherwise adds to its end, so two
                // calls with "a" and "b" leave "a" and "b" on separate lines; nothing is replaced,
                // unlike RoamingOutput.
                File.AppendAllText(Path.Combine(local, filename), content + Environment.NewLine);
                return true;
            }
            catch (Exception) { return false; }
        }
    }
}
