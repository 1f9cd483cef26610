using System.ComponentModel;
using System.Windows.Forms;

namespace MailMakerPop3
{
	public partial class FormX : Form
	{
		public FormX()
		{
			this.InitializeComponent();
		}

		private IContainer components;

		/// <summary>
		/// Public fields let other classes update these controls directly, which must happen on the
		/// UI thread.
		/// </summary>
		public ListBox listBox1;

		private Button button1;

		public Label label1;

		public ProgressBar progressBar1;

		public Label label2;

		private Button button3;

		private StatusStrip statusStrip1;

		public ToolStripStatusLabel toolStripStatusLabel1;
	}
}
