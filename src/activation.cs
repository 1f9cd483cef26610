/*
 * Holds process-wide state in static fields: a flag, a count starting at 30 and a status string.
 * Every instance shares them, and each setter returns 0.
 */
using System.Runtime.InteropServices;

class activation
{
    private static bool k;
    private static int n = 30;
    private static string Status = "";

    [return : MarshalAs(UnmanagedType.U1)]
	public bool Get()
	{
		return k;
	}

	public int Set([MarshalAs(UnmanagedType.U1)] bool b)
	{
		k = b;
		return 0;
	}

	public int Get_n()
	{
		return n;
	}

	public int Set_n(int b)
	{
		n = b;
		return 0;
	}

	public string Get_Status()
	{
		return Status;
	}

	public int Set_Status(string argu)
	{
		Status = argu;
		return 0;
	}

}
