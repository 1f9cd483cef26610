using System.Collections.Generic;
using System;
using System.Drawing;
using System.Windows.Forms;
namespace MailMakerPop3
{
	public partial class FormX
	{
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
			this.listBox1 = new ListBox();
			this.button1 = new Button();
			this.label1 = new Label();
			this.progressBar1 = new ProgressBar();
			this.label2 = new Label();
			this.button3 = new Button();
			this.statusStrip1 = new StatusStrip();
			this.toolStripStatusLabel1 = new ToolStripStatusLabel();
			this.statusStrip1.SuspendLayout();
			base.SuspendLayout();
			this.listBox1.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.listBox1.BackColor = SystemColors.Control;
			this.listBox1.BorderStyle = BorderStyle.None;
			this.listBox1.FormattingEnabled = true;
			this.listBox1.ItemHeight = 12;
			this.listBox1.Location = new Point(0, 0);
			this.listBox1.Name = "listBox1";
			this.listBox1.Size = new Size(270, 60);
			this.listBox1.TabIndex = 0;
			this.button1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.button1.FlatStyle = FlatStyle.Popup;
			this.button1.Location = new Point(216, 76);
			this.button1.Name = "button1";
			this.button1.Size = new Size(49, 20);
			this.button1.TabIndex = 1;
			this.button1.Text = "CLOSE";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.button1_Click);
			this.label1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left);
			this.label1.AutoSize = true;
			this.label1.Location = new Point(1, 62);
			this.label1.Name = "label1";
			this.label1.Size = new Size(27, 12);
			this.label1.TabIndex = 2;
			this.label1.Text = "byte";
			this.label1.TextAlign = ContentAlignment.TopRight;
			this.progressBar1.Anchor = (AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.progressBar1.Location = new Point(3, 76);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new Size(151, 19);
			this.progressBar1.Step = 100;
			this.progressBar1.Style = ProgressBarStyle.Continuous;
			this.progressBar1.TabIndex = 3;
			this.label2.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.label2.AutoSize = true;
			this.label2.Location = new Point(123, 62);
			this.label2.Name = "label2";
			this.label2.Size = new Size(27, 12);
			this.label2.TabIndex = 4;
			this.label2.Text = "byte";
			this.label2.TextAlign = ContentAlignment.TopRight;
			this.button3.Anchor = (AnchorStyles.Bottom | AnchorStyles.Right);
			this.button3.FlatStyle = FlatStyle.Popup;
			this.button3.Location = new Point(161, 76);
			this.button3.Name = "button3";
			this.button3.Size = new Size(49, 20);
			this.button3.TabIndex = 5;
			this.button3.Text = "RUN";
			this.button3.UseVisualStyleBackColor = true;
			this.button3.Click += new EventHandler(this.button3_Click);
			this.statusStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.toolStripStatusLabel1
			});
			this.statusStrip1.Location = new Point(0, 98);
			this.statusStrip1.Name = "statusStrip1";
			this.statusStrip1.Size = new Size(270, 22);
			this.statusStrip1.TabIndex = 6;
			this.statusStrip1.Text = "statusStrip1";
			this.toolStripStatusLabel1.ForeColor = SystemColors.ControlDark;
			this.toolStripStatusLabel1.Name = "toolStripStatusLabel1";
			this.toolStripStatusLabel1.Size = new Size(224, 17);
			this.toolStripStatusLabel1.Spring = true;
			this.toolStripStatusLabel1.Text = "eMail";
			this.toolStripStatusLabel1.TextAlign = ContentAlignment.MiddleLeft;
			base.AutoScaleDimensions = new SizeF(6f, 12f);
			base.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Control;
			this.ClientSize = new Size(270, 120);
			this.ControlBox = false;
			base.Controls.Add(this.progressBar1);
			base.Controls.Add(this.statusStrip1);
			base.Controls.Add(this.button3);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.listBox1);
			this.MinimumSize = new Size(278, 154);
			base.Name = "FormX";
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.Manual;
			this.Text = "MailMaker";
			base.TopMost = true;
			base.Load += new EventHandler(this.FormX_Load);
			this.VisibleChanged += new EventHandler(this.FormX_VisibleChanged);
			base.FormClosing += new FormClosingEventHandler(this.FormX_FormClosing);
			this.statusStrip1.ResumeLayout(false);
			this.statusStrip1.PerformLayout();
			base.ResumeLayout(false);
			base.PerformLayout();
		}

		private void FormX_FormClosing(object sender, FormClosingEventArgs e)
		{
			for (int i = 1000; i >= 0; i--)
			{
				base.Opacity = i / 100.0;
			}
		}

		private void FormX_Load(object sender, EventArgs e)
		{
			base.StartPosition = FormStartPosition.Manual;
			base.DesktopLocation = new Point(0, 0);
			this.toolStripStatusLabel1.Text = GLOBAL.account;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			base.Hide();
		}

		private void button3_Click(object sender, EventArgs e)
		{
			GLOBAL.UserCancel = true;
		}

		private void FormX_VisibleChanged(object sender, EventArgs e)
		{
			this.toolStripStatusLabel1.Text = GLOBAL.account;
		}
	}
}
