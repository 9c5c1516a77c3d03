namespace Elnerex.UsageLog.Common
{
    using System;
    using System.IO;

    /// <summary>
    /// This static class holds many constants that are needed to 
    /// operate the Design Partner log.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// This is the default path for a MindManager user's machine.
        /// </summary>
        public static string DefaultLocalUserDataDirectory
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Elnerex\\MindManager\\14");
            }
        }

        /// <summary>
        /// This is the Design Parter directory under MM's local user.
        /// </summary>
        public static string DesignPartnerFolderName
        {
            get
            {
                return "DesignPartner";
            }
        }

        /// <summary>
        /// This is the base registry path of MindManager.
        /// </summary>
        public const string MmKeyName = @"Software\Elnerex\MindManager\14\";

        /// <summary>
        /// This is the registry path where Design Partner settings are stored.
        /// Most values are read from HKEY_CURRENT_USER; the server URI is read
        /// from HKEY_LOCAL_MACHINE.
        /// </summary>
        public const string MmSettingsKeyName = @"Software\Elnerex\MindManager\14\Settings\";

        /// <summary>
        /// This is the path under HKEY_LOCAL_MACHINE where MindManager Installation settings
        /// are stored. Values stored at this path are machine settings
        /// that are the same for all users of the machine.
        /// </summary>
        public const string MmInstallerKeyName = @"Software\Elnerex\MindManager\14\Installer\";
        
        /// <summary>
        /// This path contains setting to start apps automatically. This is a windows path.
        /// </summary>
        public const string WinStartUpApplns = @"Software\Microsoft\Windows\CurrentVersion\Run";

        /// <summary>
        /// This is the registry value name for the guid that uniquely 
        /// identifies the current MindManager user on this machine. This value
        /// is persisted in the HKEY_CURRENT_USER hive so that multiple 
        /// Windows users can have multiple MindManager users.
        /// </summary>
        public const string UserGuidValueName = "UserGuid";

        /// <summary>
        /// This is the registry value name for the total number of lines 
        /// of usage data that should be buffered before that content is 
        /// written to disk. This value is persisted in the HKEY_CURRENT_USER
        /// hive so that each MindManager user on a machine can buffer
        /// a different amount of data.
        /// </summary>
        public const string UsageLogBufferSizeValueName = "UsageLogBufferSize";

        /// <summary>
        /// This is the registry value name for the total allowable size 
        /// (in megabytes) of the usage log folder. This value is persisted 
        /// in the HKEY_CURRENT_USER hive so that each MindManager user 
        /// on a machine can buffer a different amount of data.
        /// </summary>
        public const string UsageLogFolderSizeLimitValueName = "UsageLogFolderSizeLimit";

        /// <summary>
        /// This is the registry value name for the total allowable size 
        /// (in bytes) of the usage log file. This value is persisted 
        /// in the HKEY_CURRENT_USER hive so that each MindManager user 
        /// on a machine can buffer a different amount of data.
        /// </summary>
        public const string UsageLogFileSizeLimitValueName = "UsageLogFileSizeLimit";

        /// <summary>
        /// This is the registry value name for the URI of the site a usage
        /// log will be posted to. This value is persisted in the 
        /// HKEY_LOCAL_MACHINE hive so that all users on the machine report
        /// to the same place. (Could easily be moved to HKCU to allow 
        /// different users on the same machine to report elsewhere.) This
        /// reflects the desire to require admin privileges for check-ins. But
        /// it could be for the user.
        /// </summary>
        public const string UsageLogServerUriValueName = "UsageLogServerUri";

        /// <summary>
        /// This is the registry value name for the date and time of the last
        /// successfully uploaded log. This value is persisted in the HKCU
        /// hive because each local user may upload independent of the other.
        /// </summary>
        public const string UsageLogLastUploadTimestampValueName = "UsageLogLastUploadTimestamp";

        /// <summary>
        /// This is the registry value name for the amount of time to wait
        /// between attempted uploads of usage logs. This value is persisted
        /// in the HKCU hive because the upload is initiated by the local
        /// user and does not have to be controlled on a machine-wide basis.
        /// </summary>
        public const string UsageLogUploadIntervalValueName = "UsageLogUploadInterval";
        /// <summary>
        /// Registry value name for the count of consecutive failed uploads; the spelling must match
        /// what is already stored, so renaming it orphans existing values.
        /// </summary>
        public const string UsageLogFailedAttmeptsValueName = "UsageLogFailedAttmepts";
        /// <summary>
        /// These three name the product version parts, read as separate registry values.
        /// </summary>
        public const string ProductVersionMajorValueName = "ProductVersionMajor";
        public const string ProductVersionMinorValueName = "ProductVersionMinor";
        public const string ProductVersionBuildValueName = "ProductVersionBuild";
        /// <summary>
        /// Logging is on when AllowLogging is 1, or when BetaLogging is 1 and AllowLogging exists
        /// at all; see GetAllowLogging.
        /// </summary>
        public const string AllowLoggingValueName = "AllowLogging";
        public const string BetaLoggingValueName = "BetaLogging";

        /// <summary>
        /// Registry value name for the resource language setting.
        /// </summary>
        public const string ResourceLanguageValueName = "ResourceLanguage";
        /// <summary>
        /// Registry value name, under the Installer key in HKLM, for the folder holding
        /// MmDesignPartner.exe.
        /// </summary>
        public const string MMInstallationPath = "MainDir";

        /// <summary>
        /// This is the registry value name for the path on a user's machine
        /// where custom resources are stored. Usually this is an 
        /// opt-in state.
        /// </summary>
        public const string LocalUserDataDirectoryValueName = "LocalUserDataDirectory";

        /// <summary>
        /// This is the default number of lines of log data to buffer before 
        /// committing to disk. 50 seems like a fairly good balance. These
        /// are uploaded asynchronously, so the user never sees any impact.
        /// </summary>
        public const int DefaultLogBufferSize = 50;

        /// <summary>
        /// This is the default limit on the log folder size. Currently, when
        /// the max is reached, the oldest file is deleted.
        /// </summary>
        public const int DefaultLogFolderSizeLimit = 50;

        /// <summary>
        /// This is the default limit on the log file size. Currently, when
        /// the max is reached, the current file is deleted. If this value is
        /// in bytes.
        /// </summary>
        public const long DefaultLogFileSizeLimit = 524288; // 512KB

        /// <summary>
        /// The log can be turned on or off on at any time by changing the
        /// value of this registry setting, however it won't take effect until
        /// MindManager is restarted.
        /// </summary>
        public const bool DefaultUsageLogEnabled = false;

        /// <summary>
        /// This is the default URI logs will be uploaded to. If the installer
        /// creates the registry key, it will use whatever value the installer
        /// is configured to use at that time.
        /// </summary>
        public const string DefaultServerUri = "http://usagelog.example/UsageLogServer/UsageLogServer.srf";

        /// <summary>
        /// Upper bound for the failed attempts counter kept under UsageLogFailedAttmepts.
        /// </summary>
        public const int MaxFailedAttempts = 10;

        /// <summary>
        /// Upload intervals are in milliseconds: 4 h = 4 * 60 * 60 * 1000 = 14400000.
        /// </summary>
        public const long DefaultUploadInterval = 14400000;//4 hours
        /// <summary>
        /// 4 days = 96 h * 3600000 ms = 345600000 ms.
        /// </summary>
        public const long MaxUploadInterval = 345600000;    //4 days

        /// <summary>
        /// Size units used to convert byte counts; GetFolderSizeInMegabytes divides by
        /// BytesPerMegabyte.
        /// </summary>
        public const int BytesPerKilobyte = 1024;
        public const int BytesPerMegabyte = 1048576; // 1024^2
        public const int MillisecondsPerSecond = 1000;

        /// <summary>
        /// Used as the value name under the Windows Run key, so starting and stopping the sender
        /// must use this same string to add and remove the entry.
        /// </summary>
        public const string LogSenderApplnName = "MmDesignPartner.exe";
        /// <summary>
        /// Process name without ".exe", as Process.GetProcessesByName expects.
        /// </summary>
        public const string LogSenderProcessName = "MmDesignPartner";
        /// <summary>
        /// Window caption used by FindWindow to locate the sender so it can be sent WM_CLOSE; it
        /// must match the sender's main window title exactly.
        /// </summary>
        public const string LogSenderWindowTitle = "MindManager DesignPartner Application";


        /// <summary>
        /// File names used by test data.
        /// </summary>
        public const string TestLogFileName = "TestData.xml";
        public const string TestOutputLogFileName = "TestData-0000-0000-0000-000000000000";
    }
}
