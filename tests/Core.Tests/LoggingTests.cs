/*
 * Checks two log managers against real files, each test using its own temporary folder: filtering
 * by threshold and the line format, the default threshold taken from the settings section, and the
 * removal of old log files when a log starts.
 */
using System;
using System.IO;
using Cyvelix.Core.Diagnostic;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// These tests set the static CyvelixLog.Logger, and the named collection keeps them from
    /// running beside any other class that joins it.
    /// </summary>
    [Collection("log")]
    public class LoggingTests
    {
        private static string NewLogFile()
        {
            // The sub folder does not exist yet, so the first test passing shows that the manager
            // creates missing folders.
            return Path.Combine(Path.GetTempPath(), "cyvelix-tests-" + Guid.NewGuid().ToString("N"), "sub", "test.log");
        }

        [Fact]
        public void CyvelixLogWritesFormattedLinesAtOrAboveTheThreshold()
        {
            string file = NewLogFile();
            // The file is read only after the using block has disposed the manager.
            using (var manager = new Cyvelix.Core.Diagnostic.LogManager(file, true, true))
            {
                manager.Threshold = ELogLevel.WARNING;
                CyvelixLog.Logger = manager;
                CyvelixLog.Info("hidden");
                CyvelixLog.Warning("HDR", "shown");
                CyvelixLog.Error("failed", new InvalidOperationException("outer", new Exception("inner")));
            }
            string[] lines = File.ReadAllLines(file);
            Assert.Equal(2, lines.Length);
            Assert.Matches(@"^\d{4}-\d\d-\d\d \d{1,2}:\d\d:\d\d:\d{4} -- WARN  : HDR => shown$", lines[0]);
            Assert.EndsWith("-- ERROR : failed ** EXCEPTION : outer ** INNER EX : inner", lines[1]);
        }

        [Fact]
        public void ThresholdComesFromTheLogSettingsSection()
        {
            Assert.Equal(ELogLevel.WARNING, LogSettingsManager.Settings.Level);
            Assert.Equal(ELogLevel.WARNING, new Cyvelix.Core.Diagnostic.LogManager(NewLogFile()).Threshold);
        }

        [Fact]
        public void OldLogFilesOfTheFolderAreDeletedWhenALogStarts()
        {
            string file = NewLogFile();
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            string old = Path.Combine(Path.GetDirectoryName(file), "old.log");
            string other = Path.Combine(Path.GetDirectoryName(file), "old.txt");
            File.WriteAllText(old, "x");
            File.WriteAllText(other, "x");
            // Both files look ten days unused, but only the .log file is removed, so the clean-up
            // is limited to that extension.
            File.SetLastAccessTimeUtc(old, DateTime.UtcNow.AddDays(-10));
            File.SetLastAccessTimeUtc(other, DateTime.UtcNow.AddDays(-10));
            new Online.Framework.LogManager(file).Close();
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(other));
        }
    }
}
