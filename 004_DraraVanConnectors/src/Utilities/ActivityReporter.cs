namespace DraraVan.Utilities
{
	/// <summary>
	/// ActivityReporter is the default reporter: it keeps
	/// the last message.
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
			}
		}
	}
}
