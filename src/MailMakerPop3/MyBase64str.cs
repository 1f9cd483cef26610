using System;
using System.Text;

namespace MailMakerPop3
{
	/// <summary>
	/// Base64 of text in one fixed charset; GetEncoding throws in the constructor for an unknown
	/// name.
	/// </summary>
	public class MyBase64str
	{
		public MyBase64str(string encStr)
		{
			this.encClass = Encoding.GetEncoding(encStr);
		}

		public string Encode64(string str)
		{
			return Convert.ToBase64String(this.encClass.GetBytes(str));
		}

		public string Decode64(string str)
		{
			return this.encClass.GetString(Convert.FromBase64String(str));
		}

		private Encoding encClass;
	}
}
