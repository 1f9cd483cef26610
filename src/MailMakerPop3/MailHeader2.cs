using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;

namespace MailMakerPop3
{
	public class MailHeader2
	{
		public MailHeader2(string MH)
		{
			this.MailHeaderText = MH;
		}

		public string Text
		{
			get
			{
				return this.MailHeaderText;
			}
		}

		/// <summary>
		/// Returns every unfolded line starting with "name:", compared without case. "Subject"
		/// matches "subject:" but not "Subject-X:". A null or empty name returns all lines. The
		/// result is never empty: a single empty string is returned when nothing matches.
		/// </summary>
		public string[] this[string name]
		{
			get
			{
				string text = Regex.Replace(this.MailHeaderText, "\r\n[ \t]+", " ");
				if (name != null && name != string.Empty)
				{
					if (!name.EndsWith(":"))
					{
						name += ":";
					}
					name = name.ToLower();
				}
				else
				{
					name = null;
				}
				ArrayList arrayList = new ArrayList();
				string[] lines = text.Replace("\r\n", "\n").Split(new char[]
				{
					'\n'
				});
				foreach (string line in lines)
				{
					if (name == null || line.ToLower().StartsWith(name))
					{
						arrayList.Add(line);
					}
				}
				if (arrayList.Count == 0)
				{
					arrayList.Add(string.Empty);
				}
				return (string[])arrayList.ToArray(typeof(string));
			}
		}

		public static string Decode(string encodedtext)
		{
			string text = string.Empty;
			Regex regex;
			Match match;
			// Each pass consumes one =?charset?encoding?text?= word and continues with the
			// remainder from group 5. When no word matches, group 5 is empty and the loop ends.
			for (; encodedtext != string.Empty; encodedtext = match.Groups[5].Value)
			{
				regex = new Regex("^(.*?)=\\?(.*?)\\?(.*?)\\?(.*?)\\?=(.*)$");
				match = regex.Match(encodedtext);
				// No complete encoded word: text with an ISO-2022-JP escape sequence is decoded as
				// iso-2022-jp, any other text is appended as is.
				if (match.Groups[2].Value == string.Empty || match.Groups[3].Value == string.Empty || match.Groups[4].Value == string.Empty)
				{
					regex = new Regex("\u001b\\$.*?\u001b.*");
					MatchCollection matchCollection = regex.Matches(encodedtext);
					if (matchCollection.Count != 0)
					{
						byte[] bytes = Encoding.ASCII.GetBytes(encodedtext);
						text += Encoding.GetEncoding("iso-2022-jp").GetString(bytes);
					}
					else
					{
						text += encodedtext;
					}
				}
				else
				{
					string prefix = match.Groups[1].Value;
					// A lone space between two encoded words is dropped, as RFC 2047 ignores
					// whitespace between adjacent encoded words.
					if (prefix != " ")
					{
						text += prefix;
					}
					string encodingType = match.Groups[3].Value;
					string charset = match.Groups[2].Value;
					QuotedPrintable quotedPrintable;
					string encodedWord;
					string s;
					switch (encodingType.ToLower())
					{
					case "b":
					{
						char[] chars = match.Groups[4].Value.ToCharArray();
						s = string.Empty;
						// Bad base64 or an unknown charset yields an empty string for that word
						// instead of an exception.
						try
						{
							byte[] decoded = Convert.FromBase64CharArray(chars, 0, chars.Length);
							s = Encoding.GetEncoding(charset).GetString(decoded);
						}
						catch (Exception)
						{
						}
						text += s;
						break;
					}
					case "q":
						if (charset.ToLower() == "iso-2022-jp")
						{
							quotedPrintable = new QuotedPrintable("iso-2022-jp");
							encodedWord = match.Groups[4].Value;
							// In Q encoding an underscore stands for a space.
							encodedWord = encodedWord.Replace("_", " ");
							encodedWord = encodedWord.Replace("\r\n", string.Empty);
							s = quotedPrintable.QP_iso2022jp(encodedWord);
							regex = new Regex("\r\n$", RegexOptions.Singleline);
							s = regex.Replace(s, string.Empty);
							Regex escapeRegex = new Regex("\u001b\\$.*?\u001b.*");
							MatchCollection escapeMatches = escapeRegex.Matches(s);
							if (escapeMatches.Count != 0)
							{
								byte[] bytes2 = Encoding.ASCII.GetBytes(s);
								s = Encoding.GetEncoding("iso-2022-jp").GetString(bytes2);
							}
							text += s;
							break;
						}
						quotedPrintable = new QuotedPrintable(charset.ToLower());
						encodedWord = match.Groups[4].Value;
						encodedWord = encodedWord.Replace("_", " ");
						encodedWord = encodedWord.Replace("\r\n", string.Empty);
						s = quotedPrintable.QP_charset(encodedWord);
						regex = new Regex("\r\n$", RegexOptions.Singleline);
						s = regex.Replace(s, string.Empty);
						text += s;
						break;
					default:
						// An unknown encoding letter is written into the result as visible text
						// rather than thrown.
						text = text + " ERROR :Encode=" + charset + " " + match.Groups[3].Value + " " + match.Groups[4].Value + " ";
						break;
					}
				}
			}
			return text;
		}

		private string MailHeaderText;
	}
}
