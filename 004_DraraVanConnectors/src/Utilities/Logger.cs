using System.Runtime.CompilerServices;

namespace DraraVan.Utilities
{
	/// <summary>
	/// Logger is the connectors' entry to the project's log:
	/// every line goes to MindManagerViewer.Log.Logger, so
	/// connector lines land in the same log file.
	/// </summary>
	public static class Logger
	{
		public static void LogMessage(string message)
		{
			MindManagerViewer.Log.Logger.Info(message);
		}

		public static void EnteringMethod([CallerMemberName] string method = "")
		{
			MindManagerViewer.Log.Logger.Debug("Entering " + method);
		}

		public static void ExitingMethod([CallerMemberName] string method = "")
		{
			MindManagerViewer.Log.Logger.Debug("Exiting " + method);
		}
	}
}
