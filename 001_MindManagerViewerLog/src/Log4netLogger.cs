/*
 * Adapts ILogger onto log4net: construction configures log4net from an XML file and fetches a
 * named logger, and each method forwards to the matching log4net call, with Warning mapped to
 * Warn.
 */
namespace MindManagerViewer.Log
{
    using System;
    using System.IO;
    using log4net;

    public class Log4netLogger : ILogger
    {
        private ILog logger;

        /// <summary>
        /// The constructor reads this, so it must be set before the first instance is created.
        /// </summary>
        public static FileInfo configurationFileInfo = null;

        public Log4netLogger()
        {
            // This configuration is global to log4net, so each new instance reconfigures it.
            log4net.Config.XmlConfigurator.Configure(configurationFileInfo);
            logger = LogManager.GetLogger("test");
        }

        public void Debug(string message)
        {
            logger.Debug(message);
        }

        public void Info(string message)
        {
            logger.Info(message);
        }

        public void Warning(string message)
        {
            logger.Warn(message);
        }

        public void Error(string message)
        {
            logger.Error(message);
        }

        /// <summary>
        /// The exception object itself is passed on, so the configured log4net layout decides how
        /// much of it is written.
        /// </summary>
        public void Debug(string message, Exception ex)
        {
            logger.Debug(message, ex);
        }

        public void Info(string message, Exception ex)
        {
            logger.Info(message, ex);
        }

        public void Warning(string message, Exception ex)
        {
            logger.Warn(message, ex);
        }

        public void Error(string message, Exception ex)
        {
            logger.Error(message, ex);
        }
    }
}
