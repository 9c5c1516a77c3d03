/*
 * Names the log4net configuration file and writes one line at each level, including an error with
 * an exception. It then prints the log file from the user's local application data folder and
 * whether a logfile.bak from a previous run exists there.
 */
namespace MindManagerViewer.Log.Example
{
    using System;
    using System.IO;
    using System.Windows.Forms;
    using MindManagerViewer.Log;

    public static class Program
    {
        public static void Main()
        {
            Log4netLogger.configurationFileInfo = new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "log4net.config"));

            Logger.Debug("Debug line");
            Logger.Info("Info line");
            Logger.Warning("Warning line");
            Logger.Error("Error line");
            Logger.Error("Error line with an exception", new InvalidOperationException("example failure"));

            string logFile = Path.Combine(Application.LocalUserAppDataPath, "log.txt");
            Console.WriteLine("Log file: {0}", logFile);
            Console.Write(File.ReadAllText(logFile));
            Console.WriteLine("Backup of the previous run: {0}", File.Exists(Path.Combine(Application.LocalUserAppDataPath, "logfile.bak")));
        }
    }
}
