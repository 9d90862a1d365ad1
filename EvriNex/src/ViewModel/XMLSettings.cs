using System;
using System.Linq;
using System.Xml.Linq;
using EvriNex.Model;

namespace EvriNex.ViewModel
{
    // 設定用のXMLファイル
    public class XmlSettings : ViewModelBase
    {
        private XDocument xmlDoc;

        // ctor
        public XmlSettings(tbpArgs args = default(tbpArgs))
        {
            try
            {
                // settings.xmlをロード
                SettingsLoad(args);
            }
            catch (Exception e)
            {
                Console.WriteLine(e);

                // settings.xmlを上書き保存
                CreateXDoc(args);
                SettingsSave();
            }

        }

        private void CreateXDoc(tbpArgs args)
        {

            string bgFit = args.BackgroundFit ? bool.TrueString : bool.FalseString;
            string seek = args.SeekPreview ? bool.TrueString : bool.FalseString;
            string upd = args.UncheckUpdate ? bool.FalseString : bool.TrueString;

            xmlDoc = new XDocument();
            xmlDoc.Declaration = new XDeclaration("1.0", "utf-8", "true");

            XElement root = new XElement("EvriNex");
            {
                XElement main = new XElement("Main",
                    new XElement("Volume", 100), new XElement("Update", upd));

                XElement view = new XElement("View",
                    new XElement("BGFit", bgFit), new XElement("Seek", seek));

                XElement mouse = new XElement("Mouse",
                    new XElement("LeftS", 1), new XElement("LeftD", 5),
                    new XElement("Wheel", 0), new XElement("Side4Th", 3), new XElement("Side5Th", 4));

                root.Add(main);
                root.Add(view);
                root.Add(mouse);
            }
            xmlDoc.Add(root);
        }

        // 読み込み
        public bool SettingsLoad(tbpArgs args)
        {
            // 読み込みファイル
            string rfPath = SettingManager.GetAppRoamingFile("settings.xml");
            if (string.IsNullOrEmpty(rfPath))
            {
                // didn't load file
                CreateXDoc(args);
                SettingsSave();
            }
            else
            {
                // load
                xmlDoc = XDocument.Load(rfPath);

                if (args.Force)
                {
                    // 上書き
                    string bgFit = args.BackgroundFit ? bool.TrueString : bool.FalseString;
                    string seek = args.SeekPreview ? bool.TrueString : bool.FalseString;
                    string upd = args.UncheckUpdate ? bool.FalseString : bool.TrueString;
                    SetSetting("View", "BGFit", bgFit);
                    SetSetting("View", "Seek", seek);
                    SetSetting("Main", "Update", upd);
                    SettingsSave();
                }
            }

            return true;
        }

        // 設定取得
        public string GetSetting(string type, string key, string defvalue = "")
        {
            var qu =
                from cd in xmlDoc.Descendants(key)
                select cd;

            string setvalue = string.Empty;

            foreach (XElement element in qu)
            {
                setvalue = element.Value;
                break;
            }

            if (!string.IsNullOrEmpty(defvalue))
            {
                if (string.IsNullOrEmpty(setvalue))
                {
                    foreach (XElement element in xmlDoc.Descendants(type))
                    {
                        element.Add(new XElement(key, defvalue));
                        break;
                    }

                    setvalue = defvalue;
                }

                if (string.IsNullOrEmpty(setvalue))
                {
                    setvalue = defvalue;
                }
            }

            return setvalue;
        }

        // 設定を登録します
        public void SetSetting(string type, string key, string value)
        {
            var qu =
                from cd in xmlDoc.Descendants(key)
                select cd;

            string setvalue = string.Empty;

            foreach (XElement element in qu)
            {
                // ElementがあればそのまえValueを書き換えるだけ。
                element.Value = value;
                return;
            }


            if (string.IsNullOrEmpty(setvalue))
            {
                // Element未作成ならここで作成
                foreach (XElement element in xmlDoc.Descendants(type))
                {
                    element.Add(new XElement(key, value));
                    return;
                }
            }
        }

        // 保存
        public bool SettingsSave()
        {
            if (xmlDoc != null)
            {
                // XMLで出力
                tbpSettings.RoamingOutput_XML("settings.xml", xmlDoc);

                return true;
            }
            return false;
        }

    }
}
