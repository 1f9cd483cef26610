using System;
using System.Text;

namespace MailMakerPop3
{
	public class MyBase64str
	{
		public MyBase64str(string encStr)
		{
			this.encClass = Encoding.GetEncoding(encStr);
		}

		public string Encode64(string str)
		{
			string base64String = Convert.ToBase64String(this.encClass.GetBytes(str));
			return base64String;
		}

		public string Decode64(string str)
		{
			string @string = this.encClass.GetString(Convert.FromBase64String(str));
			return @string;
		}

		private Encoding encClass;
	}
}
