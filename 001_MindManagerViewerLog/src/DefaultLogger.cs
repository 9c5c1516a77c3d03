/*
 * Formats each message as local time, level and text and sends it to System.Diagnostics.Trace, so
 * output goes to whichever trace listeners are registered. The overloads that take an exception
 * fold it into the text and reuse the plain overload of the same level.
 */
namespace MindManagerViewer.Log
{
    using System;
    using System.Diagnostics;

    public class DefaultLogger : ILogger
    {
        public void Debug(string message)
        {
            // DateTime.Now.ToString() uses local time and the current culture, so the timestamp
            // format varies by machine.
            Trace.WriteLine(string.Format("{0} DEBUG - {1}", DateTime.Now.ToString(), message));
        }

        public void Info(string message)
        {
            Trace.WriteLine(string.Format("{0} INFO - {1}", DateTime.Now.ToString(), message));
        }

        public void Warning(string message)
        {
            Trace.WriteLine(string.Format("{0} WARN - {1}", DateTime.Now.ToString(), message));
        }

        public void Error(string message)
        {
            Trace.WriteLine(string.Format("{0} ERROR - {1}", DateTime.Now.ToString(), message));
        }

        /// <summary>
        /// Only ex.Message is kept, so stack trace and inner exceptions are not written, and a null
        /// ex throws NullReferenceException.
        /// </summary>
        public void Debug(string message, Exception ex)
        {
            this.Debug(string.Format("{0}. Exception: {1}", message, ex.Message));
        }

        public void Info(string message, Exception ex)
        {
            this.Info(string.Format("{0}. Exception: {1}", message, ex.Message));
        }

        public void Warning(string message, Exception ex)
        {
            this.Warning(string.Format("{0}. Exception: {1}", message, ex.Message));

        }

        public void Error(string message, Exception ex)
        {
            this.Error(string.Format("{0}. Exception: {1}", message, ex.Message));
        }
    }
}
