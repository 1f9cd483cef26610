using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace MailMakerPop3
{
	public class FileClass
	{
		public FileClass(string encStr)
		{
			this.enc = Encoding.GetEncoding(encStr);
		}

		/// <summary>
		/// Every CRLF becomes a lone CR. On failure it returns "ERROR: " plus the message instead
		/// of throwing.
		/// </summary>
		public string FileRead(string path)
		{
			string text = string.Empty;
			try
			{
				using (StreamReader streamReader = new StreamReader(path, this.enc))
				{
					text = streamReader.ReadToEnd();
					streamReader.Close();
					Regex regex = new Regex("\\r\\n", RegexOptions.Singleline);
					if (regex.IsMatch(text))
					{
						regex = new Regex("\\r\\n", RegexOptions.Singleline);
						text = regex.Replace(text, "\r");
					}
				}
			}
			catch (Exception ex)
			{
				text = "ERROR: " + ex.Message;
			}
			return text;
		}

		/// <summary>
		/// Creates the parent directory first. Lone CRs are turned into CRLF only when the text
		/// contains no CRLF at all, so "a\rb" becomes "a\r\nb" while mixed text is written
		/// unchanged. Returns "OK" or the exception message.
		/// </summary>
		public string FileWrite(string path, string TEXT)
		{
			string result = "OK";
			try
			{
				Regex regex = new Regex("^.*[\\\\/]", RegexOptions.IgnoreCase);
				Match match = regex.Match(path);
				if (match.Success)
				{
					Directory.CreateDirectory(match.Value);
				}
				using (StreamWriter streamWriter = new StreamWriter(path, false, this.enc))
				{
					regex = new Regex("\\r\\n", RegexOptions.Singleline);
					if (!regex.IsMatch(TEXT))
					{
						regex = new Regex("\\r", RegexOptions.Singleline);
						TEXT = regex.Replace(TEXT, "\r\n");
					}
					streamWriter.Write(TEXT);
					streamWriter.Close();
				}
			}
			catch (Exception ex)
			{
				result = ex.Message;
			}
			return result;
		}

		private Encoding enc;
	}
}
