/*
 * Starts the WPF application: the constructor loads the saved language setting and clears user
 * settings files if they cannot be read. OnStartup records the executable location and merges the
 * language resource dictionary. It then stops the app if the installed .NET release is too old or
 * if a command-line argument was fully handled, such as an association check or a package unpack.
 * Only when OnStartup reaches base.OnStartup is the Startup event raised, which
 * Application_Startup handles to create and show MainWindow. For unhandled dispatcher exceptions,
 * after a network check and the user's consent, a dump file is written under the roaming AppData
 * folder, uploaded and deleted.
 */
using System;
using System.IO;
using System.Windows;
using System.Diagnostics;
using System.Reflection;

using EvriNex.Model;
using BrariRel.Data;
using BrariRel.Decode;
using System.Windows.Threading;
using System.Globalization;
using System.Configuration;
using EvriNex.ViewModel;
using Microsoft.Win32;

namespace EvriNex
{
    /// <summary>
    /// App.xaml の相互作用ロジック
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Null until the unhandled-exception handler assigns it, which must happen before
        /// GetDumpFolder reads assembly attributes through it.
        /// </summary>
        private Assembly exeAssembly;

        /// <summary>
        /// 管理者フラグ
        /// </summary>
        public static bool Supervisor { get; set; }

        /// <summary>
        /// 起動フォルダ
        /// </summary>
        public static string ExePath { get; private set; }

        /// <summary>
        /// 起動モジュール
        /// </summary>
        public static string ExeFile { get; private set; }

        /// <summary>
        /// メディアモード
        /// </summary>
        public static bool MediaMode { get; private set; }

        /// <summary>
        /// 言語設定
        /// </summary>
        public static string CultureName { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public App()
		{
			try {
				// Reading the setting loads the user configuration file, which throws if that file
				// is malformed; in that case the catch clears the settings and shuts down.
				CultureName = EvriNex.Properties.Settings.Default.AppLng;
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
				MessageBox.Show("The settings file may be corrupted. Initialize the settings and exit.","System error", MessageBoxButton.OK, MessageBoxImage.Hand);
				// The inner ConfigurationErrorsException names the configuration file that failed
				// to parse; deleting it lets the next launch start from default settings.
				var fname = ((ConfigurationErrorsException)e.InnerException).Filename;
				if (File.Exists(fname)) {
					File.Delete(fname);
				} else {
					// ExeFile is still null at this point because OnStartup has not run yet, so
					// the name is taken from the first command-line argument, which is the
					// executable path.
					var exeFile = ExeFile ?? Path.GetFileName(Environment.GetCommandLineArgs()[0]);
					// Without a file to delete, every folder beside the app local folder whose
					// name starts with the executable name is removed; a failure on one folder is
					// ignored so the remaining folders are still tried.
					foreach (var folder in Directory.EnumerateDirectories(Path.GetDirectoryName(SettingManager.GetAppLocalFolder()), exeFile + "*" )) {
						try {
							Directory.Delete(folder, true);
						} catch (Exception) { }
					}
				}
				Shutdown();
			}
        }

        ~App()
        {
            // Runs when the application object is finalized and writes the current language back
            // to user settings; a null or empty name leaves the stored value untouched.
            if (!string.IsNullOrEmpty(CultureName))
            {
                EvriNex.Properties.Settings.Default.AppLng = CultureName;
                EvriNex.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// 起動時処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnStartup(StartupEventArgs e)
        {
            Supervisor = false;
            // GetFullPath turns a relative launch path into an absolute one, so ExePath can later
            // locate the unpacking tool beside the executable.
            var exeName = Path.GetFullPath(Environment.GetCommandLineArgs()[0]);
            ExePath = Path.GetDirectoryName(exeName);
            ExeFile= Path.GetFileName(exeName);
            // The language dictionary is merged before any dialog is shown, so the TryFindResource
            // lookups during argument handling find localized strings.
            SetLanguage(CultureName);

            // .NET Framework 4.5 のチェック
            if (!Check452FromRegistry())
            {
                // メッセージ表示
                var win = new View.FrameworkWindow();
                win.ShowDialog();
                this.Shutdown();
                return;
            }

            //引数 Check
            if (e.Args.Length > 0)
            {
                if (!ArgsVerification(e.Args))
                {
                    this.Shutdown();
                    return;
				}
			}

            // base.OnStartup raises the Startup event handled by Application_Startup; each early
            // return above skips this call, so no MainWindow is created when startup is aborted.
            base.OnStartup(e);
        }

        /// <summary>
        /// 起動時処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // MainWindow receives the argument array only when arguments exist; otherwise it
            // receives null rather than an empty array.
            if (e.Args.Length > 0)
            {
                // 引数付の MainWindow 作成
                this.MainWindow = new View.MainWindow(e.Args);
            }
            else
            {
                // MainWindow を作成
                this.MainWindow = new View.MainWindow(null);
            }
            // メイン ウィンドウを表示
            this.MainWindow.Show();
        }

        /// <summary>
        /// 終了時処理
        /// </summary>
        /// <param name="e"></param>
        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
        }

        /// <summary>
        /// 引数のチェック
        /// </summary>
        /// <param name="args">コマンド引数</param>
        /// <returns>true:正常</returns>
        private bool ArgsVerification(string[] args)
        {
            // Arguments are checked in order, and the first decisive one ends the loop. The admin
            // option returns false, and the media option returns true without looking at later
            // arguments. Any other argument returns false only if it was handled as a package. For
            // example, with args {file.txt, media}, the result is true with MediaMode set,
            // provided file.txt is not a package.
            foreach (var arg in args) {
                switch (arg) {
                    case SettingData.AdminOption:
                        var opvm = new OptionViewModel();
                        //引数オプションCheck：関連付け
                        if (opvm.RegistryCheck(null))
                        {
                            tbpMessage.ShowInfomation(Application.Current.TryFindResource("dassociateok") as string, "");
                        }
                        else
                        {
                            tbpMessage.ShowError(Application.Current.TryFindResource("dassociateng") as string, "");
                        }
                        // Returning false makes OnStartup shut down, so this option runs as a
                        // one-shot command without opening the main window.
                        return false;
                    case SettingData.MediaMode:
                        MediaMode = true;
                        return true;
                    default:
                        if (BrariRelPackageDecomp(arg))
                        {
                            return false;
                        }
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// パッケージファイルのチェック
        /// </summary>
        /// <param name="argpath">ファイルパス</param>
        /// <returns></returns>
        private bool BrariRelPackageDecomp(string argpath)
        {
            // Returns true whenever the argument was consumed: a package that was unpacked, a
            // package whose save dialog was cancelled, or any exception. Only a non-package file
            // yields false and lets startup continue.
            try
            {
                if (BrariRelFileReader.FileIdentify(argpath) == BrariRelTypes.Package)
                {
                    var UNTBPKpath = tbpFileManager.UnpackSave_Dialog("");
                    if(string.IsNullOrEmpty(UNTBPKpath))
                        return true;
                    //アプリケーションを実行する
                    Process myProcess = Process.Start(
                        new ProcessStartInfo
                        {
                            FileName = System.IO.Path.Combine(ExePath, tbpCommon.UNTBPK_EXE),
                            Arguments = string.Format("\"{0}\" \"{1}\"", argpath, UNTBPKpath),
                            CreateNoWindow = true,
                            UseShellExecute = false,
                        }
                    );
                    
                    // プロセスの終了を待機する。
                    myProcess.WaitForExit();

                    // プロセスの戻り値 = 0(正常終了)
                    if (myProcess.ExitCode == 0)
                    {
                        tbpMessage.ShowMessage(Application.Current.TryFindResource("dpackok") as string, "");
                    }
                    else
                    {
                        tbpMessage.ShowError(Application.Current.TryFindResource("dpackng") as string, "");
                    }
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            return true;
        }

        /// <summary>
        /// 言語設定
        /// </summary>
        /// <param name="cultureName">ロケール名</param>
        private static void SetLanguage(string cultureName)
        {
            //言語設定されている場合脱出
            foreach (var mdic in Current.Resources.MergedDictionaries)
            {
                try
                {
                    // Each merged dictionary's file name without extension is treated as a culture
                    // name. Names that are not cultures throw and are skipped, and a match means
                    // the requested language is already loaded.
                    if (CultureInfo.GetCultureInfo(
                        Path.GetFileNameWithoutExtension(mdic.Source.OriginalString)).Name.Equals(cultureName))
                    {
                        return;
                    }
                }
                catch (Exception)
                {
                }
            }
            // When no path is returned, no dictionary is added and the resources already merged
            // stay in effect.
            var pth = SettingManager.GetLanguagePath(cultureName);
            if (!string.IsNullOrEmpty(pth))
            {
                var lng = new ResourceDictionary();
                lng.Source = new System.Uri(pth);
                Current.Resources.MergedDictionaries.Add(lng);
            }
        }

        /// <summary>
        /// .NET Framework 4.5のユーザーインストール確認
        /// </summary>
        /// <returns>true:インストール済み</returns>
        private bool Check452FromRegistry()
        {
            using (RegistryKey ndpKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\"))
            {
                // A missing registry key or a missing Release value is treated as not installed.
                if (ndpKey == null || ndpKey.GetValue("Release") == null) {
                    return false;
                }
                return CheckFor452DotVersion((int)ndpKey.GetValue("Release"));
            }
        }

        /// <summary>
        /// .NET Framework 4.5のなかでも 4.5.2 を判定する
        /// </summary>
        /// <param name="releaseKey">レジストリから取得したバージョンのキー</param>
        /// <returns>True 以下の条件に当てはまれば</returns>
        private bool CheckFor452DotVersion(int releaseKey)
        {
            if (releaseKey >= 393295)
            {
                // .NET Framework 4.6 以降がインストールされています。
                return true;
            }
            if (releaseKey >= 379893)
            {
                // .NET Framework 4.5.2がインストールされています。
                return true;
            }
            return false;
        }

        /// <summary>
        /// 未処理アプリケーション例外の捕捉
        /// </summary>
        /// <param name="sender">オブジェクト</param>
        /// <param name="e">未処理アプリケーション例外</param>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            Console.WriteLine( e.Exception.Message);
            // Offline the report could not be sent, so the user is not asked.
            if (!PlayerUpdate.IsNetworkConnecting())
            {
                //ネットワーク未接続時脱出
                return;
            }
            if ( ! tbpMessage.ShowQuestion(Current.TryFindResource("duhexeption") as string, ""))//アプリケーションでエラーが発生しました。
            {
                //エラーガイド表示(NO)時脱出
                return;
            }
            try
            {
                // Must be assigned before GetDumpPath, which reads assembly attributes through
                // this field.
                exeAssembly = Assembly.GetExecutingAssembly();
                //ダンプファイルパス
                var path = GetDumpPath();
                //ダンプファイル送信
                if (CreateDumpPath(path))
                {
                    // The dump holds the assembly version on the first line, followed by the full
                    // exception text including the stack trace.
                    var dumpdata = exeAssembly.GetName().Version.ToString() + Environment.NewLine + e.Exception.ToString();
                    // After writing, the file is uploaded and then deleted whether or not the
                    // upload succeeded, because SendDump returns false instead of throwing.
                    File.WriteAllText(path, dumpdata);
                    // 送信
                    SendDump(path);
                    // ファイル削除
                    File.Delete(path);
                }
            }
            catch (Exception)
            {
                // ファイルIO異常、送信異常で回避
            }
        }

        /// <summary>
        /// Webにダンプ送信
        /// </summary>
        /// <param name="dumpfile"></param>
        /// <returns></returns>
        private bool SendDump(string dumpfile)
        {
            //受信処理
            try
            {
                //5秒以上返答がない場合は、エラーとする
                using (ExWebClient wc = new ExWebClient())
                {
                    wc.Timeout = 5000;
                    // Any network or timeout error from the upload is caught and turned into a
                    // false result.
                    wc.UploadFile(UpdateCommons.URL_DUMP, dumpfile);
                }
                return true;
            }
            catch (Exception)
            {
                //エラー
                return false;
            }
        }

        /// <summary>
        /// ダンプパスの作成
        /// </summary>
        /// <param name="dmpPath"></param>
        /// <returns></returns>
        private bool CreateDumpPath(string dmpPath)
        {
            // Returns true when the dump folder already exists or could be created, and false if
            // creating it throws.
            var dirName = Path.GetDirectoryName(dmpPath);
            if (Directory.Exists(dirName))
            {
                return true;//パス有り→脱出
            }
            try
            {
                Directory.CreateDirectory(dirName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// ダンプフォルダの取得
        /// </summary>
        /// <returns></returns>
        private string GetDumpFolder()
        {
            var localPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var title = exeAssembly.GetCustomAttribute(typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
            var company = exeAssembly.GetCustomAttribute(typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
            // The folder is AppData\Company\Title, taken from the assembly attributes; if either
            // attribute is missing, the null access throws and the caller's catch abandons the
            // report.
            return Path.Combine(localPath, company.Company, title.Title);
        }

        /// <summary>
        /// ダンプパスの取得
        /// </summary>
        /// <returns></returns>
        private string GetDumpPath()
        {
            var dmppath = GetDumpFolder();
            // The 14-digit local timestamp is precise to the second, so a second exception within
            // the same second overwrites the earlier file.
            var dmpfile = string.Format("UnhandledException_{0}.dmp", DateTime.Now.ToString("yyyyMMddHHmmss"));
            return Path.Combine(dmppath, dmpfile);
        }
    }
}
