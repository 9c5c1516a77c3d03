namespace DraraVan.Utilities
{
	/// <summary>
	/// IActivityReporter receives the messages (exceptions,
	/// conditions and completion) that a connector reports.
	/// </summary>
	public interface IActivityReporter
	{
		string Message
		{
			get;
			set;
		}
	}
}
