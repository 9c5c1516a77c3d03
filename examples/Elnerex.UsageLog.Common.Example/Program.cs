/*
 * Exercises the usage-log library on one machine. It first writes the registry values that an
 * installer and Windows would have set. It then prints every setting SettingsManager reports, runs
 * a log file through Compression and back, measures the log folder, parses a date, and checks the
 * network. Next it starts and stops the log sender process, reading its Run entry each time. It
 * ends by showing the exception dialog and closing it from a timer.
 */
namespace Elnerex.UsageLog.Common.Example
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Windows.Forms;
    using Microsoft.Win32;
    using Elnerex.UsageLog.Common;
    using Elnerex.UsageLog.Common.Utilities;

    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            // The installer's and Windows' part: MainDir points at the sender, and the Run key exists.
            string stubFolder = Path.GetFullPath(args.Length > 0 ? args[0] : "stubs/bin");
            RegistryUtils.WriteHklmRegistryValue(Constants.MmInstallerKeyName, Constants.MMInstallationPath, stubFolder, RegistryValueKind.String);
            // CreateSubKey also opens the key if it already exists. The handle is disposed at
            // once, since only the key's existence is needed.
            Registry.CurrentUser.CreateSubKey(Constants.WinStartUpApplns).Dispose();

            SettingsManager settings = SettingsManager.GetSettings();
            Console.WriteLine("Log folder:          {0}", settings.GetLogFolderPath());
            Console.WriteLine("Log file:            {0}", settings.GetLogFilePath());
            Console.WriteLine("Archive name:        {0}", settings.GetLogArchiveFilename());
            Console.WriteLine("Buffer size:         {0}", settings.GetLogBufferSize());
            Console.WriteLine("Folder size limit:   {0} MB", settings.GetLogFolderSizeLimit());
            Console.WriteLine("File size limit:     {0} bytes", settings.GetLogFileSizeLimit());
            Console.WriteLine("Server URI:          {0}", settings.GetServerUri());
            Console.WriteLine("Last upload:         {0}", settings.GetLastUploadTimestamp());
            Console.WriteLine("Upload interval:     {0} ms", settings.GetUploadInterval());
            Console.WriteLine("Failed attempts:     {0}", settings.GetFailedAttempts());
            Console.WriteLine("Logging allowed:     {0}", settings.GetAllowLogging());
            Console.WriteLine("Installation path:   {0}", settings.GetInstallationPath());

            Directory.CreateDirectory(settings.GetLogFolderPath());
            string logFile = settings.GetLogFilePath();
            File.WriteAllText(logFile, "usage line\n");
            // The path is passed by ref, and the format arguments are evaluated left to right.
            // compressed is therefore read after CompressFile returns and shows the path it left,
            // while logFile keeps the original name.
            string compressed = logFile;
            string message = null;
            Console.WriteLine("Compressed:          {0} -> {1}", Compression.CompressFile(ref compressed, true, ref message), compressed);
            // As above, message is read after the call, so it shows what this second CompressFile
            // call wrote into it.
            Console.WriteLine("Compress again:      {0} ({1})", Compression.CompressFile(ref logFile, false, ref message), message);
            string restored = Path.Combine(settings.GetLogFolderPath(), "restored.txt");
            Compression.DecompressFile(compressed, restored, true, ref message);
            Console.WriteLine("Restored:            {0}", File.ReadAllText(restored).Trim());
            Console.WriteLine("Folder size:         {0} MB", PathUtils.GetFolderSizeInMegabytes(settings.GetLogFolderPath()));
            // The date is written month-day-year with a | before the time, so 1-31-2024 can only
            // be read with the month first.
            Console.WriteLine("Parsed date:         {0:u}", Utils.ParseMmRegistryDateTime("1-31-2024|23:59:59"));
            Console.WriteLine("Connected:           {0}", SystemStatus.IsConnected());

            // Called twice, yet the wait that follows expects one sender process, so a second
            // start should not add another.
            Utils.StartLogSenderService();
            Utils.StartLogSenderService();
            Console.WriteLine("Senders running:     {0}", WaitForSenders(1));
            // OpenSubKey opens the key read-only. It cannot return null here, because the key was
            // created at the start.
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns))
            {
                Console.WriteLine("Run entry:           {0}", run.GetValue(Constants.LogSenderApplnName));
            }
            Utils.StopLogSenderService();
            Console.WriteLine("Senders running:     {0}", WaitForSenders(0));
            using (RegistryKey run = Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns))
            {
                // GetValue gives null once the value is gone, and ?? prints (none) in its place.
                Console.WriteLine("Run entry:           {0}", run.GetValue(Constants.LogSenderApplnName) ?? "(none)");
            }

            // Nobody clicks OK under Xvfb: a timer stands in for the user and closes the box.
            Timer click = new Timer { Interval = 2000 };
            // Start the timer before ShowExceptionDialog, because the dialog blocks this thread.
            // Two seconds later the tick runs inside the dialog's message loop and closes the most
            // recently opened form.
            click.Tick += (sender, e) =>
            {
                click.Stop();
                Form box = Application.OpenForms[Application.OpenForms.Count - 1];
                Console.WriteLine("Dialog shown:        \"{0}\"", box.Text);
                box.Close();
            };
            click.Start();
            Utils.ShowExceptionDialog("An example error");
            Console.WriteLine("Exception dialog closed");
        }

        /// <summary>
        /// Polls up to 50 times at 100 ms, about 5 seconds, then returns whatever count it finds,
        /// even if it never reached the expected number.
        /// </summary>
        private static int WaitForSenders(int expected)
        {
            // The sender opens its window and exits a moment after it is asked.
            for (int i = 0; i < 50 && Process.GetProcessesByName(Constants.LogSenderProcessName).Length != expected; i++)
            {
                System.Threading.Thread.Sleep(100);
            }
            return Process.GetProcessesByName(Constants.LogSenderProcessName).Length;
        }
    }
}
