/*
 * Resolves the usage log's per-user settings through one lazily created instance. Values are read
 * from the MindManager settings key with RegistryUtils and many are cached in fields. Per-user
 * values come from HKEY_CURRENT_USER, while the server URI and installation path come from
 * HKEY_LOCAL_MACHINE. When a buffer size, size limit, interval, guid or server URI is missing or
 * zero, the getter falls back to a default and writes it back so later runs read the same value.
 * The user guid names the log file; joined with the folder path it gives the log file path and the
 * base of archive names.
 */
namespace Elnerex.UsageLog.Common
{
    using System;
    using System.IO;
    using System.Management;
    using Microsoft.Win32;
    using Elnerex.UsageLog.Common.Utilities;
    
    public sealed class SettingsManager
    {
        #region Private Constants

            /// <summary>
            /// Shared by GetLogFilename and GetLogArchiveFilename, so live and archived logs carry
            /// the same extension.
            /// </summary>
            private const string LogFileExtension = "txt";
            /// <summary>
            /// Millisecond precision keeps archive names distinct unless two archives are named
            /// within the same millisecond.
            /// </summary>
            private const string TimestampFormat = "yyyyMMddHHmmssfff";
            /// <summary>
            /// Filled as base name, UTC timestamp, extension, giving names of the form
            /// &lt;guid&gt;.&lt;timestamp&gt;.txt.
            /// </summary>
            private const string ArchiveNameFormat = "{0}.{1}.{2}";

        #endregion

        #region Private Static Fields

            /// <summary>
            /// Created on the first GetSettings call and kept for the life of the process, so every
            /// cached field below is shared by all callers.
            /// </summary>
            private static SettingsManager _instance;

        #endregion

        #region Private Fields

            /// <summary>
            /// Each cached field counts as not loaded while it still holds its type's default
            /// (zero, null, empty or DateTime.MinValue), so its getter asks the registry again
            /// until a real value has been stored.
            /// </summary>
            private Guid _userGuid;
            private int _logBufferSize;
            private int _logFolderSizeLimit;
            private long _logFileSizeLimit;
            private string _logFilename;
            private string _logFolderPath;
            private string _installationPath;
            private Uri _serverUri;
            private DateTime _lastUploadTimestamp;
            /// <summary>
            /// Assigned on every GetUploadInterval call rather than cached, so a new value from
            /// SetUploadInterval is seen on the next read.
            /// </summary>
            private long _uploadInterval;

        #endregion

        #region Private Constructor

            private SettingsManager()
            { }
        
        #endregion

        #region Public Accessor Methods

            /// <summary>
            /// Every call after the first returns the same object, so values cached by one caller
            /// are seen by all.
            /// </summary>
            public static SettingsManager GetSettings()
            {
                if (_instance == null)
                {
                    _instance = new SettingsManager();
                }

                return _instance;
            }

            public string GetLogFileExtension()
            {
                return LogFileExtension; 
            }

            public string GetLogFolderPath()
            {
                // Once computed, the path is kept, so a later change to LocalUserDataDirectory
                // takes effect only in a new process.
                if (String.IsNullOrEmpty(_logFolderPath))
                {
                    object localUserLogFolder =
                        RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName,
                                                            Constants.LocalUserDataDirectoryValueName);

                    // The folder is LocalUserDataDirectory\DesignPartner when that value is set,
                    // otherwise LocalApplicationData\Elnerex\MindManager\14\DesignPartner.
                    if (String.IsNullOrEmpty((String)localUserLogFolder))
                    {
                        _logFolderPath = Path.Combine(
                            Constants.DefaultLocalUserDataDirectory, Constants.DesignPartnerFolderName);
                    }
                    else
                    {
                        _logFolderPath = Path.Combine(
                            (string)localUserLogFolder, Constants.DesignPartnerFolderName);
                    }

                }
                return _logFolderPath; 
            }

            public string GetLogFilename()
            {
                if (String.IsNullOrEmpty(_logFilename))
                {
                    // Calling GetUserGuid here can create a user guid and write it to the registry
                    // the first time a filename is requested.
                    _logFilename = String.Format("{0}.{1}", 
                        GetUserGuid().ToString(), LogFileExtension);
                }
                return _logFilename; 
            }

            public string GetLogFilePath()
            {
                return Path.Combine(GetLogFolderPath(), GetLogFilename()); 
            }

            public string GetLogArchiveFilename()
            {
                // The timestamp is taken at call time, so two calls return different names; for
                // user guid G the result looks like G.<UTC time as yyyyMMddHHmmssfff>.txt.
                return String.Format(ArchiveNameFormat, 
                    Path.GetFileNameWithoutExtension(GetLogFilename()),
                    DateTime.UtcNow.ToString(TimestampFormat), LogFileExtension);
            }

            public Guid GetUserGuid()
            {
                if(_userGuid == Guid.Empty)
                {
                    object userGuidValue =
                        RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName,
                                                            Constants.UserGuidValueName);
                    // A missing value makes a new guid. It is stored in HKEY_CURRENT_USER so the
                    // same Windows user keeps the same log filename on later runs.
                    if (String.IsNullOrEmpty((String)userGuidValue))
                    {
                        _userGuid = Guid.NewGuid();
                        RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName,
                                                             Constants.UserGuidValueName,
                                                             _userGuid.ToString(),
                                                             RegistryValueKind.String);
                    }
                    else
                    {
                        // A stored string that is not a valid guid makes the Guid constructor
                        // throw FormatException to the caller.
                        _userGuid = new Guid((string) userGuidValue);
                    }
                }
                return _userGuid; 
            }

            public int GetLogBufferSize()
            {
                if (_logBufferSize == 0)
                {
                    // InitializeHkcuRegistryValue writes 50 and returns it when the value is
                    // absent. The cast needs a DWord, which the registry returns as Int32.
                    _logBufferSize = (int) RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogBufferSizeValueName, Constants.DefaultLogBufferSize, RegistryValueKind.DWord);
                    // A stored 0 would mean no buffering, so it is replaced with the default and
                    // the registry is corrected.
                    if (_logBufferSize == 0)
                    {
                        _logBufferSize = Constants.DefaultLogBufferSize;
                        RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName,Constants.UsageLogBufferSizeValueName, Constants.DefaultLogBufferSize, RegistryValueKind.DWord);
                    }
                }
                return _logBufferSize; 
            }

            public int GetLogFolderSizeLimit()
            {
                if (_logFolderSizeLimit == 0)
                {
                    // Megabytes, per the value's definition in Constants; follows the same
                    // absent-or-zero handling as the buffer size.
                    _logFolderSizeLimit = (int)RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFolderSizeLimitValueName, Constants.DefaultLogFolderSizeLimit, RegistryValueKind.DWord);
                    if (_logFolderSizeLimit == 0)
                    {
                        _logFolderSizeLimit = Constants.DefaultLogFolderSizeLimit;
                        RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFolderSizeLimitValueName, Constants.DefaultLogFolderSizeLimit, RegistryValueKind.DWord);
                    }
                }
                return _logFolderSizeLimit; 
            }

            public long GetLogFileSizeLimit()
            {
                if (_logFileSizeLimit == 0)
                {
                    object limit = RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFileSizeLimitValueName, Constants.DefaultLogFileSizeLimit, RegistryValueKind.QWord);
                    // The registry returns Int32 for a DWord and Int64 for a QWord, so both are
                    // accepted; any other type, such as a string, falls back to 524288 bytes
                    // without rewriting the registry.
                    if (limit != null && limit is Int32)
                    {
                        // If the value is an int, cast it to a long
                        _logFileSizeLimit = (int)limit;
                    }
                    else if (limit != null && limit is Int64)
                    {
                        _logFileSizeLimit = (Int64)limit;
                    }
                    else
                    {
                        _logFileSizeLimit = Constants.DefaultLogFileSizeLimit;
                    }

                    // If it was 0, set it to the default and update the registry
                    if (_logFileSizeLimit == 0)
                    {
                        _logFileSizeLimit = Constants.DefaultLogFileSizeLimit;
                        // The correction is written as a DWord, which the Int32 branch above reads
                        // on later runs.
                        RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFileSizeLimitValueName, Constants.DefaultLogFileSizeLimit, RegistryValueKind.DWord);
                    }
                }
                return _logFileSizeLimit; 
            }

            public Uri GetServerUri()
            {
                if (_serverUri == null)
                {
                    object serverUri =
                        RegistryUtils.ReadHklmRegistryValue(Constants.MmSettingsKeyName,
                                                            Constants.UsageLogServerUriValueName);
                    // The HKEY_LOCAL_MACHINE write needs rights the user may lack.
                    // WriteRegistryValue then returns false, which is ignored here, so the default
                    // URI is still used for this process.
                    if (String.IsNullOrEmpty((String)serverUri))
                    {
                        _serverUri = new Uri(Constants.DefaultServerUri);
                        RegistryUtils.WriteHklmRegistryValue(Constants.MmSettingsKeyName,
                                                             Constants.UsageLogServerUriValueName,
                                                             Constants.DefaultServerUri,
                                                             RegistryValueKind.String);
                    }
                    else
                    {
                        // A malformed stored string makes the Uri constructor throw
                        // UriFormatException.
                        _serverUri = new Uri((string) serverUri);
                    }
                }
                return _serverUri; 
            }

            public DateTime GetLastUploadTimestamp()
            {
                if (_lastUploadTimestamp == DateTime.MinValue)
                {
                    object timestampValue =
                        RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName,
                                                            Constants.UsageLogLastUploadTimestampValueName);
                    // The value is read as a QWord of DateTime ticks; the cast needs an Int64, so
                    // a value stored as another kind throws InvalidCastException.
                    long timestamp = timestampValue == null ? 0 : (long)timestampValue;
                    if (timestamp == 0)
                    {
                        // Returns without caching, so each call reads the registry again until a
                        // nonzero timestamp has been stored.
                        return DateTime.MinValue;
                    }
                    _lastUploadTimestamp = new DateTime(timestamp);
                }
                return _lastUploadTimestamp; 
            }

            public long GetUploadInterval()
            {
                // Milliseconds: the default 14400000 is 4 × 3600 × 1000, four hours. The cast
                // needs the value to be stored as a QWord.
                _uploadInterval = (long)RegistryUtils.InitializeHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogUploadIntervalValueName, Constants.DefaultUploadInterval, RegistryValueKind.QWord);
                if (_uploadInterval == 0)
                {
                    _uploadInterval = Constants.DefaultUploadInterval;
                    RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogUploadIntervalValueName, Constants.DefaultUploadInterval, RegistryValueKind.QWord);
                }
                return _uploadInterval;
            }

            public void SetUploadInterval(long uploadInterval)
            {
                // Zero and negative intervals are ignored; nothing here checks the value against
                // MaxUploadInterval.
                if( uploadInterval > 0)
                    RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogUploadIntervalValueName, uploadInterval, RegistryValueKind.QWord);
            }

            public int GetFailedAttempts()
            {
               // Read on every call. ToString followed by int.Parse accepts a count stored as
               // either DWord or QWord.
               object  outputObj   = RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFailedAttmeptsValueName);
               if (outputObj != null)
                   return int.Parse(outputObj.ToString());
                
               return 0;

            }

            public void SetFailedAttempts(int failedAttempts)
            {
                // Stored as a QWord; GetFailedAttempts reads it back through its string form.
                RegistryUtils.WriteHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.UsageLogFailedAttmeptsValueName, failedAttempts, RegistryValueKind.QWord);
            }

            public bool GetAllowLogging()
            {
                bool bReturn = false;
                object allowLoggingValue = RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.AllowLoggingValueName);
                object betaLoggingValue = RegistryUtils.ReadHkcuRegistryValue(Constants.MmSettingsKeyName, Constants.BetaLoggingValueName);                
                if (allowLoggingValue != null)
                {
                    // AllowLogging must exist. It must be 1, or BetaLogging must be 1:
                    // AllowLogging 0 with BetaLogging 1 gives true, but a missing AllowLogging
                    // gives false whatever BetaLogging holds.
                    if (int.Parse(allowLoggingValue.ToString()) == 1 || (betaLoggingValue != null && int.Parse(betaLoggingValue.ToString()) == 1))
                    { 
                            bReturn = true;
                    }
                        
                }
                return bReturn;
            }
           
            public string GetInstallationPath()
            {
                if (String.IsNullOrEmpty(_installationPath))
                {
                    // The as cast gives null for a missing or non-string MainDir, and the value
                    // stays uncached, so the registry is read again on the next call.
                    _installationPath = RegistryUtils.ReadHklmRegistryValue(Constants.MmInstallerKeyName,
                                                            Constants.MMInstallationPath) as string;
                }
                return _installationPath;
            }
             
            private string GetCurrentUsername()
            {
                string userName = null;

                //get the username property from Win32_ComputerSystem WMI class.
                ManagementClass managClass = new ManagementClass("Win32_ComputerSystem");
                // Each Win32_ComputerSystem instance is checked, and the first nonempty UserName
                // is kept.
                ManagementObjectCollection managCollection = managClass.GetInstances();
                foreach (ManagementObject managObj in managCollection)
                {
                    string value = (string)managObj["Username"];
                    if (!String.IsNullOrEmpty(value))
                    {
                        userName = value;
                        break;
                    }
                }
                // When no instance reports a user name, userName is still null here and
                // LastIndexOf throws NullReferenceException.
                int pos = userName.LastIndexOf(@"\");
                
                if (pos != -1)
                {
                    // Strips the domain or machine prefix, so DOMAIN\name becomes name.
                    userName = userName.Substring(pos + 1);
                }

                return userName;
            }
       
        #endregion
    }
}
