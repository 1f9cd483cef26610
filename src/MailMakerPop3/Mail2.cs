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
			Regex regex = new Regex("\\r\\n", RegexOptions.Singleline);
			bool flag = regex.IsMatch(mail2txt);
			if (!flag)
			{
				regex = new Regex("\\r", RegexOptions.Singleline);
				mail2txt = regex.Replace(mail2txt, "\r\n");
			}
			mail2txt = Regex.Replace(mail2txt, "^From .*?\r\n", string.Empty);
			mail2txt = Regex.Replace(mail2txt, "\r\n\\.\r\n$", "\r\n");
			this.preMailHeaderText = Regex.Replace(mail2txt, "^(\r\n)+", "\r\n\r\n");
			regex = new Regex("^[ \t]*(.*?\r\n\r\n)(.*)$", RegexOptions.Singleline);
			Match match = regex.Match(this.preMailHeaderText);
			this.mailHeaderText = match.Groups[1].Value;
			this.MailBodyText = match.Groups[2].Value;
			this.mailHeaderText = Regex.Replace(this.mailHeaderText, "\r\n[ \t]+", " ");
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
			this.roboutyArrayList(this.preMailHeaderText);
			ArrayList arrayList = new ArrayList();
			int num;
			do
			{
				num = 0;
				arrayList.Clear();
				for (int i = 0; i < this.MailBodyMultipartList.Count; i++)
				{
					arrayList.Add(this.MailBodyMultipartList[i].ToString());
					bool flag = i >= this.MailBodyMultipartList.Count;
					if (flag)
					{
						break;
					}
				}
				this.MailBodyMultipartList.Clear();
				for (int j = 0; j < arrayList.Count; j++)
				{
					num += this.roboutyArrayList(arrayList[j].ToString());
					bool flag2 = j >= arrayList.Count;
					if (flag2)
					{
						break;
					}
				}
			}
			while (num > 0);
			arrayList.Clear();
			this.headerArrayList.Clear();
			this.BodyArrayList.Clear();
			this.ContentTypeArrayList.Clear();
			this.CharsetArrayList.Clear();
			this.ContentTransferEncodingArrayList.Clear();
			for (int k = 0; k < this.MailBodyMultipartList.Count; k++)
			{
				this.analyzeHeaderBody(this.MailBodyMultipartList[k].ToString());
				bool flag3 = k >= this.MailBodyMultipartList.Count;
				if (flag3)
				{
					break;
				}
			}
			for (int l = 0; l < this.headerArrayList.Count; l++)
			{
				MailHeader2 mailHeader = new MailHeader2(this.headerArrayList[l].ToString());
				string text = mailHeader["Content-Type"][0];
				Regex regex = new Regex("^[^:]*:[ \t]*([^\r\n;]+)", RegexOptions.IgnoreCase);
				Match match = regex.Match(text);
				string value = match.Groups[1].Value;
				regex = new Regex("charset=(\"?)([^\r\n;\"]*)\\1", RegexOptions.IgnoreCase);
				match = regex.Match(text);
				string text2 = match.Groups[2].Value.Replace("\r\n", string.Empty);
				bool flag4 = text2 == string.Empty;
				if (flag4)
				{
					regex = new Regex("name=([^\r\n]*)", RegexOptions.IgnoreCase);
					match = regex.Match(text);
					text2 = match.Groups[2].Value.Replace("\r\n", string.Empty);
				}
				bool flag5 = text2.ToLower() == "\"iso-2022-jp\"";
				if (flag5)
				{
					text2 = "ISO-2022-JP";
				}
				string text3 = mailHeader["Content-Transfer-Encoding"][0];
				regex = new Regex("^[^:]*:[ \t]*([^\r\n;]+)", RegexOptions.IgnoreCase);
				match = regex.Match(text3);
				string value2 = match.Groups[1].Value;
				this.ContentTypeArrayList.Add(value);
				this.CharsetArrayList.Add(text2);
				this.ContentTransferEncodingArrayList.Add(value2);
				bool flag6 = l >= this.headerArrayList.Count;
				if (flag6)
				{
					break;
				}
			}
			GLOBAL.fmail.listView1.Items.Clear();
			int num2 = 0;
			foreach (string text4 in this.ContentTypeArrayList)
			{
				string text5 = this.headerArrayList[num2].ToString();
				string text6 = this.BodyArrayList[num2].ToString();
				string text7 = this.CharsetArrayList[num2].ToString();
				string text8 = this.ContentTransferEncodingArrayList[num2].ToString();
				string[] items = new string[]
				{
					text4,
					text7,
					text8,
					text5,
					text6
				};
				GLOBAL.fmail.listView1.Items.Add(new ListViewItem(items));
				num2++;
			}
		}

		private int roboutyArrayList(string tmpstr)
		{
			Regex regex = new Regex("^[ \t]*(.*?\r\n\r\n)(.*)$", RegexOptions.Singleline);
			Match match = regex.Match(tmpstr);
			string value = match.Groups[1].Value;
			value = Regex.Replace(value, "\r\n[ \t]+", " ");
			string value2 = match.Groups[2].Value;
			regex = new Regex("Content-Type:[ \t]*multipart/.*?\\b(?:boundary=)([^\r\n\"]*)", RegexOptions.IgnoreCase);
			match = regex.Match(value);
			bool flag = match.Groups[1].Value == string.Empty;
			if (flag)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/.*?\\bboundary=\"(.*?)\"", RegexOptions.IgnoreCase);
				match = regex.Match(value);
			}
			bool flag2 = match.Groups[1].Value == string.Empty;
			if (flag2)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/.*?\\b(?:boundary=)(.*)", RegexOptions.IgnoreCase);
				match = regex.Match(value);
			}
			bool flag3 = match.Groups[1].Value == string.Empty;
			if (flag3)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/mixed;\\s+name=\"(.*?)\";?", RegexOptions.IgnoreCase);
				match = regex.Match(value);
			}
			bool flag4 = match.Groups[1].Value == string.Empty;
			if (flag4)
			{
				regex = new Regex("Content-Type:[ \t]*multipart/related;\\s+name=\"(.*?)\";?", RegexOptions.IgnoreCase);
				match = regex.Match(value);
			}
			int result = 0;
			bool flag5 = match.Groups[1].Value != string.Empty;
			if (flag5)
			{
				result = 1;
				string text = match.Groups[1].Value.Replace("\r\n", string.Empty);
				text = text.Replace("?", "\\?");
				text = text.Replace("(", "\\(");
				text = text.Replace(")", "\\)");
				text = text.Replace(" ", "\\ ");
				text = text.Replace("]", "\\]");
				text = text.Replace("{", "\\{");
				text = text.Replace("}", "\\}");
				text = text.Replace("^", "\\^");
				text = text.Replace("$", "\\$");
				text = text.Replace("+", "\\+");
				text = text.Replace("*", "\\*");
				text = text.Replace(".", "\\.");
				text = text.Replace("|", "\\|");
				string pattern = "(?:-*" + text + "\r\n(.*?)\r\n)+-*" + text + "-*";
				regex = new Regex(pattern, RegexOptions.Singleline);
				match = regex.Match(value2);
				for (int i = 0; i < match.Groups[1].Captures.Count; i++)
				{
					bool flag6 = match.Groups[1].Captures[i].Value != string.Empty;
					if (flag6)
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

		private void analyzeHeaderBody(string tmpstr)
		{
			Regex regex = new Regex("^[ \t]*(.*?\r\n\r\n)(.*)$", RegexOptions.Singleline);
			Match match = regex.Match(tmpstr);
			string value = match.Groups[1].Value;
			value = Regex.Replace(value, "\r\n[ \t]+", " ");
			string value2 = match.Groups[2].Value;
			this.headerArrayList.Add(value);
			this.BodyArrayList.Add(value2);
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
