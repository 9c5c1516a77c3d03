namespace DraraVan.Connectors.UserStates
{
	/// <summary>
	/// Authorization is the user state of an asynchronous
	/// authorization operation, as found by getAuthorization.
	/// </summary>
	public class Authorization
	{
	}
}
