/*
 * Gives static access to one shared ILogger, created lazily as a Log4netLogger on first use; every
 * static method goes through Instance, so the first log call of any level triggers log4net
 * configuration.
 */
namespace MindManagerViewer.Log
{
    using System;

    public sealed class Logger
    {
        private static object _instanceLock = new object();
        private static ILogger _instance;

        public static ILogger Instance
        {
            get
            {
                // Double-checked locking: the unlocked check keeps later calls lock-free, and the
                // second check inside the lock stops two racing threads from each creating and
                // configuring a logger.
                if (_instance == null)
                {
                    lock (_instanceLock)
                    {
                        if (_instance == null)
                        {
                            var newInstance = new Log4netLogger();
                            // The barrier keeps the constructor's writes from moving after the
                            // assignment, so a thread passing the unlocked check never sees a
                            // half-built logger.
                            System.Threading.Thread.MemoryBarrier();
                            _instance = newInstance;
                        }
                    }
                }
                return _instance;
            }
        }

        public static void Debug(string message)
        {
            Instance.Debug(message);
        }

        public static void Debug(string message, Exception ex)
        {
            Instance.Debug(message, ex);
        }

        public static void Info(string message)
        {
            Instance.Info(message);
        }

        public static void Info(string message, Exception ex)
        {
            Instance.Info(message, ex);
        }

        public static void Warning(string message)
        {
            Instance.Warning(message);
        }

        public static void Warning(string message, Exception ex)
        {
            Instance.Warning(message, ex);
        }

        public static void Error(string message)
        {
            Instance.Error(message);
        }

        public static void Error(string message, Exception ex)
        {
            Instance.Error(message, ex);
        }
    }
}
