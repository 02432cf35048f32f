/*
 * Verifies that DBConfig reloads Config/Db.config only when the file's write time moves, ignoring
 * edits made under an unchanged timestamp. A nested subclass calls the inherited LoadConfig(true)
 * to force a reload. The original text is restored in finally, so later tests see the real
 * settings.
 */
using System;
using System.IO;
using DataOp;
using Xunit;

namespace DataOp.Tests
{
    public class DBConfigTests
    {
        private class ReloadingConfig : DBConfig
        {
            public static void Reload()
            {
                LoadConfig(true);
            }
        }

        [Fact]
        public void ReReadsConfigWhenWriteTimeChanges()
        {
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Db.config");
            string original = File.ReadAllText(path);
            DateTime time = new DateTime(2020, 1, 1);
            string connectString = DBConfig.ConnectString;
            try
            {
                // This reload records the fixed timestamp as the last one seen.
                File.SetLastWriteTime(path, time);
                ReloadingConfig.Reload();
                // The file text changes, but the timestamp is reset to the recorded value, so the
                // cached string must survive the reload.
                File.WriteAllText(path, original.Replace(connectString, "Data Source=changed"));
                File.SetLastWriteTime(path, time);
                ReloadingConfig.Reload();
                Assert.Equal(connectString, DBConfig.ConnectString);

                // Moving the stamp forward one minute makes the reload read the edited text.
                File.SetLastWriteTime(path, time.AddMinutes(1));
                ReloadingConfig.Reload();
                Assert.Equal("Data Source=changed", DBConfig.ConnectString);
            }
            finally
            {
                // Rewriting the original text updates the write time, so the reload brings back
                // the real string.
                File.WriteAllText(path, original);
                ReloadingConfig.Reload();
            }
            Assert.Equal(connectString, DBConfig.ConnectString);
        }
    }
}
