using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace MailMakerPop3
{
    public class HTTPactivation : Form
    {
        private IContainer components;

        private WebBrowser webBrowser1;

        public HTTPactivation()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Blocks the caller until the page loads, then returns the body's plain text rather than
        /// its HTML.
        /// </summary>
        public string activation(string url)
        {
            this.webBrowser1.Navigate(url);
            try
            {
                while (this.webBrowser1.IsBusy || this.webBrowser1.ReadyState != WebBrowserReadyState.Complete)
                {
                    // DoEvents pumps messages so the browser, loading on this thread, can reach
                    // Complete; otherwise the loop never ends.
                    System.Threading.Thread.Sleep(500);
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                _ = ex.Message;
            }
            string text = this.webBrowser1.Document.Url.ToString();
            string innerText = this.webBrowser1.Document.Body.InnerText;
            return innerText;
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
            this.webBrowser1 = new WebBrowser();
            base.SuspendLayout();
            this.webBrowser1.Dock = DockStyle.Fill;
            this.webBrowser1.Location = new Point(0, 0);
            this.webBrowser1.MinimumSize = new Size(20, 20);
            this.webBrowser1.Name = "webBrowser1";
            this.webBrowser1.ScrollBarsEnabled = false;
            this.webBrowser1.Size = new Size(292, 56);
            this.webBrowser1.TabIndex = 0;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(292, 56);
            base.Controls.Add(this.webBrowser1);
            base.Name = "HTTPactivation";
            this.Text = "HTTPactivation";
            base.TopMost = true;
            base.ResumeLayout(false);
        }
    }
}
