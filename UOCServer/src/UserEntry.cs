/// <summary>
/// Grid row for one account; the password holds the load-time placeholder until edited.
/// </summary>
internal sealed class UserEntry
{
	private string name;

	private string password;

	public string GetName()
	{
		return name;
	}

	public void SetName(string value)
	{
		name = value;
	}

	public string GetPassword()
	{
		return password;
	}

	public void SetPassword(string value)
	{
		password = value;
	}
}
