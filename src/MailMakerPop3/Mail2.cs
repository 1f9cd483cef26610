using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace MailMakerPop3
{
	public class Mail2
	{
		public Mail2(string mail2txt)
		{
			// A text with no CRLF at all has its bare CRs turned into CRLF; LF-only text is left
			// as is, and the CRLF-based patterns below then find no header/body split.
			Regex regex = new Regex("\\r\\n", RegexOptions.Singleline);
			if (!regex.IsMatch(mail2txt))
			{
				regex = new Regex("\\r", RegexOptions.Singleline);
				mail2txt = regex.Replace(mail2txt, "\r\n");
			}
			// Removes a leading mbox-style "From " envelope line.
			mail2txt = Regex.Replace(mail2txt, "^From .*?\r\n", string.Empty);
			// Drops the POP3 terminating dot line and keeps the CRLF before it.
			mail2txt = Regex.Replace(mail2txt, "\r\n\\.\r\n$", "\r\n");
			// Leading blank lines become one CRLF CRLF, so the message gets an empty header block
			// and everything after it is body.
			this.preMailHeaderText = Regex.Replace(mail2txt, "^(\r\n)+", "\r\n\r\n");
			// The lazy group stops at the first blank line; the captured header keeps that
			// trailing CRLF CRLF.
			regex = new Regex("^[ \t]*(.*?\r\n\r\n)(.*)$", RegexOptions.Singleline);
			Match match = regex.Match(this.preMailHeaderText);
			this.mailHeaderText = match.Groups[1].Value;
			this.MailBodyText = match.Groups[2].Value;
			// Unfolds continuation lines: a CRLF followed by spaces or tabs becomes one space.
			this.mailHeaderText = Regex.Replace(this.mailHeaderText, "\r\n[ \t]+", " ");
			// No blank line means the split regex did not match, so the whole text is treated as
			// header and the body stays empty.
			if (this.mailHeaderText == string.Empty)
			{
				this.mailHeaderText = this.preMailHeaderText;
			}
		}

		public MailHeader2 Header
		{
			get
			{
				return new MailHeader2(this.mailHeaderText);
			}
		}

		public string HeaderText
		{
			get
			{
				return this.mailHeaderText;
			}
		}

		public string BodyText
		{
			get
			{
				return this.MailBodyText;
			}
		}

		public void MakeMultipartArryList()
		{
			this.MailBodyMultipartList.Clear();
			this.splitMultipart(this.preMailHeaderText);
			ArrayList parts = new ArrayList();
			int splitCount;
			// Each pass splits every current part again. The loop stops once a pass finds no
			// multipart header. A multipart part whose boundary yields no captures adds nothing
			// and so drops out.
			do
			{
				splitCount = 0;
				parts.Clear();
				for (int i = 0; i < this.MailBodyMultipartList.Count; i++)
				{
					parts.Add(this.MailBodyMultipartList[i].ToString());
				}
				this.MailBodyMultipartList.Clear();
				for (int j = 0; j < parts.Count; j++)
				{
					splitCount += this.splitMultipart(parts[j].ToString());
				}
			}
			while (splitCount > 0);
			parts.Clear();
			this.headerArrayList.Clear();
			this.BodyArrayList.Clear();
			this.ContentTypeArrayList.Clear();
			this.CharsetArrayList.Clear();
			this.ContentTransferEncodingArrayList.Clear();
			for (int k = 0; k < this.MailBodyMultipartList.Count; k++)
			{
				this.analyzeHeaderBody(this.MailBodyMultipartList[k].ToString());
			}
			for (int l = 0; l < this.headerArrayList.Count; l++)
			{
				MailHeader2 mailHeader = new MailHeader2(this.headerArrayList[l].ToString());
				// The indexer returns one empty string for a missing field, so [0] exists and
				// contentType is then empty.
				string contentTypeField = mailHeader["Content-Type"][0];
				Regex regex = new Regex("^[^:]*:[ \t]*([^\r\n;]+)", RegexOptions.IgnoreCase);
				Match match = regex.Match(contentTypeField);
				string contentType = match.Groups[1].Value;
				// The value may be quoted; \1 requires the closing quote to match the opening one.
				regex = new Regex("charset=(\"?)([^\r\n;\"]*)\\1", RegexOptions.IgnoreCase);
				match = regex.Match(contentTypeField);
				string charset = match.Groups[2].Value.Replace("\r\n", string.Empty);
				if (charset == string.Empty)
				{
					regex = new Regex("name=([^\r\n]*)", RegexOptions.IgnoreCase);
					match = regex.Match(contentTypeField);
					charset = match.Groups[2].Value.Replace("\r\n", string.Empty);
				}
				if (charset.ToLower() == "\"iso-2022-jp\"")
				{
					charset = "ISO-2022-JP";
				}
				string transferEncodingField = mailHeader["Content-Transfer-Encoding"][0];
				regex = new Regex("^[^:]*:[ \t]*([^\r\n;]+)", RegexOptions.IgnoreCase);
				match = regex.Match(transferEncodingField);
				string transferEncoding = match.Groups[1].Value;
				this.ContentTypeArrayList.Add(contentType);
				this.CharsetArrayList.Add(charset);
				this.ContentTransferEncodingArrayList.Add(transferEncoding);
			}
			GLOBAL.fmail.listView1.Items.Clear();
			int row = 0;
			// The lists were filled one entry per part in the same order, so row addresses the
			// same part in each.
			foreach (string contentType in this.ContentTypeArrayList)
			{
				string header = this.headerArrayList[row].ToString();
				string body = this.BodyArrayList[row].ToString();
				string charset = this.CharsetArrayList[row].ToString();
				string transferEncoding = this.ContentTransferEncodingArrayList[row].ToString();
				string[] items = new string[]
				{
					contentType,
					charset,
					transferEncoding,
					header,
					body
				};
				GLOBAL.fmail.listView1.Items.Add(new ListViewItem(items));
				row++;
			}
		}

		/// <summary>
		/// Returns 1 and appends the parts found when tmpstr declares a multipart boundary;
		/// otherwise appends tmpstr unchanged and returns 0.
		/// </summary>
		private int splitMultipart(string tmpstr)
		{
			Regex regex = new Regex("^[ \t]*(.*?\r\n\r\n)(.*)$", RegexOptions.Singleline);
			Match match = regex.Match(tmpstr);
			string header = match.Groups[1].Value;
			header = Regex.Replace(header, "\r\n[ \t]+", " ");
			string body = match.Groups[2].Value;
			// Boundary forms are tried in order: unquoted, quoted, rest of line, then name= for
			// mixed and related.
			regex = new Regex("Content-Type:[ \t]*multipart/.*?\\b(?:boundary=)([^\r\n\"]*)", RegexOptions.IgnoreCase);
			match = regex.Match(header);
			if (match.Groups[1].Value == string.Empty)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/.*?\\bboundary=\"(.*?)\"", RegexOptions.IgnoreCase);
				match = regex.Match(header);
			}
			if (match.Groups[1].Value == string.Empty)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/.*?\\b(?:boundary=)(.*)", RegexOptions.IgnoreCase);
				match = regex.Match(header);
			}
			if (match.Groups[1].Value == string.Empty)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/mixed;\\s+name=\"(.*?)\";?", RegexOptions.IgnoreCase);
				match = regex.Match(header);
			}
			if (match.Groups[1].Value == string.Empty)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/related;\\s+name=\"(.*?)\";?", RegexOptions.IgnoreCase);
				match = regex.Match(header);
			}
			int result = 0;
			if (match.Groups[1].Value != string.Empty)
			{
				result = 1;
				string boundary = match.Groups[1].Value.Replace("\r\n", string.Empty);
				// Escapes regex metacharacters so the boundary matches literally, e.g. a.b(1)
				// becomes a\.b\(1\).
				boundary = boundary.Replace("?", "\\?");
				boundary = boundary.Replace("(", "\\(");
				boundary = boundary.Replace(")", "\\)");
				boundary = boundary.Replace(" ", "\\ ");
				boundary = boundary.Replace("]", "\\]");
				boundary = boundary.Replace("{", "\\{");
				boundary = boundary.Replace("}", "\\}");
				boundary = boundary.Replace("^", "\\^");
				boundary = boundary.Replace("$", "\\$");
				boundary = boundary.Replace("+", "\\+");
				boundary = boundary.Replace("*", "\\*");
				boundary = boundary.Replace(".", "\\.");
				boundary = boundary.Replace("|", "\\|");
				// Each part is the text between a boundary line and the next CRLF plus boundary.
				// The repeated group leaves every part in Groups[1].Captures. "-*" accepts the
				// leading dashes and the closing "--".
				string pattern = "(?:-*" + boundary + "\r\n(.*?)\r\n)+-*" + boundary + "-*";
				regex = new Regex(pattern, RegexOptions.Singleline);
				match = regex.Match(body);
				for (int i = 0; i < match.Groups[1].Captures.Count; i++)
				{
					if (match.Groups[1].Captures[i].Value != string.Empty)
					{
						this.MailBodyMultipartList.Add(match.Groups[1].Captures[i].Value);
					}
				}
			}
			else
			{
				this.MailBodyMultipartList.Add(tmpstr);
			}
			return result;
		}

		/// <summary>
		/// Always adds exactly one header and one body entry; both are empty when the part has no
		/// blank line.
		/// </summary>
		private void analyzeHeaderBody(string tmpstr)
		{
			Regex regex = new Regex("^[ \t]*(.*?\r\n\r\n)(.*)$", RegexOptions.Singleline);
			Match match = regex.Match(tmpstr);
			string header = match.Groups[1].Value;
			header = Regex.Replace(header, "\r\n[ \t]+", " ");
			string body = match.Groups[2].Value;
			this.headerArrayList.Add(header);
			this.BodyArrayList.Add(body);
		}

		private string preMailHeaderText;

		private string mailHeaderText;

		private string MailBodyText;

		private ArrayList MailBodyMultipartList = new ArrayList();

		public ArrayList headerArrayList = new ArrayList();

		public ArrayList BodyArrayList = new ArrayList();

		public ArrayList ContentTypeArrayList = new ArrayList();

		public ArrayList CharsetArrayList = new ArrayList();

		public ArrayList ContentTransferEncodingArrayList = new ArrayList();
	}
}
