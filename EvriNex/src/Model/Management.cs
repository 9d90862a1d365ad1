using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Markup;

namespace EvriNex.Model
{
    /// <summary>
    /// アプリ共通設定・ファイル取得クラス
    /// </summary>
    abstract class SettngCommons
    {
        internal static readonly string TBP_HELP = "tbplayer.chm";
        internal const string TBP_DISCMODE = "DISC";
        public const string LANGPATH = "Language";
    }

    /// <summary>
    /// Appsetting及びlanguage管理機能
    /// </summary>
    static class SettingManager
    {
        internal static string GetAppLocalFolder()
        {
            var asem = Assembly.GetExecutingAssembly();
            var title = asem.GetCustomAttribute(typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
            var comp = asem.GetCustomAttribute(typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                    comp.Company, title.Title);
        }

        internal static string GetAppRoamingFolder()
        {
            var asem = Assembly.GetExecutingAssembly();
            var title = asem.GetCustomAttribute(typeof(AssemblyTitleAttribute)) as AssemblyTitleAttribute;
            var comp = asem.GetCustomAttribute(typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;

            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                                    comp.Company, title.Title);
        }

        internal static bool CreateAppLocal(out string local)
        {
            local = GetAppLocalFolder();
            return tbpFileManager.CreateDirectory(local);
        }

        internal static bool CheckAppLocal(out string local)
        {
            local = GetAppLocalFolder();
            return Directory.Exists(local);
        }

        internal static bool CreateAppRoaming(out string roaming)
        {
            roaming = GetAppRoamingFolder();
            return tbpFileManager.CreateDirectory(roaming);
        }

        internal static bool CheckAppRoaming(out string roaming)
        {
            roaming = GetAppRoamingFolder();
            return Directory.Exists(roaming);
        }

        public static string GetAppRoamingFile(string filename)
        {
            if (!CheckAppRoaming(out string roaming)) { return null; }
            var combpath = Path.Combine(roaming, filename);
            return File.Exists(combpath) ? combpath : null;
        }

        internal static bool DeleteAppRoaming(string name)
        {
            if (!CheckAppRoaming(out string local)) { return true; }
            try
            {
                var path = Path.Combine(local, name);
                File.Delete(path);
                return true;
            }
            catch (Exception) { return false; }
        }

        internal static IEnumerable<string> GetAppRoaming(string name)
        {
            if (!CheckAppRoaming(out string roaming)) { return null; }
            var path = Path.Combine(roaming, name);
            return tbpFileManager.ReadLinesFile(path);
        }

        internal static bool PutAppRoaming(string name, params string[] content)
        {
            if (!CreateAppRoaming(out string roaming)) { return false; }
            var path = Path.Combine(roaming, name);
            return tbpFileManager.WriteLinesFile(path, content, true);
        }

        internal static Stream GetLanguage(string cultureName)
        {
            var appDir = App.ExePath;
            var langPath = Path.Combine(appDir, SettngCommons.LANGPATH);

            return File.Exists(Path.Combine(langPath, cultureName + ".xaml"))
                ? new FileStream(Path.Combine(langPath, $"{cultureName}.xaml"), FileMode.Open, FileAccess.Read) : null;
        }

        internal static string GetLanguagePath(string cultureName)
        {
            var appDir = App.ExePath;
            var langPath = Path.Combine(appDir, SettngCommons.LANGPATH);

            return File.Exists(Path.Combine(langPath, cultureName + ".xaml"))
                ? Path.Combine(langPath, $"{cultureName}.xaml") : null;
        }

        internal static string[] GetLanguageList()
        {
            var appdir = App.ExePath;
            var langPath = Path.Combine(appdir, SettngCommons.LANGPATH);
            return Directory.GetFiles(langPath, "*.xaml", SearchOption.TopDirectoryOnly);
        }


        internal static void SetAppLanguage(string culname, ResourceDictionary appresouces)
        {
            //﻿既にマージされたResourceDictionaryをクリアする
            var count = appresouces.MergedDictionaries.Count;
            if (appresouces.MergedDictionaries[count - 1].Source == null)
            {
                appresouces.MergedDictionaries.RemoveAt(count - 1);
            }

            // 上書きしたい方のResourceDictionary（ここでは日本語用のResourseDictionary）を
            //﻿マージする
            using (var lang = GetLanguage(culname))
            {
                if (lang != null)
                {
                    var rd = (ResourceDictionary)XamlReader.Load(lang);
                    appresouces.MergedDictionaries.Add(rd);
                }
            }
        }

        internal static bool HelpFileOpen()
        {
            string helppath = Path.Combine(App.ExePath, SettngCommons.TBP_HELP);

            if (!File.Exists(helppath))
            {
                return false;
            }

            Help.ShowHelp(null, helppath);
            return true;
        }
    }
}
