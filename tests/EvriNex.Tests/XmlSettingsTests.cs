/*
 * Checks the settings store kept in settings.xml under the application data folder. It covers
 * defaults written on first start, stored values read on later starts, and command-line arguments
 * applied over them. Each test builds XmlSettings, sometimes with parsed arguments, and inspects
 * GetSetting or the saved XML. The class shares an xUnit collection with the update log tests, so
 * their changes to XDG_CONFIG_HOME never run in parallel.
 */
using System;
using System.IO;
using System.Xml.Linq;
using EvriNex.Model;
using EvriNex.ViewModel;
using Xunit;

namespace EvriNex.Tests
{
    /// <summary>
    /// 設定フォルダ(ApplicationData)をテストごとの一時フォルダにする
    /// </summary>
    [Collection("ApplicationData")]
    public class XmlSettingsTests
    {
        private readonly string settingsFile;

        /// <summary>
        /// xUnit creates a new instance for every test, so each test starts with its own empty
        /// settings folder.
        /// </summary>
        public XmlSettingsTests()
        {
            var home = Path.Combine(Path.GetTempPath(), "evrinex-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            settingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RALBEVIO", "EvriNex", "settings.xml");
        }

        [Fact]
        public void FirstStartWritesTheDefaults()
        {
            // On first start the arguments shape the stored defaults: SeekPreview makes Seek True
            // and UncheckUpdate makes Update False. Constructing alone is enough to write the
            // file.
            new XmlSettings(new tbpArgs { SeekPreview = true, UncheckUpdate = true });

            var stored = XDocument.Load(settingsFile);
            Assert.Equal("100", stored.Root.Element("Main").Element("Volume").Value);
            Assert.Equal("False", stored.Root.Element("Main").Element("Update").Value);
            Assert.Equal("False", stored.Root.Element("View").Element("BGFit").Value);
            Assert.Equal("True", stored.Root.Element("View").Element("Seek").Value);
            Assert.Equal("5", stored.Root.Element("Mouse").Element("LeftD").Value);
        }

        [Fact]
        public void SecondStartReadsTheStoredValues()
        {
            var first = new XmlSettings();
            first.SetSetting("Main", "Volume", "40");
            first.SettingsSave();

            // Without Force the stored file takes precedence over BackgroundFit, so BGFit stays
            // False.
            var second = new XmlSettings(new tbpArgs { BackgroundFit = true });

            Assert.Equal("40", second.GetSetting("Main", "Volume"));
            Assert.Equal("False", second.GetSetting("View", "BGFit"));
        }

        [Fact]
        public void ForceOverridesTheStoredViewAndUpdateValues()
        {
            // Construction writes the defaults to disk. The volume change is never saved.
            new XmlSettings().SetSetting("Main", "Volume", "40");

            // With Force, BGFit takes the argument's True and Seek takes False from the unset
            // SeekPreview. The file is updated at once, without a SettingsSave call.
            var forced = new XmlSettings(new tbpArgs { Force = true, BackgroundFit = true, UncheckUpdate = true });

            Assert.Equal("True", forced.GetSetting("View", "BGFit"));
            Assert.Equal("False", forced.GetSetting("View", "Seek"));
            var stored = XDocument.Load(settingsFile);
            Assert.Equal("False", stored.Root.Element("Main").Element("Update").Value);
            Assert.Equal("True", stored.Root.Element("View").Element("BGFit").Value);
        }

        [Fact]
        public void GetSettingAddsAMissingKeyWithItsDefault()
        {
            var settings = new XmlSettings();

            // A missing key returns the given default, or an empty string when none is given. On
            // save only the key with a non-empty default is written out.
            Assert.Equal("7", settings.GetSetting("Mouse", "Extra", "7"));
            Assert.Equal("", settings.GetSetting("Mouse", "Other"));
            settings.SettingsSave();
            Assert.Equal("7", XDocument.Load(settingsFile).Root.Element("Mouse").Element("Extra").Value);
            Assert.Null(XDocument.Load(settingsFile).Root.Element("Mouse").Element("Other"));
        }
    }
}
