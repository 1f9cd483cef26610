using System.Text;
using System.Net.Mail;

namespace MailMakerPop3
{
	/// <summary>
	/// メールメッセージクラスです
	/// </summary>
	public class smtpMessage
	{
		/// <summary>
		/// メール生成
		/// </summary>
		public MailMessage msg = new MailMessage();

		/// <summary>
		/// ユーザー名
		/// </summary>
		public string username;
				
		/// <summary>
		/// パスワード
		/// </summary>
		public string password;

		/// <summary>
		/// エンコーディング
		/// </summary>
		public Encoding myEnc;
	}

	/// <summary>
	/// エンコードクラスです
	/// </summary>
	public class smtpEnc
	{
		/// <summary>
		/// constructor
		/// </summary>
		public smtpEnc()
		{
		}
	}
}
