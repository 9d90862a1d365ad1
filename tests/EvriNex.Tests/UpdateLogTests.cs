/*
 * Checks that cleaning up the update log deletes the downloaded files it lists, even while another
 * stream holds the log open for appending.
 */
using System;
using System.IO;
using EvriNex.Model;
using Xunit;

namespace EvriNex.Tests
{
    /// <summary>
    /// 起動時の更新ログ(update.log)の後始末
    /// </summary>
    [Collection("ApplicationData")]
    public class UpdateLogTests
    {
        [Fact]
        public void DeletesTheDownloadsListedInTheLogWhileAnotherWriterHoldsIt()
        {
            // On Unix-like systems .NET resolves the application data folder from XDG_CONFIG_HOME,
            // so this gives the test a fresh settings folder.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Path.GetTempPath(), "evrinex-" + Guid.NewGuid().ToString("N")));
            var download = Path.GetTempFileName();
            SettingManager.PutAppRoaming(PlayerUpdate.UPDATE_LOG, download);

            // Keeping this append stream open during the cleanup simulates another writer holding
            // the log.
            using (new FileStream(SettingManager.GetAppRoamingFile(PlayerUpdate.UPDATE_LOG), FileMode.Append))
            {
                PlayerUpdate.DeleteUpdateLog();
            }

            Assert.False(File.Exists(download));
        }
    }
}
