/*
 * Decodes quoted-printable mail text into a string using the character set chosen in the
 * constructor. QP_iso2022jp first rebuilds each ISO-2022-JP run framed by the escaped ESC $ B and
 * ESC ( B sequences, then decodes any remaining =XX pairs one byte at a time. QP_charset instead
 * gathers runs of =XX pairs into byte arrays and decodes each run in one call, so multibyte
 * characters stay whole. Both join soft line breaks first, work line by line, and end every output
 * line with CRLF, the last included.
 */
using System;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

namespace MailMakerPop3
{
	/// <summary>
	/// QuotedPrintable の概要の説明をします。
	/// </summary>
	public class QuotedPrintable
	{
		/// <summary>
		/// Set once in the constructor and used by both decoders to turn bytes into text and, in
		/// QP_iso2022jp, text back into bytes.
		/// </summary>
		private Encoding enc;
		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="encStr">Character set</param>
		public QuotedPrintable( string encStr )
		{
			// Encoding.GetEncoding throws for an unknown name, so no instance exists without a
			// resolved encoding.
			enc = Encoding.GetEncoding( encStr );
		}

		/// <summary>
		/// Escape sequence included/iso-2022-jp
		/// </summary>
		public string QP_iso2022jp( string encodedtext )
		{
			// Joining soft line breaks before splitting into lines lets an encoded run that was
			// wrapped across lines be matched as one.
			encodedtext = encodedtext.Replace( "=\r\n", string.Empty ); 
			StringBuilder sb = new StringBuilder();

			System.IO.StringReader sr = new System.IO.StringReader( encodedtext );
			while( sr.Peek() > -1 )
			{
				encodedtext = sr.ReadLine();
				string back_ = encodedtext;
				
				string jisBefore = null;
				string hexString = null;
				string jisAfter = null;
				StringBuilder jisText = new StringBuilder();
				while ( encodedtext != string.Empty )
				{
					// Lazy Before stops at the first escaped ESC $ B and EmbeddedText at the first
					// escaped ESC ( B after it; After holds the rest, which the next pass of the
					// loop searches again.
					Regex re = new Regex( @"(?<Before>.*?)=1B=24=42(?<EmbeddedText>.*?)=1B=28=42(?<After>.*)",
						RegexOptions.IgnoreCase |
						RegexOptions.Singleline );
					Match m = re.Match( encodedtext );
					jisBefore = m.Groups[ "Before" ].Value;
					hexString = m.Groups[ "EmbeddedText" ].Value;
					// Each =XX becomes a char with that code, and enc.GetBytes below turns these
					// chars back into the bytes of the JIS run.
					hexString = Regex.Replace( hexString, "=([0-9A-F]{2})", h => ((char)System.Convert.ToByte( h.Groups[ 1 ].Value, 16 )).ToString(), RegexOptions.IgnoreCase );
					jisAfter  = m.Groups[ "After" ].Value;
			
					byte[]	Before = enc.GetBytes( hexString );
					int		HexLen = Before.Length;
					// Three bytes for ESC $ B, then the run, then three for ESC ( B: a 4-byte run
					// gives a 10-byte array, decoded in one call so the escape state covers the
					// whole run.
					byte[]	After  = new byte[ 6 + HexLen ];

					
					After[ 0 ] = 0x1B;
					After[ 1 ] = 0x24;
					After[ 2 ] = 0x42;
					Before.CopyTo( After, 3 );

					byte[] A3 = new byte[ 3 ];
					A3[ 0 ] = 0x1B;
					A3[ 1 ] = 0x28;
					A3[ 2 ] = 0x42;
					A3.CopyTo( After, 3 + HexLen ); 
					
					string m3 = enc.GetString( After );

					// When nothing matched, all groups and jisAfter are empty; if the bare escape
					// pair also decodes to nothing, the remaining text is kept unchanged and the
					// loop ends.
					if( jisBefore == string.Empty && m3 == string.Empty )
					{
						jisBefore = encodedtext;
					}
					encodedtext = jisAfter;
					jisText.Append( jisBefore + m3 );
				}
				
				// Falls back to the line as read when the first pass appended nothing, which
				// includes an empty line.
				if( jisText.ToString() == string.Empty )
				{
					jisText.Append( back_ );
				}

				string as2 = jisText.ToString();
				jisText.Remove( 0, jisText.Length );

				string before_ = null;
				string hexString_ = null;
				string after_ = null;
				string asStr = null;
				
				while( as2 != string.Empty )
				{
					// Second pass: any = followed by two characters is read as one hex byte and
					// decoded alone; for "a=3Db" before_ is "a", the byte is 0x3D, and the loop
					// continues on "b".
					Regex re_ = new Regex( @"(?<Before>.*?)=(?<EmbeddedText>.{2,2})(?<After>.*)" ,
						RegexOptions.IgnoreCase |
						RegexOptions.Singleline );
					Match m2_ = re_.Match( as2 );
					before_ = m2_.Groups[ "Before" ].Value ;
					hexString_ = m2_.Groups[ "EmbeddedText" ].Value ;
					after_ = m2_.Groups[ "After" ].Value ;
					if( hexString_ != null && hexString_ != string.Empty )
					{
						byte[] b = new byte[ 1 ];
						b[ 0 ] = System.Convert.ToByte( hexString_, 16 );
						asStr = enc.GetString( b );
					}
					
					// No = left: the rest is kept as is and as2 becomes empty, which ends the
					// loop.
					if( before_ == string.Empty &&
						hexString_ == string.Empty  &&
						after_ == string.Empty )
					{
						before_ = as2;
					}

					as2 = after_;
					jisText.Append( before_ + asStr );
					// Reset so a pass that found no hex pair appends no decoded text from the pass
					// before.
					before_ = null;
					hexString_ = null;
					after_ = null;
					asStr = null;
				}
				
				if( jisText.ToString() != string.Empty )
				{
					sb.Append( jisText.ToString() );
				}

				sb.Append( "\r\n" );
			}
			sr.Close();	
			
			return sb.ToString();
		}


		/// <summary>
		/// Character set officer
		/// </summary>
		public string QP_charset( string encodedtext )
		{
			string before = encodedtext;
			string se_ = null;
			string hexString = null;
			string after = null;

			StringBuilder sb = new StringBuilder();
			StringBuilder sb2 = new StringBuilder();

			string errAfter = null;


			// Soft breaks are joined and =20 and =09 become a space and a tab before parsing.
			before = before.Replace( "=\r\n", string.Empty );
			before = before.Replace("=20" , " ");
			before = before.Replace("=09" , "	");

			System.IO.StringReader sr = new System.IO.StringReader( before );
			while( sr.Peek() > -1 )
			{
				before = sr.ReadLine();
				
				while( before != string.Empty )
				{
					// Before takes the text up to the first =, EmbeddedText everything after it;
					// the pattern has no After group, so errAfter is empty and each line is
					// handled in one pass of the inner loop.
					Regex re = new Regex( @"(?<Before>.*?)=(?<EmbeddedText>.*)" ,
						RegexOptions.IgnoreCase );
					Match m2 = re.Match( before );
					se_ = m2.Groups[ "Before" ].Value ;
					hexString = m2.Groups[ "EmbeddedText" ].Value ;
					errAfter = m2.Groups[ "After" ].Value ;

					if( hexString == string.Empty )
					{
						re = new Regex( @"(?<Before>.*?)=\r\n(?<EmbeddedText>.*)" ,
							RegexOptions.IgnoreCase |
							RegexOptions.Singleline );
						m2 = re.Match( before );
						se_ = m2.Groups[ "Before" ].Value ;
						hexString = m2.Groups[ "EmbeddedText" ].Value ;
					}

					// A line without = is kept whole as plain text.
					if( se_ == string.Empty &&
						hexString == string.Empty  )
					{
						se_ = before;
					}

					if( hexString != null && hexString != string.Empty )
					{
						string str = hexString;
						// Split on = gives one piece per encoded byte: for the line "x=41=42c",
						// se_ is "x", pieces "41" and "42c" give bytes 0x41, 0x42 and the code of
						// 'c', and the line decodes to "xABc" with an ASCII-compatible encoding.
						// Empty and one-character pieces add nothing.
						string[] strArray = str.Split ('=');
						ArrayList retList = new ArrayList();
				
						foreach ( string s in strArray )
						{
							if( s != string.Empty )
							{
								try
								{
									if( s.Length == 2 )
									{
										retList.Add( System.Convert.ToByte( s, 16 ) );
									}
									else if( s.Length >= 3 )
									{
										// A piece longer than two characters holds a hex byte, one
										// literal character added as its code cast to byte, and
										// any rest; a non-empty rest ends the byte run, which is
										// decoded and followed by the rest as text.
										re = new Regex( @"(?<EmbeddedText>.{2,2})(?<EmbeddedText2>.)(?<After>.*)",
											RegexOptions.IgnoreCase |
											RegexOptions.Singleline );
										m2 = re.Match( s );
										string ascString = m2.Groups[ "EmbeddedText" ].Value;
										retList.Add( System.Convert.ToByte( ascString, 16 ) );		
										
										string ascString2 = m2.Groups[ "EmbeddedText2" ].Value;
										char c = System.Convert.ToChar(ascString2);
										int ic = (int)c;
										retList.Add( (byte)ic );
										after = m2.Groups[ "After" ].Value;
										if( after != string.Empty )
										{
											byte[] buf = (byte[])retList.ToArray( typeof( byte ) );
											sb2.Append( enc.GetString( buf ) );
											sb2.Append( after );
											retList = new ArrayList();
										}
									}
								}
								catch
								{
									// A piece that is not hex ends the current run: the bytes so
									// far are decoded and the piece is written back with its = as
									// literal text.
									byte[] buf = (byte[])retList.ToArray( typeof( byte ) );
									sb2.Append( enc.GetString( buf ) + "=" + s );
									retList = new ArrayList();
								}
							}
						}

						{
							// Decodes whatever bytes remain after the last piece.
							byte[] buf = (byte[])retList.ToArray( typeof( byte ) );
							sb2.Append( enc.GetString( buf ) );
						}
				
					}

					if( errAfter.Replace( "=", string.Empty ) != string.Empty )
					{
						errAfter = "=" + errAfter;
					}

					before = errAfter;
					sb.Append( se_ + sb2.ToString() );
					// Cleared after each use so one segment's decoded text is not repeated in the
					// next.
					sb2.Remove( 0, sb2.Length );

					after = string.Empty;
				}
				sb.Append( "\r\n" );
			}

			sr.Close();
			return sb.ToString();
		}
	}
}
