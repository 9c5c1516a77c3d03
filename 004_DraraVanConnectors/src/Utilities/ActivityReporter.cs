namespace DraraVan.Utilities
{
	/// <summary>
	/// ActivityReporter is the default reporter: it keeps
	/// the last message and writes it to the log.
	/// </summary>
	public class ActivityReporter : IActivityReporter
	{
		private string mMessage = "";

		public string Message
		{
			get
			{
				return mMessage;
			}
			set
			{
				mMessage = value;
				Logger.LogMessage(mMessage);
			}
		}
	}
}
