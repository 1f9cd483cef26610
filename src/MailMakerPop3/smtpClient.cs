/*
 * Builds one mail in a static smtpMessage shared by all instances, fills it through the set
 * methods, sends it with System.Net.Mail.SmtpClient and releases it. The constructor makes the
 * shared message and log form when absent, and the setters, Send and logging depend on them. Each
 * public method catches its own exceptions, logs a line to the form's list box and returns the
 * exception message or an empty string. Display names, the subject and attachment names become
 * encoded words through base64Encode. Send and DisposeMail clear the shared message, so the next
 * mail needs a new instance.
 */
using System;

namespace MailMakerPop3
{
	/// <summary>
	/// smtpClient の概要の説明です。
	/// </summary>
	public class smtpClient
	{
		/// <summary>
		/// 初期化
		/// </summary>
		public smtpClient()
		{
			// The log form is made lazily and kept in GLOBAL, so every instance logs to the same
			// list box.
			if( GLOBAL.fm1 == null )
			{
				GLOBAL.fm1 = new FormX();
			}

			// sMsg is static: an instance made before Send or DisposeMail keeps adding to the same
			// message instead of starting a new one.
			if( sMsg == null )
			{
				sMsg = new smtpMessage();
				// ISO-2022-JP stays in use until setCharset changes it.
				sMsg.myEnc = System.Text.Encoding.GetEncoding( "iso-2022-jp" );
				ListBoxClear();
			}
		}

		/// <summary>
		/// Holds the message, credentials and encoding between calls; null after Send or
		/// DisposeMail until the next construction.
		/// </summary>
		static smtpMessage sMsg = null;

		/// <summary>
		/// メールメッセージ　メモリ領域解放
		/// </summary>
		/// <returns>エラーメッセージ</returns>
		public string DisposeMail()
		{
			// Messages from the three steps are joined with +=, so every failure is reported;
			// afterwards the setters return the NullReferenceException message until a new
			// instance is made.
			string errorMessage = string.Empty;

			try
			{
				sMsg.msg.Dispose();
			}
			catch( Exception Exc )
			{
				errorMessage += Exc.Message;
				toListBox( Exc.Message );
			}

			try
			{
				sMsg.msg = null;
			}
			catch( Exception Exc )
			{
				errorMessage += Exc.Message;
				toListBox( Exc.Message );
			}

			try
			{
				sMsg = null;
			}
			catch( Exception Exc )
			{
				errorMessage += Exc.Message;
				toListBox( Exc.Message );
			}

			return errorMessage;
		}

		/// <summary>
		/// 文字セット設定
		/// </summary>
		/// <param name="name">文字セット名</param>
		/// <returns>エラーメッセージ</returns>
		public string setCharset( string name )
		{
			string errorMessage = string.Empty;

			try
			{
				// On an unknown name this throws and the previous encoding stays; the new encoding
				// applies only to values set afterward, since earlier names and the subject are
				// already encoded.
				sMsg.myEnc = System.Text.Encoding.GetEncoding( name );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setCharset() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 差出人設定
		/// </summary>
		/// <param name="mAddress">メールアドレス</param>
		/// <param name="name">表示名</param>
		/// <returns>エラーメッセージ</returns>
		public string setFrom( string mAddress, string name )
		{
			string errorMessage = string.Empty;

			try
			{
				// An empty name gives an empty display name, because base64Encode returns empty
				// text unchanged.
				sMsg.msg.From = new System.Net.Mail.MailAddress( mAddress, base64Encode( name, sMsg.myEnc ) );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setFrom() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 返信先設定
		/// </summary>
		/// <param name="mAddress">メールアドレス</param>
		/// <param name="name">表示名</param>
		/// <returns>エラーメッセージ</returns>
		public string setReplyTo( string mAddress, string name )
		{
			string errorMessage = string.Empty;

			try
			{
				sMsg.msg.ReplyTo = new System.Net.Mail.MailAddress( mAddress, base64Encode( name, sMsg.myEnc ) );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setReplyTo() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 送信者設定
		/// </summary>
		/// <param name="mAddress">メールアドレス</param>
		/// <param name="name">表示名</param>
		/// <returns>エラーメッセージ</returns>
		public string setSender( string mAddress, string name )
		{
			string errorMessage = string.Empty;

			try
			{
				sMsg.msg.Sender = new System.Net.Mail.MailAddress( mAddress, base64Encode( name, sMsg.myEnc ) );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setSender() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 宛先追加
		/// </summary>
		/// <param name="mAddress">メールアドレス</param>
		/// <param name="name">表示名</param>
		/// <returns>エラーメッセージ</returns>
		public string setTo_Add( string mAddress, string name )
		{
			string errorMessage = string.Empty;

			try
			{
				// Each call adds one more recipient; repeated addresses are not checked here.
				sMsg.msg.To.Add( new System.Net.Mail.MailAddress( mAddress, base64Encode( name, sMsg.myEnc ) ) );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setTo_Add() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// CC追加
		/// </summary>
		/// <param name="mAddress">メールアドレス</param>
		/// <param name="name">表示名</param>
		/// <returns>エラーメッセージ</returns>
		public string setCC_Add( string mAddress, string name )
		{
			string errorMessage = string.Empty;

			try
			{
				sMsg.msg.CC.Add( new System.Net.Mail.MailAddress( mAddress, base64Encode( name, sMsg.myEnc ) ) );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setCC_Add() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// BCC追加
		/// </summary>
		/// <param name="mAddress">メールアドレス</param>
		/// <param name="name">表示名</param>
		/// <returns>エラーメッセージ</returns>
		public string setBcc_Add( string mAddress, string name )
		{
			string errorMessage = string.Empty;

			try
			{
				sMsg.msg.Bcc.Add( new System.Net.Mail.MailAddress( mAddress, base64Encode( name, sMsg.myEnc ) ) );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setBcc_Add() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 件名設定
		/// </summary>
		/// <param name="st">件名</param>
		/// <returns>エラーメッセージ</returns>
		public string setSubject( string st )
		{
			string errorMessage = string.Empty;

			try
			{
				sMsg.msg.Subject = base64Encode( st, sMsg.myEnc );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setSubject() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 本文追加
		/// </summary>
		/// <param name="MIME">本文の種類</param>
		/// <param name="st">本文</param>
		/// <returns>エラーメッセージ</returns>
		public string setBody_Add( string MIME, string st )
		{
			string errorMessage = string.Empty;

			try
			{
				string mediaType;
				// Matching ignores case and any other name falls back to text/plain; a null MIME
				// throws and is returned as the error.
				switch( MIME.ToLower() )
				{
					case "html":
						mediaType = System.Net.Mime.MediaTypeNames.Text.Html;
						break;
					case "plain":
						mediaType = System.Net.Mime.MediaTypeNames.Text.Plain;
						break;
					case "xml":
						mediaType = System.Net.Mime.MediaTypeNames.Text.Xml;
						break;
					case "richtext":
						mediaType = System.Net.Mime.MediaTypeNames.Text.RichText;
						break;
					default:
						mediaType = System.Net.Mime.MediaTypeNames.Text.Plain;
						break;
				}

				string body = st;
				System.Net.Mail.AlternateView view =
					System.Net.Mail.AlternateView.CreateAlternateViewFromString( body, sMsg.myEnc, mediaType );

				// ISO-2022-JP text consists of 7-bit bytes, so it goes out as 7bit; Shift_JIS and
				// every other charset go out as Base64.
				switch( sMsg.myEnc.WebName.ToLower() )
				{
					case "shift_jis":
						view.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
						break;
					case "iso-2022-jp":
						view.TransferEncoding = System.Net.Mime.TransferEncoding.SevenBit;
						break;
					default:
						view.TransferEncoding = System.Net.Mime.TransferEncoding.Base64;
						break;
				}

				// Each call adds another alternate view rather than replacing the body.
				sMsg.msg.AlternateViews.Add( view );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setBody_Add() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 添付ファイル追加
		/// </summary>
		/// <param name="st">ファイルパス</param>
		/// <returns>エラーメッセージ</returns>
		public string setAttachmentFile_Add( string st )
		{
			string errorMessage = string.Empty;

			try
			{
				System.Net.Mail.Attachment attachment = new System.Net.Mail.Attachment( st );
				// Right-to-left match of the characters after the last \ or /: "C:\mail\a.txt"
				// gives "a.txt", and a path with no separator gives the whole string.
				System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(
					@"(?<FileName>[^\\/]*)$",
					System.Text.RegularExpressions.RegexOptions.RightToLeft );
				System.Text.RegularExpressions.Match m = re.Match( st );
				// Name is cleared and the encoded file name set on the content type instead.
				attachment.Name = null;
				attachment.ContentType.Name = base64Encode( m.Groups[ "FileName" ].Value, sMsg.myEnc );
				sMsg.msg.Attachments.Add( attachment );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setAttachmentFile_Add() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 添付ファイル追加（バイト配列）
		/// </summary>
		/// <param name="clibuf">ファイル内容</param>
		/// <param name="filename">ファイル名</param>
		/// <returns>エラーメッセージ</returns>
		public string setAttachmentFile_Add2( byte[] clibuf, string filename )
		{
			string errorMessage = string.Empty;

			try
			{
				// The file name is passed without encoding, unlike setAttachmentFile_Add.
				sMsg.msg.Attachments.Add( new System.Net.Mail.Attachment( new System.IO.MemoryStream( clibuf ), filename ) );
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "setAttachmentFile_Add2() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// ユーザー認証情報
		/// </summary>
		/// <param name="un">ユーザー名</param>
		/// <param name="pw">パスワード</param>
		/// <returns>エラーメッセージ</returns>
		public string SMTPAuthentication( string un, string pw )
		{
			string errorMessage = string.Empty;

			try
			{
				// Only stored here; Send decides from these values whether to attach credentials.
				sMsg.username = un;
				sMsg.password = pw;
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			toListBox( "SMTPAuthentication() ... " + errorMessage );
			return errorMessage;
		}

		/// <summary>
		/// 送信処理
		/// </summary>
		/// <param name="Host">SMTPサーバー</param>
		/// <param name="Port">ポート番号</param>
		/// <param name="SSL">1の時SSLを使用</param>
		/// <param name="Timeout">タイムアウト（秒）</param>
		/// <returns>エラーメッセージ</returns>
		public string Send( string Host, int Port, int SSL, int Timeout )
		{
			string errorMessage = string.Empty;

			try
			{
				//SMTPクライアントを作成する
				System.Net.Mail.SmtpClient SMTPc = 
					new System.Net.Mail.SmtpClient();
				SMTPc.Host = Host;	
				SMTPc.Port = Port;

				#region SSL設定
				// Only the value 1 turns SSL on; any other value leaves the client default.
				if( SSL == 1 )
				{
					SMTPc.EnableSsl = true;
				}
				#endregion

				// Timeout is given in seconds and SmtpClient.Timeout takes milliseconds: 30
				// becomes 30000.
				SMTPc.Timeout = Timeout * 1000;

				#region ユーザー認証処理
				// Credentials are set unless both values are null or both are empty strings.
				if( sMsg.username != null || sMsg.password != null )
				{
					if( sMsg.username != string.Empty ||
						sMsg.password != string.Empty )
					{
						SMTPc.Credentials = 
							new System.Net.NetworkCredential
							( sMsg.username, sMsg.password ); 
					}
				}
				#endregion

				#region 送信メール作成・送信
				try
				{
					// The header is added to the shared message just before sending.
					sMsg.msg.Headers.Add( "X-Mailer", "LannenixSmtpUtility(2.0.0.1)" );	
					SMTPc.Send( sMsg.msg );
				}
				catch( Exception Exc )
				{
					// A send failure is caught here so it is logged and the message is still
					// released below.
					errorMessage = Exc.Message;
				}
				
				toListBox( "*** Send() ... " + errorMessage );

				#endregion
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
			}

			#region メールメッセージ　メモリ領域解放
			// Runs whether or not sending worked; each failure here replaces errorMessage, so a
			// release error is returned in place of a send error.
			try
			{
				sMsg.msg.Dispose();
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
				toListBox( Exc.Message );
			}

			try
			{
				sMsg.msg = null;
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
				toListBox( Exc.Message );
			}
			
			try
			{
				sMsg = null;
			}
			catch( Exception Exc )
			{
				errorMessage = Exc.Message;
				toListBox( Exc.Message );
			}      

			return errorMessage;
			#endregion
		}

		#region Encode処理 string base64Encode( string text, Encoding encoding )

		/// <summary>
		/// 文字をBASE64エンコードします
		/// </summary>
		/// <param name="text">文字列</param>
		/// <param name="encoding">エンコーディング</param>
		/// <returns>エンコード済み文字列</returns>
		private string base64Encode( string text, System.Text.Encoding encoding )
		{
			// Empty text gives an empty result instead of an encoded word with no content.
			if( text == string.Empty )
			{
				return string.Empty;
			}

			System.Text.Encoding byteEncoding;
			byteEncoding = encoding;

			//文字列をエンコードしてBase64にして返す
			string base64text = System.Convert.ToBase64String(
				byteEncoding.GetBytes( text ) );

			// Builds an RFC 2047 encoded word: "A" in UTF-8 is byte 0x41, Base64 "QQ==", giving
			// "=?utf-8?b?QQ==?=".
			return string.Format( "=?{0}?b?{1}?=", byteEncoding.WebName, base64text );
		}

		#endregion

		#region public int ListBoxClear()

		/// <summary>
		/// 初期化
		/// </summary>
		/// <returns>常に0</returns>
		public int ListBoxClear()
		{
			// Any failure is swallowed, so this always returns 0.
			try
			{
				if( GLOBAL.fm1 == null )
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

		#endregion

		/// <summary>
		/// Add message
		/// </summary>
		/// <param name="msg">メッセージ</param>
		private void toListBox( string msg )
		{
			// Relies on GLOBAL.fm1 being set, which the constructor ensures; selecting the last
			// item and refreshing shows the newest line at once.
			GLOBAL.fm1.listBox1.Items.Add( msg );
			GLOBAL.fm1.listBox1.SelectedIndex = GLOBAL.fm1.listBox1.Items.Count - 1;
			GLOBAL.fm1.Refresh();
		}
	}
}
