/*
 * Tests the usage-log helpers: SettingsManager over the shared settings registry key, Compression,
 * PathUtils, Utils and SystemStatus. Each test instance gets its own temporary folder and removes
 * the settings key from both HKCU and HKLM before and after, so values written by one test never
 * reach the next. Settings are checked both through SettingsManager and by reading the registry
 * directly, which shows which defaults were written back. Tests that show forms or start the log
 * sender wait on a timer or poll processes, because that work runs outside the test's own call.
 */
namespace BackEnd.Tests
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Windows.Forms;
    using Elnerex.UsageLog.Common;
    using Elnerex.UsageLog.Common.Utilities;
    using Microsoft.Win32;
    using Xunit;

    public class UsageLogTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps separate instances and leftover runs from sharing a folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "usagelog-" + Guid.NewGuid());

        public UsageLogTests()
        {
            Directory.CreateDirectory(folder);
            ClearSettings();
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            ClearSettings();
        }

        private static void ClearSettings()
        {
            // The false argument makes a missing key no error, so clearing also works when nothing
            // was stored.
            Registry.CurrentUser.DeleteSubKeyTree(Constants.MmSettingsKeyName, false);
            Registry.LocalMachine.DeleteSubKeyTree(Constants.MmSettingsKeyName, false);
        }

        /// <summary>
        /// SettingsManager caches what it reads, as one process does; each test starts a new one.
        /// </summary>
        private static SettingsManager NewSettings()
        {
            // The true argument lets Activator use the non-public constructor.
            return (SettingsManager)Activator.CreateInstance(typeof(SettingsManager), true);
        }

        private static object Stored(string valueName)
        {
            return RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, valueName);
        }

        private static void Store(string valueName, object value, RegistryValueKind kind)
        {
            RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, valueName, value, kind);
        }

        [Fact]
        public void SettingsComeFromTheRegistryWithTheirDefaults()
        {
            SettingsManager settings = NewSettings();
            string logFolder = Path.Combine(Constants.DefaultLocalUserDataDirectory, "DesignPartner");
            Assert.Equal(logFolder, settings.GetLogFolderPath());
            Guid user = settings.GetUserGuid();
            // Asking for the user GUID creates one and stores it as text; a second SettingsManager
            // reads back the same value.
            Assert.Equal(user.ToString(), Stored(Constants.UserGuidValueName));
            Assert.Equal(user, NewSettings().GetUserGuid());
            // The log file is named after the user GUID inside the default log folder.
            Assert.Equal(Path.Combine(logFolder, user + ".txt"), settings.GetLogFilePath());
            Match archive = Regex.Match(settings.GetLogArchiveFilename(), "^" + user + @"\.(\d{17})\.txt$");
            Assert.True(archive.Success);
            // The seventeen digits split as year, month, day, hours, minutes, seconds and
            // milliseconds. Comparing with UtcNow shows the stamp is UTC.
            DateTime stamp = DateTime.ParseExact(archive.Groups[1].Value, "yyyyMMddHHmmssfff", null);
            Assert.InRange(DateTime.UtcNow - stamp, TimeSpan.Zero, TimeSpan.FromMinutes(1));

            Assert.Equal(50, settings.GetLogBufferSize());
            Assert.Equal(50, settings.GetLogFolderSizeLimit());
            Assert.Equal(524288L, settings.GetLogFileSizeLimit());
            Assert.Equal(14400000L, settings.GetUploadInterval());
            // Defaults are written back on first read. Comparing boxed values also checks their
            // kind: the buffer size and folder limit come back as int (DWord), while the file
            // limit and upload interval come back as long (QWord).
            Assert.Equal(50, Stored(Constants.UsageLogBufferSizeValueName));
            Assert.Equal(50, Stored(Constants.UsageLogFolderSizeLimitValueName));
            Assert.Equal(524288L, Stored(Constants.UsageLogFileSizeLimitValueName));
            Assert.Equal(14400000L, Stored(Constants.UsageLogUploadIntervalValueName));
            Assert.Equal(new Uri(Constants.DefaultServerUri), settings.GetServerUri());
            // The server URI default goes to HKLM, not HKCU.
            Assert.Equal(Constants.DefaultServerUri, RegistryUtils.ReadHklmRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogServerUriValueName));
            // With nothing stored, the last upload is DateTime.MinValue and the failed attempts
            // are zero.
            Assert.Equal(DateTime.MinValue, settings.GetLastUploadTimestamp());
            Assert.Equal(0, settings.GetFailedAttempts());

            DateTime upload = new DateTime(2024, 1, 31, 23, 59, 59);
            // The timestamp is stored as ticks in a QWord, and the stored data directory replaces
            // the default base folder.
            Store(Constants.UsageLogLastUploadTimestampValueName, upload.Ticks, RegistryValueKind.QWord);
            Store(Constants.LocalUserDataDirectoryValueName, folder, RegistryValueKind.String);
            settings.SetUploadInterval(60000);
            settings.SetFailedAttempts(3);
            // A fresh instance is needed because the first one has cached its reads. It sees both
            // registry writes and both setter calls.
            SettingsManager next = NewSettings();
            Assert.Equal(upload, next.GetLastUploadTimestamp());
            Assert.Equal(Path.Combine(folder, "DesignPartner"), next.GetLogFolderPath());
            Assert.Equal(60000L, next.GetUploadInterval());
            Assert.Equal(3, next.GetFailedAttempts());

            // This is written after next was created but before next first asks for it, so the
            // installation path is read from HKLM on demand.
            RegistryUtils.WriteHklmRegistryValue(Constants.MmInstallerKeyName, Constants.MMInstallationPath, folder, RegistryValueKind.String);
            Assert.Equal(folder, next.GetInstallationPath());
        }

        [Fact]
        public void ZeroSettingsFallBackToTheirDefaultsAndAreWrittenBack()
        {
            // Zero counts as unset for each of these four values.
            Store(Constants.UsageLogBufferSizeValueName, 0, RegistryValueKind.DWord);
            Store(Constants.UsageLogFolderSizeLimitValueName, 0, RegistryValueKind.DWord);
            Store(Constants.UsageLogFileSizeLimitValueName, 0L, RegistryValueKind.QWord);
            Store(Constants.UsageLogUploadIntervalValueName, 0L, RegistryValueKind.QWord);
            SettingsManager settings = NewSettings();
            Assert.Equal(50, settings.GetLogBufferSize());
            Assert.Equal(50, settings.GetLogFolderSizeLimit());
            Assert.Equal(524288L, settings.GetLogFileSizeLimit());
            Assert.Equal(14400000L, settings.GetUploadInterval());
            Assert.Equal(50, Stored(Constants.UsageLogBufferSizeValueName));
            Assert.Equal(50, Stored(Constants.UsageLogFolderSizeLimitValueName));
            // Convert.ToInt64 accepts the written-back file limit whether it is stored as a DWord
            // or a QWord.
            Assert.Equal(524288, Convert.ToInt64(Stored(Constants.UsageLogFileSizeLimitValueName)));
            Assert.Equal(14400000L, Stored(Constants.UsageLogUploadIntervalValueName));
        }

        [Fact]
        public void FileSizeLimitIsReadAsDWordOrQWord()
        {
            Store(Constants.UsageLogFileSizeLimitValueName, 1000, RegistryValueKind.DWord);
            Assert.Equal(1000L, NewSettings().GetLogFileSizeLimit());
            // Five billion exceeds the int range, so the QWord must come back whole. Each read
            // uses a new instance because of caching.
            Store(Constants.UsageLogFileSizeLimitValueName, 5000000000L, RegistryValueKind.QWord);
            Assert.Equal(5000000000L, NewSettings().GetLogFileSizeLimit());
        }

        [Fact]
        public void UploadIntervalsOfZeroOrLessAreIgnored()
        {
            SettingsManager settings = NewSettings();
            settings.SetUploadInterval(60000);
            // Zero and negative intervals leave the earlier 60000 in place.
            settings.SetUploadInterval(0);
            settings.SetUploadInterval(-5);
            Assert.Equal(60000L, settings.GetUploadInterval());
        }

        [Fact]
        public void LoggingNeedsAllowLoggingAndOneOfTheFlagsSet()
        {
            SettingsManager settings = NewSettings();
            // The beta flag at 1 with AllowLogging absent is refused. One instance serves all four
            // checks, so this result is read again on each call rather than cached.
            Store(Constants.BetaLoggingValueName, 1, RegistryValueKind.DWord);
            Assert.False(settings.GetAllowLogging());
            // Once AllowLogging exists, even at 0, the beta flag at 1 is enough.
            Store(Constants.AllowLoggingValueName, 0, RegistryValueKind.DWord);
            Assert.True(settings.GetAllowLogging());
            // Both at 0 are refused, and below, AllowLogging at 1 alone is enough.
            Store(Constants.BetaLoggingValueName, 0, RegistryValueKind.DWord);
            Assert.False(settings.GetAllowLogging());
            Store(Constants.AllowLoggingValueName, 1, RegistryValueKind.DWord);
            Assert.True(settings.GetAllowLogging());
        }

        [Fact]
        public void CompressedFileDecompressesToTheOriginalBytes()
        {
            string file = Path.Combine(folder, "usage.txt");
            // Ten thousand bytes cycling through 0 to 6 compress well, so the gzip file must be
            // smaller.
            byte[] content = Enumerable.Range(0, 10000).Select(i => (byte)(i % 7)).ToArray();
            File.WriteAllBytes(file, content);
            string compressed = file;
            string message = null;

            // The ref argument comes back as the compressed file's path. False means an existing
            // output is not overwritten, and none exists yet.
            Assert.True(Compression.CompressFile(ref compressed, false, ref message));
            Assert.Equal(file + ".gzip", compressed);
            Assert.True(new FileInfo(compressed).Length < content.Length);
            Assert.True(Compression.DecompressFile(compressed, file + ".out", true, ref message));
            Assert.Equal(content, File.ReadAllBytes(file + ".out"));
            // On success the message is left untouched.
            Assert.Null(message);
        }

        [Fact]
        public void CompressionFailuresHandTheirMessageBack()
        {
            string file = Path.Combine(folder, "usage.txt");
            File.WriteAllText(file, "new");
            File.WriteAllText(file + ".gzip", "older");
            string name = file;
            string message = null;

            // An existing .gzip with overwrite false makes CompressFile fail, name the target in
            // message and leave the old file as it was.
            Assert.False(Compression.CompressFile(ref name, false, ref message));
            Assert.Contains("usage.txt.gzip", message);
            Assert.Equal("older", File.ReadAllText(file + ".gzip"));

            name = file;
            // With overwrite true, the old .gzip is replaced.
            Assert.True(Compression.CompressFile(ref name, true, ref message));
            Assert.NotEqual("older", File.ReadAllText(file + ".gzip"));

            File.WriteAllText(file, "kept");
            message = null;
            // Decompressing onto an existing file with overwrite false fails and leaves that
            // file's text as it was.
            Assert.False(Compression.DecompressFile(name, file, false, ref message));
            Assert.Contains("usage.txt", message);
            Assert.Equal("kept", File.ReadAllText(file));

            message = null;
            // A missing source fails even with overwrite true, and the message names it.
            Assert.False(Compression.DecompressFile(Path.Combine(folder, "missing.gzip"), file, true, ref message));
            Assert.Contains("missing.gzip", message);
        }

        [Fact]
        public void OldestFileIsDeletedAndFolderSizeCountsTopLevelFiles()
        {
            File.WriteAllBytes(Path.Combine(folder, "new.txt"), new byte[Constants.BytesPerMegabyte]);
            File.WriteAllBytes(Path.Combine(folder, "old.txt"), new byte[Constants.BytesPerMegabyte / 2]);
            File.WriteAllBytes(Path.Combine(folder, "older.txt"), new byte[10]);
            // Mono reads a file's creation time as the earlier of its change and write times.
            File.SetLastWriteTime(Path.Combine(folder, "old.txt"), DateTime.Now.AddHours(-1));
            File.SetLastWriteTime(Path.Combine(folder, "older.txt"), DateTime.Now.AddHours(-2));
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            File.WriteAllBytes(Path.Combine(folder, "sub", "big.txt"), new byte[3 * Constants.BytesPerMegabyte]);

            // The top level holds 1.5 MB plus ten bytes and reports 1. The 3 MB in sub would lift
            // the result above that, so subfolders are not counted.
            Assert.Equal(1, PathUtils.GetFolderSizeInMegabytes(folder));
            // older.txt has the earliest time and is the one removed.
            PathUtils.DeleteOldestFile(folder);
            Assert.Equal(new[] { "new.txt", "old.txt" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void RegistryDateTimeIsReadAsUtcAndBadTextIsRefused()
        {
            // The text is month-day-year, a bar, then the time, and the result is marked UTC.
            DateTime parsed = Utils.ParseMmRegistryDateTime("1-31-2024|23:59:59");
            Assert.Equal(new DateTime(2024, 1, 31, 23, 59, 59), parsed);
            Assert.Equal(DateTimeKind.Utc, parsed.Kind);
            // A month of 13 and a missing time part both throw ArgumentException.
            Assert.Throws<ArgumentException>(() => Utils.ParseMmRegistryDateTime("13-31-2024|23:59:59"));
            Assert.Throws<ArgumentException>(() => Utils.ParseMmRegistryDateTime("1-31-2024"));
        }

        [Fact]
        public void ErrorsAreShownInAModalBoxWithTheCaption()
        {
            // ShowExceptionDialog blocks until its box is closed, which CloseNextBox does from a
            // timer.
            Assert.Equal("Elnerex MindManager", CloseNextBox(() => Utils.ShowExceptionDialog("broken")));
            Exception error;
            try
            {
                // Throwing and catching gives the exception a stack trace, as a real error passed
                // to HandleError would have.
                throw new InvalidOperationException("failed here");
            }
            catch (InvalidOperationException ex)
            {
                error = ex;
            }
            Assert.Equal("Elnerex MindManager", CloseNextBox(() => Utils.HandleError(error)));
        }

        /// <summary>
        /// Stands in for the user who reads the box and closes it; gives back its caption.
        /// </summary>
        private static string CloseNextBox(Action show)
        {
            string caption = null;
            // A Forms timer ticks on the UI thread through the message loop the modal box runs, so
            // it fires while show is still blocked.
            System.Windows.Forms.Timer user = new System.Windows.Forms.Timer { Interval = 200 };
            user.Tick += (sender, e) =>
            {
                // Ticks before the box opens are skipped while the timer keeps running.
                if (Application.OpenForms.Count == 0)
                {
                    return;
                }
                user.Stop();
                // The last open form is taken as the newest one, which is the box.
                Form box = Application.OpenForms[Application.OpenForms.Count - 1];
                caption = box.Text;
                // Closing the box ends its modal loop, so show returns and the caption can be
                // handed back.
                box.Close();
            };
            user.Start();
            show();
            user.Dispose();
            return caption;
        }

        [Fact]
        public void LogSenderStartsOnceAndStopsThroughItsWindow()
        {
            // The stub binaries sit four folders up from the output directory. Registering that
            // folder as the installation path makes the log sender start from there.
            string stubs = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/bin"));
            RegistryUtils.WriteHklmRegistryValue(Constants.MmInstallerKeyName, Constants.MMInstallationPath, stubs, RegistryValueKind.String);
            // The startup key is created so the sender's autostart value can be written under it.
            Registry.CurrentUser.CreateSubKey(Constants.WinStartUpApplns).Dispose();
            try
            {
                Utils.StartLogSenderService();
                // A second start must not launch another process.
                Utils.StartLogSenderService();
                Assert.Single(WaitForSenders(1));
                // Starting also registers the stub sender executable in the startup key.
                Assert.Equal(Path.Combine(stubs, "MmDesignPartner.exe"), Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns).GetValue(Constants.LogSenderApplnName));

                Utils.StopLogSenderService();
                Assert.Empty(WaitForSenders(0));
                // Stopping ends the process through its window and removes the autostart value.
                Assert.Null(Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns).GetValue(Constants.LogSenderApplnName));
            }
            finally
            {
                // Kills any sender left behind so later tests and runs start with none.
                foreach (Process sender in Process.GetProcessesByName(Constants.LogSenderProcessName))
                {
                    sender.Kill();
                }
            }
        }

        /// <summary>
        /// Polls every 100 ms, up to 50 times, until the number of senders matches count. It then
        /// waits 300 ms more, so a process that appears or exits just after the match is still
        /// seen.
        /// </summary>
        private static Process[] WaitForSenders(int count)
        {
            // The sender needs a moment to open its window and to exit once asked to close.
            for (int i = 0; i < 50 && Process.GetProcessesByName(Constants.LogSenderProcessName).Length != count; i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(300);
            return Process.GetProcessesByName(Constants.LogSenderProcessName);
        }

        [Fact]
        public void IsConnectedWhenANetworkInterfaceOtherThanLoopbackIsUp()
        {
            // The expected answer is computed separately: any interface that is up and is not
            // loopback.
            bool expected = NetworkInterface.GetAllNetworkInterfaces().Any(
                n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback);
            Assert.Equal(expected, SystemStatus.IsConnected());
        }
    }
}
