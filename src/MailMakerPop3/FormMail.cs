using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailMakerPop3
{
	public class FormMail : Form
	{
		public FormMail()
		{
			this.InitializeComponent();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.listView1 = new ListView();
			this.ContentTypeX = new ColumnHeader();
			this.charsetHeader = new ColumnHeader();
			this.ContentTransferEncoding2 = new ColumnHeader();
			this.header2 = new ColumnHeader();
			this.body2 = new ColumnHeader();
			base.SuspendLayout();
			this.listView1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.listView1.Columns.AddRange(new ColumnHeader[]
			{
				this.ContentTypeX,
				this.charsetHeader,
				this.ContentTransferEncoding2,
				this.header2,
				this.body2
			});
			this.listView1.Location = new Point(0, 0);
			this.listView1.Name = "listView1";
			this.listView1.Size = new Size(836, 157);
			this.listView1.TabIndex = 3;
			this.listView1.UseCompatibleStateImageBehavior = false;
			this.listView1.View = View.Details;
			this.ContentTypeX.Text = "ContentType";
			this.ContentTypeX.Width = 87;
			this.charsetHeader.Text = "Charset";
			this.ContentTransferEncoding2.Text = "ContentTransferEncoding";
			this.ContentTransferEncoding2.Width = 154;
			this.header2.Text = "header2";
			this.header2.Width = 102;
			this.body2.Text = "body2";
			this.body2.Width = 398;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(833, 155);
			base.Controls.Add(this.listView1);
			base.Name = "FormMail";
			this.Text = "FormMail";
			base.ResumeLayout(false);
		}

		private IContainer components;

		/// <summary>
		/// Subitems of each row map to the columns in AddRange order: ContentType, Charset,
		/// ContentTransferEncoding, header2, body2.
		/// </summary>
		public ListView listView1;

		public ColumnHeader header2;

		public ColumnHeader body2;

		public ColumnHeader ContentTypeX;

		private ColumnHeader charsetHeader;

		public ColumnHeader ContentTransferEncoding2;
	}
}
