/*
 * Reports whether the machine has an internet connection by calling the wininet
 * InternetGetConnectedState function, and exposes that function's connection flag values as an
 * enum.
 */
namespace Elnerex.UsageLog.Common
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    public static class SystemStatus
    {
        [DllImport("wininet.dll", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        private extern static bool InternetGetConnectedState(ref int lpSFlags, int dwReserved);
        /// <summary>
        /// Bit values of the flags InternetGetConnectedState fills in; IsConnected discards those
        /// flags.
        /// </summary>
        public enum InetConnState
        {
            modem           = 1,
            lan             = 2,
            proxy           = 4,
            ras             = 16,
            offline         = 32,
            configured      = 64
        }
        public static bool IsConnected()
        {
            int flags = 0;                        
            // Only the function's boolean result decides the answer; the flags written into flags
            // are never read.
            if (InternetGetConnectedState(ref flags, 0))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public static bool IsPowered()
        {
            return true;

        }
    }
}
