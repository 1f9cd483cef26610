/*
 * Read-only accessors for a message string and a server flag, the flag marshalled as one byte.
 */
using System.Runtime.InteropServices;


class DigitalSignature
{
	private string message;


	private bool boolServer;


	public string Get_message()
	{
		return message;
	}

	[return : MarshalAs(UnmanagedType.U1)]
	public bool Get_boolServer()
	{
		return boolServer;
	}

}
