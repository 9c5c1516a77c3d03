namespace MindManagerViewer.Log
{
    using System;
    using System.IO;
    using System.Windows.Forms;

    public class AppDataFileAppender : log4net.Appender.RollingFileAppender
    {
        public override string File
        {
            get
            {
                return base.File;
            }
            set
            {
                // Only the first assignment is acted on; later assignments are ignored, so the
                // path and backup rotation are fixed once.
                if (base.File == null)
                {
                    // The configured name is trimmed and placed under the per-user local app data
                    // folder; "log.txt" becomes that folder plus "log.txt".
                    string logFile = Application.LocalUserAppDataPath + Path.DirectorySeparatorChar + value.Trim();
                    string backupLogFile = Application.LocalUserAppDataPath + Path.DirectorySeparatorChar + "logfile.bak";

                    // move old log file to the backup file if it exists
                    if (System.IO.File.Exists(logFile))
                    {
                        try
                        {
                            // Delete first because Move throws if the backup already exists.
                            System.IO.File.Delete(backupLogFile);
                            System.IO.File.Move(logFile, backupLogFile);
                        }
                        catch (Exception ex)
                        {
                            // A failed rotation goes to the appender's error handler, since the
                            // Logger is still being configured, and the old file path is still used
                            // below.
                            ErrorHandler.Error("634130A1-5D42-43D9-BB00-6D56BF1FFF4A", ex);
                        }
                    }

                    base.File = logFile;
                }
            }
        }
    }
}
