/*
 * Tests the logging front end: the static Logger, routed through a Log4netLogger configured from
 * the log4net.config file beside the test binaries, and DefaultLogger, which writes to Trace.
 * LogFile holds the log and backup paths under the per-user application data folder and reads them
 * back, so tests check file text after writing. Each message carries a fresh GUID because the
 * files persist between tests and runs, and only lines with that GUID count.
 */
namespace BackEnd.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using MindManagerViewer.Log;
    using Xunit;

    /// <summary>
    /// The log that a caller configures with the shipped log4net file.
    /// </summary>
    public static class LogFile
    {
        public static readonly string Path = System.IO.Path.Combine(Application.LocalUserAppDataPath, "log.txt");
        public static readonly string Backup = System.IO.Path.Combine(Application.LocalUserAppDataPath, "logfile.bak");

        /// <summary>
        /// Points Log4netLogger's static configuration file at log4net.config in the base
        /// directory. The LogTests constructor calls it before each test.
        /// </summary>
        public static void Configure()
        {
            Log4netLogger.configurationFileInfo = new FileInfo(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"));
        }

        public static string Read(string path)
        {
            // A missing file reads as no text, so Contains fails and DoesNotContain passes instead
            // of throwing.
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }
    }

    public class LogTests
    {
        public LogTests()
        {
            LogFile.Configure();
        }

        [Fact]
        public void LoggerWritesEveryLevelThroughLog4netIntoTheAppDataFile()
        {
            string id = Guid.NewGuid().ToString();
            Logger.Debug("debug " + id);
            Logger.Info("info " + id);
            Logger.Warning("warning " + id);
            Logger.Error("error " + id);
            Logger.Debug("debug " + id, new Exception("reason D" + id));
            Logger.Info("info " + id, new Exception("reason I" + id));
            Logger.Warning("warning " + id, new Exception("reason W" + id));
            Logger.Error("error " + id, new Exception("reason E" + id));

            string log = LogFile.Read(LogFile.Path);
            foreach (string level in new[] { "DEBUG", "INFO", "WARN", "ERROR" })
            {
                // The printed level differs from the message word only for WARN. For example, WARN
                // pairs with "warning" and ERROR with "error".
                string word = level == "WARN" ? "warning" : level.ToLower();
                // Expects two matching lines per level, one from each overload. A line is the
                // date, a time with colons and commas, the padded level, a dash and the message,
                // with an optional carriage return before the line end.
                Assert.Equal(2, Regex.Matches(log, @"^\d{4}-\d\d-\d\d [\d:,]+ " + level + @" *- " + word + " " + id + "\r?$", RegexOptions.Multiline).Count);
                // Each exception text carries the level's first letter, as written above; for WARN
                // it is "reason W" plus the id.
                Assert.Contains("System.Exception: reason " + level[0] + id, log);
            }
        }

        [Fact]
        public void EachConfigurationMovesThePreviousLogToTheBackup()
        {
            string id = Guid.NewGuid().ToString();
            Logger.Info("first " + id);

            // Constructing a logger moves the current log to the backup, so the first line leaves
            // the log file.
            new Log4netLogger();
            Assert.Contains("first " + id, LogFile.Read(LogFile.Backup));
            Assert.DoesNotContain("first " + id, LogFile.Read(LogFile.Path));
            Logger.Info("second " + id);

            new Log4netLogger();
            string backup = LogFile.Read(LogFile.Backup);
            Assert.Contains("second " + id, backup);
            // The second move replaces the backup rather than adding to it, so the first line is
            // gone from it.
            Assert.DoesNotContain("first " + id, backup);
            Assert.DoesNotContain("second " + id, LogFile.Read(LogFile.Path));

            // A backup that cannot be replaced leaves the first logger writing on in the old file.
            File.Delete(LogFile.Backup);
            // A non-empty directory now sits at the backup path, so no file can be moved onto it.
            Directory.CreateDirectory(System.IO.Path.Combine(LogFile.Backup, "kept"));
            try
            {
                typeof(Logger).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                Logger.Info("third " + id);
                // The third line must still land in the log file although the backup step is
                // blocked.
                Assert.Contains("third " + id, LogFile.Read(LogFile.Path));
            }
            finally
            {
                // Removes the directory and its child so later runs can write a backup file there
                // again.
                Directory.Delete(LogFile.Backup, true);
            }
        }

        [Fact]
        public void DefaultLoggerWritesTimeLevelAndMessageToTrace()
        {
            // Trace output is captured in memory by a listener added for this test only and
            // removed in finally, because Trace.Listeners is shared by the whole process.
            StringWriter output = new StringWriter();
            TextWriterTraceListener listener = new TextWriterTraceListener(output);
            Trace.Listeners.Add(listener);
            try
            {
                ILogger logger = new DefaultLogger();
                logger.Debug("plain");
                logger.Info("plain");
                logger.Warning("plain");
                logger.Error("plain");
                logger.Debug("failed", new Exception("reason"));
                logger.Info("failed", new Exception("reason"));
                logger.Warning("failed", new Exception("reason"));
                logger.Error("failed", new Exception("reason"));
                // Flushes so all eight lines are in the StringWriter before the listener goes.
                listener.Flush();
            }
            finally
            {
                Trace.Listeners.Remove(listener);
            }

            string[] lines = output.ToString().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
            string[] levels = { "DEBUG", "INFO", "WARN", "ERROR" };
            Assert.Equal(8, lines.Length);
            for (int i = 0; i < 8; i++)
            {
                // The first four calls are plain and the last four carry an exception. For
                // example, i = 6 expects WARN and "failed. Exception: reason".
                string message = i < 4 ? "plain" : "failed. Exception: reason";
                Match line = Regex.Match(lines[i], "^(.+) " + levels[i % 4] + " - " + Regex.Escape(message) + "$");
                Assert.True(line.Success, lines[i]);
                // The text before the level is the timestamp. It must parse and fall within the
                // last minute.
                Assert.InRange(DateTime.Now - DateTime.Parse(line.Groups[1].Value), TimeSpan.Zero, TimeSpan.FromMinutes(1));
            }
        }
    }
}
