/*
 * Gets the current time from NTP servers and returns it as a DateTime. Get_TimeStamp tries three
 * servers in turn through Fire_NTP. Fire_NTP clears the static Result, runs ThreadProc on a worker
 * thread and pumps UI messages while it polls that thread for about 12 seconds. ThreadProc sends
 * one SNTP request and decodes the whole seconds of the reply. It then writes the local time as
 * text into Result, so an empty Result after a call means that server gave no answer. The form
 * itself is only a fixed-size host with no controls.
 */
using System;
using System.Drawing;
using System.Threading;

using System.Windows.Forms;
using System.Runtime;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace MailMakerPop
{
    partial class NtpTimeForm : System.Windows.Forms.Form
    {
        private System.ComponentModel.Container components;

        //Form は dispose をオーバーライドしてコンポーネント一覧を消去します。
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // When disposing, the designer container is released first; the finally makes base
            // disposal run even if that throws.
            if (disposing == true)
            {
                try
                {
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        public NtpTimeForm()
        {
            bool f = false;
            try
            {
                this.InitializeComponent();
                f = true;
            }
            finally
            {
                // If InitializeComponent throws, the half-built form is disposed before the
                // exception leaves the constructor.
                if (!f)
                {
                    this.Dispose(true);
                }
            }
        }

        //NOTE: 以下のプロシージャは Windows フォーム デザイナで必要です。
        //Windows フォーム デザイナを使って変更してください。
        //コード エディタを使って変更しないでください。
        private void DisposeComponents()
        {
            {
                var withBlock = this.components;
                if (withBlock != null)
                {
                    withBlock.Dispose();
                }
            }
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.Size = new System.Drawing.Size(300, 300);
            this.Text = "ntp";
            this.Padding = new System.Windows.Forms.Padding(0);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

        }

    }//class


    public partial class NtpTimeForm : System.Windows.Forms.Form
    {

        void SetText(string text)
        {
            Result = text;
        }

        /// <summary>
        /// Static, so every NtpTimeForm shares it; the empty string means no answer has arrived.
        /// </summary>
        public static string Result = "";

        public string Get_Result()
        {
            return Result;
        }

        public System.ValueType Get_TimeStamp()
        {
            // This fixed fallback is returned when none of the three servers answers.
            System.ValueType TimeStamp = System.DateTime.Parse("2222/03/04 03:00:00");
            Fire_NTP("ntp.jst.mfeed.ad.jp");
            // Fire_NTP empties Result before each try, so this test sees only the outcome of the
            // server just asked.
            if (NtpTimeForm.Result == "")
            {
                Fire_NTP("time.apple.com");
            }
            if (NtpTimeForm.Result == "")
            {
                Fire_NTP("time.windows.com");
            }
            if (NtpTimeForm.Result != "")
            {
                // Parses the "yyyy/MM/dd HH:mm:ss" local-time text that ThreadProc wrote.
                TimeStamp = System.DateTime.Parse(NtpTimeForm.Result);
            }

            return TimeStamp;
        }

        public void Fire_NTP(string ServerName)
        {
            NtpTimeForm.Result = "";
            Thread myThread = new Thread(new ParameterizedThreadStart(ThreadProc));
            Param2 param = new Param2();
            param.serverName = ServerName;
            myThread.Start(param);

            // Polls up to 120 rounds of 100 ms, about 12 seconds, comparing the thread state's
            // text to "Stopped"; DoEvents keeps the UI responsive meanwhile.
            int k = 0;
            string th = myThread.ThreadState.ToString();
            if (th != "Stopped")
            {
                while (k < 120)
                {
                    System.Windows.Forms.Application.DoEvents();
                    th = myThread.ThreadState.ToString();
                    Thread.Sleep(100);
                    k = k + 1;
                    if (th == "Stopped")
                    {
                        break;
                    }
                }
            }
            System.Windows.Forms.Application.DoEvents();
            // The worker is aborted whether or not it has finished.
            myThread.Abort();
        }

        private void ThreadProc(object obj)
        {
            Param2 prm = obj as Param2;
            System.Net.Sockets.UdpClient udp = null;
            try
            {
                //SNTP クライアント要求 (LI = 0, VN = 3, Mode = 3)
                byte[] ntpData = new byte[48];
                // The remaining 47 bytes of the request stay zero.
                ntpData[0] = 0x1B;
                udp = new System.Net.Sockets.UdpClient();
                // Receive gives up after 10 seconds, inside Fire_NTP's 12-second wait, so a silent
                // server ends in the catch with Result still empty.
                udp.Client.ReceiveTimeout = 10000;
                udp.Connect(prm.serverName, 123);
                udp.Send(ntpData, ntpData.Length);
                System.Net.IPEndPoint remoteEP = null;
                ntpData = udp.Receive(ref remoteEP);
                udp.Close();

                //送信タイムスタンプ (40 バイト目から、1900/01/01 からの秒)
                ulong seconds = (ulong)ntpData[40] << 24 | (ulong)ntpData[41] << 16 | (ulong)ntpData[42] << 8 | ntpData[43];
                // Bytes 40 to 43 are read big-endian as whole seconds, and the fraction bytes are
                // ignored; for example, bytes E0 00 00 00 give 224 × 16777216 = 3758096384 seconds
                // added to the UTC base.
                System.DateTime t = new System.DateTime(1900, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(seconds);
                // Converts to the machine's time zone before formatting, so Get_TimeStamp parses a
                // local time.
                SetText(t.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"));
            }
            catch (System.Exception ex)
            {
                // Any failure only closes the socket, leaving Result empty so the caller tries the
                // next server.
                if (udp != null)
                {
                    udp.Close();
                }
            }
        }
    }


    /// <summary>
    /// Carries the server name to ThreadProc, since a ParameterizedThreadStart takes a single
    /// object.
    /// </summary>
    public class Param2
    {
        public string serverName;
    }
}
