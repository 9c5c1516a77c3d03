namespace Elnerex.UsageLog.Common.Utilities
{
    using System;
    using System.Runtime.InteropServices;
    using System.Diagnostics; 
    using System.IO; 
    using System.Windows.Forms;
    using Microsoft.Win32;
    public static class Utils
    {
        // This setting is used in "SendMessage" to close the "Design partner" application.
        static readonly uint WM_CLOSE = 0x0010;

        // This is the caption of the exception dialogs.
        static readonly string ExceptionDialogCaption = "Elnerex MindManager";

        [DllImport("User32.dll")]
        public static extern long SendMessage(uint hwnd, uint wMsg, IntPtr wParam, IntPtr lParam);
        [DllImport("User32.dll")]
        public static extern uint FindWindow(string lpClassName, string lpWindowName);

        #region Error Handing

            /// <summary>
            /// Shows the message together with the stack trace in a modal error box.
            /// </summary>
            public static void HandleError(Exception ex)
            {
                string message = string.Format("{0}\n{1}", ex.Message, ex.StackTrace);
                MessageBox.Show(null, message, ExceptionDialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            public static void ShowExceptionDialog(string message)
            {
                MessageBox.Show(message, ExceptionDialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        
        #endregion

        #region Parsers

            /// <summary>
            /// Expects "M-D-Y|h:m:s" style input split on '-', '|' or ':', for example
            /// "1-31-2024|23:59:59", which is read as UTC. Any parse or range error is rethrown as
            /// ArgumentException.
            /// </summary>
            public static DateTime ParseMmRegistryDateTime(string dateTime)
            {
                DateTime output = DateTime.MinValue;
                char[] splitTokens = new char[] { '-', '|', ':' };
                string[] parts = dateTime.Split(splitTokens);
                try
                {
                    int month = int.Parse(parts[0]);
                    int day = int.Parse(parts[1]);
                    int year = int.Parse(parts[2]);
                    int hour = int.Parse(parts[3]);
                    int minute = int.Parse(parts[4]);
                    int second = int.Parse(parts[5]);
                    output = new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
                }
                catch (Exception)
                {
                    throw new ArgumentException("Cannot parse date/time string.");
                }
                return output;
            }
        
        #endregion

        #region Start and Close Design Partner Service

            // This code starts and closes the log service that is responsible to perform 
            // tracking activities when MindManager is running.
                    
            /// <summary>
            /// Starts the Design partner log sender service. 
            /// </summary>
            public static void StartLogSenderService()
            {
                
                // Does nothing if there is no installation path, the exe is missing, or a sender
                // process is already running, so repeated calls start only one instance.
                string  installationPath = SettingsManager.GetSettings().GetInstallationPath();				
                if (String.IsNullOrEmpty(installationPath))
                {
                    return;
                }
                if (!installationPath.EndsWith("\\")) installationPath += "\\";
                // The path ends up with a doubled backslash here; FileInfo normalizes it.
                FileInfo logSenderExe = new FileInfo(installationPath + "\\MmDesignPartner.exe");

                if (!logSenderExe.Exists) return;

                Process[] logprocess = Process.GetProcessesByName(Constants.LogSenderProcessName);
                if (logprocess.Length > 0) return;

                
                using (Process logSender = new Process())
                {
                    logSender.StartInfo.FileName = logSenderExe.FullName;
                    logSender.EnableRaisingEvents = true;
                    logSender.Start();
                }

                // Add this application to startup       
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns, true))
                {
                    // Registers the sender under HKCU Run so it also starts at logon; key is null,
                    // and this throws, if the Run key is missing.
                    key.SetValue(Constants.LogSenderApplnName, logSenderExe.FullName);
                }

            }

            /// <summary>
            /// Sends a message to stop the design partner log sender service.
            /// MindManager will call this when it exits. 
            /// </summary>
            public static void StopLogSenderService()
            {
                // Find the "Design Partner" log sender application and close it.               
                string installationPath = SettingsManager.GetSettings().GetInstallationPath();
                // Uses the same checks as the start method, so nothing is done when the sender is
                // not installed.
                if (String.IsNullOrEmpty(installationPath))
                {
                    return;
                }

                if (!(installationPath.EndsWith("\\"))) installationPath += "\\";

                FileInfo logSenderExe = new FileInfo(installationPath + "\\MmDesignPartner.exe");

                if (!logSenderExe.Exists) return;
                
                try
                {
                    //Close "Design Partner" log sender application.
                    uint windowHandle = FindWindow(null, Constants.LogSenderWindowTitle);
                    // If no window is found, the handle is 0 and the message goes nowhere.
                    SendMessage(windowHandle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
                    // Remove the startup application entry (so windows doesn't try to start this application)         
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(Constants.WinStartUpApplns, true))
                    {
                        // Removes the Run entry so the sender is not started at the next logon;
                        // any error, such as the value being missing, is swallowed.
                        key.DeleteValue(Constants.LogSenderApplnName);
                    }

                }
                catch (Exception) { }

            }

        #endregion
    }

}
