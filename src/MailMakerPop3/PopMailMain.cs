/*
 * Wraps a shared POP3 client and one parsed message behind string-returning calls. Connect or
 * Connect2 logs in, a GetMail call loads a message into the static M2, and the header, body and
 * attachment methods then read M2 by part index. Most state is static: M2 here, and the client,
 * connection settings, error text and status form in GLOBAL. Call order matters: connect first,
 * then fetch or SetMailForReprocess, then BodyAnalyzer to build the part lists before any per-part
 * query. Most failures come back as an exception message string instead of a thrown exception.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Text;
using System.Text.RegularExpressions;

namespace MailMakerPop3
{
	public class PopMailMain
	{

		/// <summary>
		/// The message every query method reads; it is null after a failed parse or PopClose, and
		/// those methods then throw NullReferenceException.
		/// </summary>
		public static Mail2 M2;
		/// <summary>
		/// Records the message number last passed to a GetMail method.
		/// </summary>
		private static string str;


		public PopMailMain(){
		}


		[STAThread]
		private static void Main (string[] args){
		}


		/// <summary>
		/// Asks the client for the unique id of message i, caches it in GLOBAL.UIDL and returns it.
		/// </summary>
		public string mUIDLn(string i){
			GLOBAL.UIDL = GLOBAL.popx.getUIDLn(i);
			return GLOBAL.UIDL;
		}

		/// <summary>
		/// Parses text already held by the caller, with no network access. On failure M2 is cleared
		/// and the exception message is returned. The part lists are not built here, so call
		/// BodyAnalyzer before any per-part query.
		/// </summary>
		public string SetMailForReprocess(string mailtext){
			try{
				M2 = new Mail2(mailtext);
			}catch(Exception Ex){
				M2 = null;
				return Ex.Message;
			}
			return "Information Line:OK";
		}
		
		public string GetMail_i(string i)
		{
			
			// A pending cancel is consumed by resetting the flag, so only this one fetch is
			// skipped; the termination text is logged and returned.
			if(GLOBAL.UserCancel)
			{
				GLOBAL.UserCancel = false;
				listBoxAdd(GLOBAL.ETerminationOK);
				return GLOBAL.ETerminationOK;
			}

			str = i;

			ListBoxClear();


			string strMail = string.Empty;
			
			try
			{
				
				// The first read passes an empty charset; the loop below may read the message
				// again with a part's charset.
				strMail = GLOBAL.popx.ReadRowData_StringBuilder(i,"");

				M2 = new Mail2(strMail);
				M2.MakeMultipartArryList();
				// Scans the parts for the first one that is not base64, has a charset other than
				// empty or us-ascii, and is 8bit. That message is then re-read and re-parsed with
				// the part's charset. Example: parts (base64, utf-8) then (8bit, iso-2022-jp)
				// cause one re-read with iso-2022-jp. The re-parsed M2 has no part lists until
				// BodyAnalyzer runs.
				for(int x = 0;x < M2.ContentTransferEncodingArrayList.Count;x ++)
				{
					string ContentTransferEncoding = M2.ContentTransferEncodingArrayList[x].ToString().ToLower();
					string Charset = M2.CharsetArrayList[x].ToString().ToLower();
					if(ContentTransferEncoding != "base64")
					{
						
					if(Charset != "us-ascii" && Charset != "")
					{
						if(ContentTransferEncoding == "8bit" && Charset != string.Empty)
						{
							strMail = GLOBAL.popx.ReadRowData_StringBuilder(i,M2.CharsetArrayList[x].ToString());
							M2 = new Mail2(strMail);
							
							break;
						}
					}
						
				}
				}
				
			}
			catch(Exception Ex)
			{
				// The caller receives the exception message in place of the mail text, and M2 is
				// cleared.
				strMail = Ex.Message;
				M2 = null;
			}
				
			

			// Strips NUL characters from the returned text; IsMatch only skips the Replace when
			// none are present.
			Regex r0 = new Regex( "\x0000" , System.Text.RegularExpressions.RegexOptions.Singleline );	
			bool bb = r0.IsMatch(strMail);
			if(bb)
			{
				r0 = new Regex( "\x0000" , System.Text.RegularExpressions.RegexOptions.Singleline );	
				strMail = r0.Replace(strMail, "" );
			}			
	
			
		return strMail;
			
		}
		
		public string GetMail_Binary(string i)
		{
			if(GLOBAL.UserCancel)
			{
				GLOBAL.UserCancel = false;
				listBoxAdd(GLOBAL.ETerminationOK);
				return GLOBAL.ETerminationOK;
			}

			// Qualified because the local str declared below shadows the static field. This path
			// does not parse the message, so M2 keeps its previous value.
			PopMailMain.str = i;

			ListBoxClear();


			string str = "";
			
			try
			{
				
				str = GLOBAL.popx.ReadRowData_BinaryWriter(i);
			}
			catch(Exception Ex)
			{
				str = Ex.Message;
			}
				
			
			return str;
		}
		
		public string GetMail_Binary2(string i ,string fullPath)
		{
			if(GLOBAL.UserCancel)
			{
				GLOBAL.UserCancel = false;
				listBoxAdd(GLOBAL.ETerminationOK);
				return GLOBAL.ETerminationOK;
			}

				PopMailMain.str = i;

			ListBoxClear();


			string str = "";
			
			try
			{
				
				// Same as GetMail_Binary, except that fullPath is passed through to the client; a
				// failure returns the exception message.
				str = GLOBAL.popx.ReadRowData_BinaryWriter2(i,fullPath);
			}
			catch(Exception Ex)
			{
				str = Ex.Message;
			}
				
			
			return str;
		}
		



		//Header
		public string GetHeader(){
			// Raw header block of the current message, with NUL characters removed.
			string t = M2.HeaderText;

			Regex r0 = new Regex( "\x0000" , System.Text.RegularExpressions.RegexOptions.Singleline );	
			bool bb = r0.IsMatch(t);
			if(bb)
			{
				r0 = new Regex( "\x0000" , System.Text.RegularExpressions.RegexOptions.Singleline );	
				t = r0.Replace(t, "" );
			}			

			return t;
		}

		public string mInformation(string st){

			// Decodes the first value of header st. It removes NULs, drops everything from an
			// upper-case "CONTENT-TYPE:" to the end (Singleline lets . cross newlines), and keeps
			// the text after the first colon. Example: "Subject: Hello" gives " Hello" with its
			// leading space. Text with no colon gives an empty string.
			string te = MailHeader2.Decode(M2.Header[st][0]);

			Regex r1 = new Regex( "\x0000" , System.Text.RegularExpressions.RegexOptions.Singleline );	//remove \x0000 = null char
			te = r1.Replace(te, "" );
			
			r1 = new Regex( "CONTENT-TYPE:.*" , System.Text.RegularExpressions.RegexOptions.Singleline );
			te = r1.Replace(te, string.Empty );
			
			Regex r = new Regex( @"^[^:]*:(?<TO>.*)" , RegexOptions.Singleline);
			Match mc = r.Match(te);
		
			
			te =  mc.Groups["TO"].Value;

			return te;
		}

		public string BodyAnalyzer()
		{
			// Builds the per-part lists and returns their count as text. For example, "3" means
			// valid part indexes 0 to 2.
			M2.MakeMultipartArryList();
			return M2.ContentTypeArrayList.Count.ToString();
		}

		/// <summary>
		/// These accessors throw when i is outside the part lists.
		/// </summary>
		public string GetBodyContentType(int i)
		{
			return M2.ContentTypeArrayList[i].ToString();
		}

		public string GetBodyCharset(int i)
		{
			return M2.CharsetArrayList[i].ToString();
		}
		
		public string GetBodyContentTransferEncoding(int i)
		{
			return M2.ContentTransferEncodingArrayList[i].ToString();
		}
		
		public string GetMultipartHeaderInfo(int i ,string st)
		{
			string t = M2.headerArrayList[i].ToString();
			
			// An empty st returns the part's raw header. Otherwise the header is parsed, header st
			// is decoded, and the greedy quoted value after name= is returned. Example:
			// attachment; filename="a.txt" gives a.txt. With no match the result is empty.
			if(st != string.Empty){	
				Mail2 m = new Mail2(t);
				t = MailHeader2.Decode(m.Header[st][0]);

			Regex r = new Regex(@"name=""(?<TO>.*)""");
			Match mc = r.Match(t);
			
			t =  mc.Groups["TO"].Value;
			}
			return t;

		}		



		public string GetBody(int i)
		{	
			string ct = string.Empty;
			string charset = string.Empty;
			string cte = string.Empty;
			string t = string.Empty;
			string strbody = string.Empty;
			string strError = GLOBAL.ETerminationOK;
			// Falls back to the whole message body when part i cannot be read; the catch below
			// returns this value.
			string tRt = M2.BodyText; // default		

			try
			{

				ct = M2.ContentTypeArrayList[i].ToString().ToLower();
				charset = M2.CharsetArrayList[i].ToString().ToLower();
				
				// Renames the x-sjis alias so the part takes the shift_jis branches below.
				charset = charset.Replace("x-sjis","shift_jis"); 	

				cte = M2.ContentTransferEncodingArrayList[i].ToString().ToLower();
				t = M2.BodyArrayList[i].ToString();
				strbody = t ;
				tRt = strbody;
			}
			catch(Exception Ex)
			{

				strError = Ex.Message;
				return tRt;
			}

			string text = M2.headerArrayList[i].ToString();
			string str1 = GetMultipartHeaderInfo(i,"Content-Disposition");

			Regex r2 = new Regex( "attachment" , RegexOptions.IgnoreCase );
			bool bool2 = r2.IsMatch(str1);				

			r2 = new Regex( "text/plain|text/html" , RegexOptions.IgnoreCase );
			bool bool3 = r2.IsMatch(ct);	
			// Only text/plain or text/html parts without an attachment disposition are decoded.
			// Every other part returns a file name instead of content.
			if( bool3 && !bool2 )
			{
					
								
				if(cte == string.Empty && charset == string.Empty)
				{
					tRt = t;
				}
				else if(cte == "8bit" || charset == "shift_jis" || charset == "iso-8859-1")
				{
					
					// Handles 8bit, shift_jis and iso-8859-1 parts. The transfer encoding picks
					// the decoder, and anything other than quoted-printable or base64 is returned
					// as is.
					switch(cte)
					{
						case "quoted-printable" :
							QuotedPrintable qp1 = new QuotedPrintable(charset);
							tRt = qp1.QP_charset(t);
						break;
						case "base64" :
							//base64 decode

							MyBase64str bs = new MyBase64str(charset);
							strError = GLOBAL.ETerminationOK;
							try
							{
								tRt = bs.Decode64(t);
							}
							catch(Exception Ex)
							{
								strError = Ex.Message;
							}
							
							// If base64 fails, the text is split at the first "/9j/". Only the
							// part before it is decoded, and the rest is appended undecoded after
							// a blank line. If that also fails, the error message is put before
							// the part text.
							if(strError != GLOBAL.ETerminationOK)
							{
								try
								{
									r2 = new Regex( "(?<RE1>.*?)(?<RE2>/9j/.*)" , RegexOptions.Singleline );
									Match mt3 = r2.Match(t);
								
									t = mt3.Groups["RE1"].Value;
									
									tRt = bs.Decode64(t);
									
									tRt = tRt + "\r\n\r\n" + mt3.Groups["RE2"].Value;
								}
								catch(Exception Ex)
								{
									strError = Ex.Message;
									tRt = strError + "\r\n\r\n" + t;
								}

							}
							
							bs = null;
							
							break;
						
						
						default :
							tRt = t;
							break;
					}

				}
				else // if(maybe) iso-2022-jp with quoted-printable or undefine
				{
					// Handles the remaining charsets, such as iso-2022-jp or utf-8.
					switch(cte)
					{
						case "" :
						case "7bit" :
							string hoge1 = charset;
							if(hoge1 == null || hoge1 == string.Empty)
							{
								tRt = t;
								break;
							}
							// Converting through ASCII bytes suits 7-bit charsets whose escape
							// sequences are ASCII; any non-ASCII character becomes '?'.
							byte[] btSrc = Encoding.ASCII.GetBytes(t); 
							tRt = Encoding.GetEncoding(charset).GetString(btSrc);
														

							break;
						case "quoted-printable" :
							QuotedPrintable qp1;

							// Quoted-printable with no charset is decoded as shift_jis.
							switch(charset)
							{
								case "":
								qp1 = new QuotedPrintable("shift_jis");
								tRt = qp1.QP_charset(t);
								break;
								
								case "iso-2022-jp":
								qp1 = new QuotedPrintable("iso-2022-jp");
								tRt = qp1.QP_iso2022jp(t);
								
								// ESC ( B is the ISO-2022-JP escape back to ASCII. Only when it
								// appears is the QP result reinterpreted as iso-2022-jp bytes.
								Regex r7 = new Regex(Convert.ToChar(27) + "\\(B");
								
								MatchCollection mc6 = r7.Matches(tRt);
								if(mc6.Count == 0)
								{
									break;
								}
								
								byte[] btSrc2 = Encoding.ASCII.GetBytes(tRt); 
								tRt = Encoding.GetEncoding("iso-2022-jp").GetString(btSrc2);
								
								break;
								
								default:
								qp1 = new QuotedPrintable(charset.ToLower());
								tRt = qp1.QP_charset(t);	
								
								break;
							}
						
						break;
						case "base64" :
							//base64 decode
							if(charset == string.Empty)
							{
								charset = "shift_jis"; //iso-8859-1
							}
							MyBase64str bs = new MyBase64str(charset);
							tRt = bs.Decode64(t);
							
							bs = null;
							
							break;
						default :
							tRt = t;
							break;
					}
					
				}
				// A decoder that yields nothing falls back to the undecoded part.
				if(tRt == string.Empty)
				{
					tRt = t;//use original
				}
			}
			else // other ** image or application *.* or text/calendar ******
			{
				// Captures the rest of the line after "content-disposition: attachment" (one space
				// only), and tries "inline" if that is absent.
				Regex r1 = new Regex( @"content-disposition: attachment(?<RE1>.*)" , RegexOptions.IgnoreCase );
				Match mt1 = r1.Match(text);

				string t4 = mt1.Groups["RE1"].Value;
				
	

				
				if(t4 == string.Empty)
				{
					r1 = new Regex( @"content-disposition: inline(?<RE1>.*)" , RegexOptions.IgnoreCase );
					mt1 = r1.Match(text);
					t4 = mt1.Groups["RE1"].Value;
				}
				
				if(t4 != string.Empty)
				{
				    t4 = MailHeader2.Decode(t4);	
				    
				    t4 = t4.Trim();
					t4 = t4.Replace(";","");
				}

				if(t4 != string.Empty)
				{
					// Takes the greedy quoted value after name= or filename= and strips quotes and
					// separator characters.
					r1 = new Regex( @"(name|filename)=(?<RE1>"".*"")"  , RegexOptions.IgnoreCase );
					mt1 = r1.Match(t4);
					t4 = mt1.Groups["RE1"].Value;
					t4 = t4.Replace("\"", string.Empty);
					t4 = t4.Replace("\'", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace(";", string.Empty);							
					t4 = t4.Replace("¥n", string.Empty);		
					t4 = t4.Replace("/", string.Empty);
					t4 = t4.Replace("*", string.Empty);
					t4 = t4.Replace("?", string.Empty);
					t4 = t4.Replace("|", string.Empty);							
				}
				

				// When no name is found, tRt keeps the raw part body set above.
				if(t4 != string.Empty)
				{
					tRt = t4;
				}
										
			}

			// The NUL removal covers both the decoded text and the file-name result.
			r2 = new Regex( "\x0000" , System.Text.RegularExpressions.RegexOptions.Singleline );	//remove \x0000 = null char
			bool bb = r2.IsMatch(tRt);
			if(bb)
			{
				r2 = new Regex( "\x0000" , System.Text.RegularExpressions.RegexOptions.Singleline );	
				tRt = r2.Replace(tRt, "" );
			}


			
			return tRt;

		}

		
		/// <summary>
		/// An empty path opens the save dialog; any other path is used as the target directory.
		/// </summary>
		public string GetAttachedFile(int i,string path)
		{
			if(path == string.Empty)
			{
				return GetAttachedFile_Dialog(i);
			}
			else
			{
				return GetAttachedFile_Save(i,path);
			}
			
		}


		
		public string GetAttachedFile_Save(int i,string path)
		{
			
			// Only base64 or quoted-printable parts are written; other encodings return an error
			// string.
			string tRt = M2.BodyArrayList[i].ToString();
			string cte = M2.ContentTransferEncodingArrayList[i].ToString().ToLower();

			if(cte == "base64" || cte == "quoted-printable"){

				string text = M2.headerArrayList[i].ToString();
			
				Regex r1 = new Regex( @"content-disposition: attachment(?<RE1>.*)" , RegexOptions.IgnoreCase );
				Match mt1 = r1.Match(text);

				string t4 = mt1.Groups["RE1"].Value;
				
				if(t4 == string.Empty)
				{
					r1 = new Regex( @"content-disposition: inline(?<RE1>.*)" , RegexOptions.IgnoreCase );
					mt1 = r1.Match(text);
					t4 = mt1.Groups["RE1"].Value;
				}
				if(t4 == string.Empty)
				{
					t4 = "unknown";
				}
				


				// GetAttachedFileName never returns an empty name, since it falls back to
				// "unknown".
				t4 = GetAttachedFileName(i);
				t4 = t4.Trim();
				t4 = t4.Replace(";","");

				// Keeps only the last path component. On Windows, "..\x.txt" becomes "x.txt".
				// Empty, "." or ".." become "unknown".
				t4 = Path.GetFileName(t4.Replace('/', Path.DirectorySeparatorChar));
				if(t4 == string.Empty || t4 == "." || t4 == "..")
				{
					t4 = "unknown";
				}

				
				// Creates the directory if it is missing; the call does nothing when it already
				// exists.
				System.IO.Directory.CreateDirectory( path );
				path = path + "/" + t4;
				
				byte[] buf = new byte[0];

				switch(cte)
				{
					// Decodes quoted-printable to a string with the charset (shift_jis if none),
					// then re-encodes it with the same encoding to get the bytes written.
					case "quoted-printable" :	//it sometimes not works enough  
						
						string charset = M2.CharsetArrayList[i].ToString().ToLower();
						if(charset == string.Empty)
						{
							charset = "shift_jis";
						}

						QuotedPrintable qp1 = new QuotedPrintable(charset);
						tRt = qp1.QP_charset(tRt);

						Encoding enc = Encoding.GetEncoding(charset);
						buf = enc.GetBytes(tRt);

						break;
						
					case "base64" :
						//base64 decode
					
						buf = Convert.FromBase64String(tRt); 
						
	
						break;
					default :
					
						buf = new byte[0];

						break;
				}


				// FileMode.Create overwrites an existing file. The returned value is the
				// FileStream's full path.
				using(Stream f = File.Open(path, FileMode.Create))
				{
					using(var w = new BinaryWriter(f))
					{
						w.Write(buf);
						tRt = ((FileStream)f).Name;
					}
				}

			}
			else
			{
				tRt = "ERROR: only base64 or quoted-printabble";
			}


			return tRt;
			
		}

		public string GetAttachedFile_Dialog(int i)
		{
			using(SaveFileDialog sfd = new SaveFileDialog())
			{
				string tRt = string.Empty;

				// The filter has three entries matching *.txt, *.xls and *.*. FilterIndex is
				// 1-based, so the *.txt entry starts selected.
				sfd.Filter = "Text é“ (*.txt)|*.txt;|Microsoft Excel é“ (*.xls)|*.xls|ÇªÇÃëºÇÃÉtÉ@ÉCÉã (*.*)|*.*";
				sfd.FilterIndex = 1;
				sfd.Title = "ï€ë∂ÉtÉ@ÉCÉãñºÇÃìoò^";
				// Restores the process's current directory after the dialog closes.
				sfd.RestoreDirectory = true;

				string tx = M2.BodyArrayList[i].ToString();
				tRt = tx;

				string text = M2.headerArrayList[i].ToString();

				Regex r1 = new Regex( @"content-disposition: attachment(?<RE1>.*)" , RegexOptions.IgnoreCase );
				Match mt1 = r1.Match(text);

				string t4 = mt1.Groups["RE1"].Value;
				
				if(t4 == string.Empty)
				{
					r1 = new Regex( @"content-disposition: inline(?<RE1>.*)" , RegexOptions.IgnoreCase );
					mt1 = r1.Match(text);
					t4 = mt1.Groups["RE1"].Value;
				}
				if(t4 == string.Empty)
				{
					t4 = "unknown";
				}


				// Suggested name shown in the dialog; "unknown" when the part names no file.
				t4 = GetAttachedFileName(i);
				t4 = t4.Trim();
				t4 = t4.Replace(";","");

				string ctx = string.Empty;
			
				sfd.FileName = t4;
				string cte = M2.ContentTransferEncodingArrayList[i].ToString().ToLower();
				// The dialog is shown only for base64 or quoted-printable parts; other encodings
				// return an error string.
				if(cte == "base64" || cte == "quoted-printable"){

					if(sfd.ShowDialog() == DialogResult.OK){
					
						ctx = sfd.FileName;
						byte[] buf = new byte[0];
						if(cte == "quoted-printable")
						{
							string charset = M2.CharsetArrayList[i].ToString().ToLower();
							if(charset == string.Empty)
							{
							charset = "shift_jis";
										}
							QuotedPrintable qp1 = new QuotedPrintable(charset);
							tRt = qp1.QP_charset(tx);

							Encoding enc = Encoding.GetEncoding(charset);
							buf = enc.GetBytes(tRt);

						}
						if(cte == "base64"){
							//base64 decode
							buf = Convert.FromBase64String(tx);
						}
		

						using(Stream f = File.Open(ctx, FileMode.Create))
							{
						 using(var w = new BinaryWriter(f))
							{
						  w.Write(buf);
							tRt = ctx;
							}
					  }
					}
					else
					{
						// Returned when the user dismisses the dialog without saving.
						tRt = "Cancel";
					}

				}
				else
				{
					tRt = "ERROR: only base64 or quoted-printabble";
				}

				return tRt;
			}
		}


		/// <summary>
		/// Decodes the same way as the save methods but returns the bytes. Any other encoding gives
		/// an empty array.
		/// </summary>
		public byte[] GetAttachedFileAtBuffer(int i)
		{
			
			byte[] buf = new byte[0];
			string tRt = M2.BodyArrayList[i].ToString();
			string tx = tRt;
			string cte = M2.ContentTransferEncodingArrayList[i].ToString().ToLower();
		
			if(cte == "base64" || cte == "quoted-printable"){
				
				if(cte == "quoted-printable")
				{
				string charset = M2.CharsetArrayList[i].ToString().ToLower();
				if(charset == string.Empty)
				{
					charset = "shift_jis";
				}

				QuotedPrintable qp1 = new QuotedPrintable(charset);
				tRt = qp1.QP_charset(tx);

				Encoding enc = Encoding.GetEncoding(charset);
				buf = enc.GetBytes(tRt);
					
						}

						if(cte == "base64"){
							//base64 decode
							buf = Convert.FromBase64String(tx); 
						}
						
						
			}

			return buf;
			
		}

		public string GetAttachedFileName(int i)
		{
			string tRt = string.Empty;
			
			string tx = M2.BodyArrayList[i].ToString();
			tRt = tx;
					string text = M2.headerArrayList[i].ToString();

					// Without RegexOptions.Singleline, .* stops at the line end, so a name on a
					// folded continuation line is not captured and the result becomes "unknown".
					// Example: "; filename=\"report.pdf\"" is decoded, trimmed and stripped of
					// ";", then the quoted value gives report.pdf.
					Regex r1 = new Regex( @"content-disposition: attachment(?<RE1>.*)" , RegexOptions.IgnoreCase );
					Match mt1 = r1.Match(text);

					tRt = mt1.Groups["RE1"].Value;
				
					if(tRt == string.Empty)
					{
						r1 = new Regex( @"content-disposition: inline(?<RE1>.*)" , RegexOptions.IgnoreCase );
						mt1 = r1.Match(text);
						tRt = mt1.Groups["RE1"].Value;
					}

					if(tRt != string.Empty)
					{
						tRt = MailHeader2.Decode(tRt);
						tRt = tRt.Trim();
						tRt = tRt.Replace(";","");
					}

					if(tRt != string.Empty)
					{
						r1 = new Regex( @"(name|filename)=(?<RE1>"".*"")"  , RegexOptions.IgnoreCase );
						mt1 = r1.Match(tRt);
						tRt = mt1.Groups["RE1"].Value;
						tRt = tRt.Replace("\"","");
						tRt = tRt.Replace("\'","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace(";","");							
						tRt = tRt.Replace("¥n","");		
						tRt = tRt.Replace("/","");
						tRt = tRt.Replace("*","");
						tRt = tRt.Replace("?","");
						tRt = tRt.Replace("|","");
					}
					
					if(tRt == string.Empty)
					{
						tRt = "unknown";
					}
			
			
			return tRt;
		}
		
		public string PopClose()
		{
			 // M2 is cleared first, so message queries fail afterwards even if Close throws.
			 M2 = null;

			 string tRt = GLOBAL.ETerminationOK;
			 try
			 {
            	// Errors from Close are swallowed. The client is then dropped so the next Connect
            	// builds a new one.
            	tRt = GLOBAL.popx.Close();
			 }
			 catch
			 {
			 }
			GLOBAL.fm1.label2.Text = string.Empty;
			GLOBAL.popx = null;

			return tRt;
		} 
		
		public string Connect(string hostname,int port,int SSL, string username, string password)
		{		
				
						
		GLOBAL.error = GLOBAL.ETerminationOK;
		string tReturn = string.Empty;

			ListBoxClear();

			
			// Stored so that Connect2 can open more sessions with the same settings.
			GLOBAL.hostname = hostname;
			GLOBAL.port = port;
			GLOBAL.SSL = SSL;
			GLOBAL.username = username;
			GLOBAL.password = password;

			Regex r = new Regex( @"pop3\." , RegexOptions.IgnoreCase | RegexOptions.Singleline );
			// Removes "pop3." wherever it appears, ignoring case. Example: "pop3.mail.test"
			// becomes "mail.test".
			GLOBAL.dirHost = r.Replace(hostname, @"");
			            	
			Regex r2 = new Regex( @"(?<host>)@.*" , RegexOptions.IgnoreCase | RegexOptions.Singleline );
            	
			GLOBAL.dirUser = r2.Replace(username, @"");

if(SSL == 1){
	GLOBAL.SSLBoolean = true;
}
else
{
	GLOBAL.SSLBoolean = false;
}


		// An existing client is reused; a new one is built and logged in only when none exists.
		if(GLOBAL.popx == null)
		{
		GLOBAL.enc = Encoding.GetEncoding("shift_jis");

		GLOBAL.popx = new PopClient(hostname,port);


			// Login runs only if GLOBAL.error still starts with ETerminationOK after the client is
			// built; otherwise that error becomes the result.
			if(GLOBAL.error.StartsWith(GLOBAL.ETerminationOK)){
		    	tReturn = GLOBAL.popx.Login(username,password);
			}
			else
			{
				tReturn = GLOBAL.error;
			}
		} // if null //

		
		
		try
		{
			// STAT is always sent, and its reply replaces the login result as the return value.
			tReturn = GLOBAL.popx.getSTAT();

			// From "+OK 5 1200" the count 5 is shown on the form; with no match the label shows an
			// empty count.
			r = new Regex( @"\+OK\s([0-9]+)" , RegexOptions.IgnoreCase );
			Match mt = r.Match(tReturn);
			string tReturn2 = mt.Groups[1].Value;

			GLOBAL.fm1.label2.Text = "mails exist = " + tReturn2;
			GLOBAL.fm1.label2.Refresh();
		}
		catch(Exception Ex)
		{
			// The error is logged, and the client is closed and dropped so the next Connect starts
			// fresh.
			tReturn = Ex.Message;
			ListBoxClear();
			GLOBAL.fm1.listBox1.Items.Add(tReturn);
			GLOBAL.fm1.listBox1.SelectedIndex = GLOBAL.fm1.listBox1.Items.Count-1 ;	
			GLOBAL.popx.Close();
			GLOBAL.popx = null;
		}
					
						
		return tReturn;
		}
		
		/// <summary>
		/// Opens a separate session from the stored settings with the given encoding, and sets
		/// GLOBAL.enc. It leaves GLOBAL.popx unchanged. After a failed login the client is closed
		/// and null is returned; an exception is logged and also gives null.
		/// </summary>
		public PopClient Connect2(Encoding enc)
		{		
						
			GLOBAL.error = GLOBAL.ETerminationOK;
			string tReturn = string.Empty;

			
			
			if(GLOBAL.fm1 == null )
			{
				GLOBAL.fm1 = new FormX();
			}

			PopClient tPmc2 = null;

			if(GLOBAL.SSL == 1){
			GLOBAL.SSLBoolean = true;
			}
			else
			{
			GLOBAL.SSLBoolean = false;
			}

			GLOBAL.enc = enc;



			try
			{
				tPmc2 = new PopClient(GLOBAL.hostname,GLOBAL.port);


				if(GLOBAL.error.StartsWith(GLOBAL.ETerminationOK)){
					tReturn = tPmc2.Login(GLOBAL.username,GLOBAL.password);
					if(tReturn.StartsWith(GLOBAL.ETerminationOK))
					{
						tReturn = GLOBAL.ETerminationOK;
					}
					else
					{
						tPmc2.Close();
						tPmc2 = null;
					}

				}
				else
				{
					tReturn = GLOBAL.error;
				}
			}
			catch(Exception Ex)
			{
				GLOBAL.fm1.listBox1.Items.Add(Ex.Message);
			}


		
		return tPmc2;
		}




		public string DeleteMail(string num)
		{
		// Forwards to the client; exceptions are not caught here.
		return GLOBAL.popx.DeleteMail(num);
		}

		/// <summary>
		/// Sends a raw protocol line; returns ETerminationOK on success or the exception message.
		/// </summary>
		public string SendLine(string command)
		{
			string tRt = GLOBAL.ETerminationOK;
			try
			{
				GLOBAL.popx.SendLine(command);
			}
			catch(Exception Ex)
			{
				tRt = Ex.Message;
			}
			return tRt;
		}

		/// <summary>
		/// Returns the next raw server line, or the exception message.
		/// </summary>
		public string ReadLine()
		{
			string tRt = GLOBAL.ETerminationOK;
			try
			{
				tRt = GLOBAL.popx.ReadLine();
			}
			catch(Exception Ex)
			{
				tRt = Ex.Message;
			}
			return tRt;
		}
		
		public string MMpWindow(string mode)
		{
			string tRt = GLOBAL.ETerminationOK;
			try
			{
				// Only the exact value "show" shows and repaints the form; any other value hides
				// it.
				if(mode == "show")
				{
					GLOBAL.fm1.Show();
					GLOBAL.fm1.Refresh();
				}
				else
				{
					GLOBAL.fm1.Hide();
				}

			}
			catch(Exception Ex)
			{
				tRt = Ex.Message;
			}
			return tRt;
		}

		public void activateWindow(string str)
		{
			GLOBAL.fm1.toolStripStatusLabel1.Text = str;
		}
		/// <summary>
		/// Creates the status form if it does not exist yet. Fetch and connect call this before
		/// touching GLOBAL.fm1. Errors are swallowed, and the return value is always 0.
		/// </summary>
		public int ListBoxClear()
		{
		try
			{
				if(GLOBAL.fm1 == null)
				{
					GLOBAL.fm1 = new FormX();
				}

            	GLOBAL.fm1.listBox1.Items.Clear();
			}
			catch
			{
			}
			return 0;
		}
		
		public void FormClose()
		{
			// OpenForms returns null for a name with no open form, so this throws when no FormX is
			// open.
			Application.OpenForms["FormX"].Hide();
			Application.OpenForms["FormX"].Hide();
			Application.OpenForms["FormX"].Hide();
			
		}

		/// <summary>
		/// Records the message as GLOBAL.error as well, and selects the new last item so it scrolls
		/// into view.
		/// </summary>
		public void listBoxAdd(string ex)
		{
			GLOBAL.error = ex;
			GLOBAL.fm1.listBox1.Items.Add(ex);
			GLOBAL.fm1.listBox1.SelectedIndex = GLOBAL.fm1.listBox1.Items.Count-1 ;
			GLOBAL.fm1.listBox1.Refresh();
			
		}


	}
}
