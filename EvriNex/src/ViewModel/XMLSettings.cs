/*
 * Keeps application settings in an XDocument. Construction loads the roaming settings file, or
 * builds and saves a default document when the path is empty or loading throws. GetSetting and
 * SetSetting find elements by name anywhere in the document and fall back to a parent named by
 * type. Changes reach disk only through SettingsSave.
 */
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
            // Any exception from loading, such as unparsable XML, is printed, and the file is
            // overwritten with a freshly built default document.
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
            // The update flag is inverted: UncheckUpdate true stores "False".
            string upd = args.UncheckUpdate ? bool.FalseString : bool.TrueString;

            xmlDoc = new XDocument();
            xmlDoc.Declaration = new XDeclaration("1.0", "utf-8", "true");

            XElement root = new XElement(SettingData.ROOTELEM_TBP);
            {
                XElement main = new XElement(SettingData.MAINELEM_PLAYER,
                    new XElement(SettingData.PLAYELEM_VOLUME, 100), new XElement(SettingData.PLAYELEM_UPDATE, upd));

                XElement view = new XElement(SettingData.OPTELEM_VIEW,
                    new XElement(SettingData.VIEWELEM_BGFIT, bgFit), new XElement(SettingData.VIEWELEM_SEEK, seek));

                // Mouse entries hold MouseSetting codes; for example, MOUSEELEM_LEFTD gets
                // GES_FULLWIN, which is written as 5.
                XElement mouse = new XElement(SettingData.OPTELEM_MOUSE,
                    new XElement(SettingData.MOUSEELEM_LEFTS, MouseSetting.GES_PLAYPAUSE), new XElement(SettingData.MOUSEELEM_LEFTD, MouseSetting.GES_FULLWIN),
                    new XElement(SettingData.MOUSEELEM_WHEEL, MouseSetting.GES_NOTHING), new XElement(SettingData.MOUSEELEM_4TH, MouseSetting.GES_PREBLOCK), new XElement(SettingData.MOUSEELEM_5TH, MouseSetting.GES_NEXTBLOCK));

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
            string rfPath = SettingManager.GetAppRoamingFile(SettingData.SETTINGS_XML);
            // An empty path is treated as no saved file, so defaults built from args are written
            // out. This method returns true on both branches and lets load errors propagate to the
            // constructor.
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

                // Force writes the view and update values from args over the file's contents,
                // using the same string forms as CreateXDoc, and saves at once.
                if (args.Force)
                {
                    // 上書き
                    string bgFit = args.BackgroundFit ? bool.TrueString : bool.FalseString;
                    string seek = args.SeekPreview ? bool.TrueString : bool.FalseString;
                    string upd = args.UncheckUpdate ? bool.FalseString : bool.TrueString;
                    SetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_BGFIT, bgFit);
                    SetSetting(SettingData.OPTELEM_VIEW, SettingData.VIEWELEM_SEEK, seek);
                    SetSetting(SettingData.MAINELEM_PLAYER, SettingData.PLAYELEM_UPDATE, upd);
                    SettingsSave();
                }
            }

            return true;
        }

        // 設定取得
        public string GetSetting(string type, string key, string defvalue = "")
        {
            // Only the first element named key anywhere in the document is read; type is used only
            // to place a missing element.
            var qu =
                from cd in xmlDoc.Descendants(key)
                select cd;

            string setvalue = string.Empty;

            foreach (XElement element in qu)
            {
                setvalue = element.Value;
                break;
            }

            // With a non-empty defvalue, a missing or empty value is replaced by it, and a new key
            // element is appended to the first type element, if one exists. That element is saved
            // only by a later SettingsSave. With an empty defvalue, a missing setting returns an
            // empty string.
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

            // The first element named key takes the value. Otherwise the value is appended to the
            // first element named type, and if neither exists nothing changes.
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
            // Returns false only while no document exists; otherwise it writes through tbpSettings
            // and returns true.
            if (xmlDoc != null)
            {
                // XMLで出力
                tbpSettings.RoamingOutput_XML(SettingData.SETTINGS_XML, xmlDoc);

                return true;
            }
            return false;
        }

    }
}
