/*
 * Four severity levels, each with a plain overload and one that also takes an exception,
 * implemented by DefaultLogger and Log4netLogger.
 */
namespace MindManagerViewer.Log
{
    using System;

    public interface ILogger
    {
        void Debug(string message);
        void Debug(string message, Exception ex);

        void Info(string message);
        void Info(string message, Exception ex);

        void Warning(string message);
        void Warning(string message, Exception ex);

        void Error(string message);
        void Error(string message, Exception ex);
    }
}
