using System.Text;
using System.Windows.Forms;
namespace MailMakerPop3 {
	public class GLOBAL
	{
		public static string account;

		public static FormX fm1 = new FormX();

		public static PopClient popx;

		public static bool UserCancel = false;

		/// <summary>
		/// When true, the constructor wraps the socket in SslStream, and SendLine and the raw reads
		/// use that stream.
		/// </summary>
		public static bool SSLBoolean;

		public static string error;

		/// <summary>
		/// Prefix of a positive POP3 status line.
		/// </summary>
		public static string ETerminationOK = "+OK";

		public static FormMail fmail = new FormMail();

		public static string dirHost;

		public static string dirUser;

		public static string UIDL;

		public static string hostname;

		public static int port;

		public static int SSL;

		public static string username;

		public static string password;

		public static Encoding enc;
	}
}
