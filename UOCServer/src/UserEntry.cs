/// <summary>
/// Holds a user's name and password as plain settable strings with no checks.
/// </summary>
internal sealed class UserEntry
{
	private string name;

	private string password;

	public string Name
	{
		get
		{
			return name;
		}
		set
		{
			name = value;
		}
	}

	public string Password
	{
		get
		{
			return password;
		}
		set
		{
			password = value;
		}
	}
}
