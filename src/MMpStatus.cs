/// <summary>
/// Holds one status string, shared by every instance, starting at "0".
/// </summary>
class MMpStatus
{
	private static string Status = "0";


	public string Get()
	{
		return Status;
	}

	public void Set(string str)
	{
		Status = str;
	}

}
