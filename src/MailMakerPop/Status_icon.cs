/*
 * Runs a tray form that receives and sends small XML messages over UDP. UDP_Host_Start2 picks the
 * first free port of three fixed ports and starts ThreadProc on its own thread. ThreadProc decodes
 * each datagram with XmlMessageCodec into an SM_MSG, shows the sender and parameter, and sends
 * every UI change to the form's thread with BeginInvoke. A message whose three fields are all "0"
 * ends the loop. A remote message carrying the key while the activation flag is set clears that
 * flag, ends the loop and shows a notice. UDP_Fire sends one message, UDP_Fire2 broadcasts to all
 * three ports, and UDP_Host_Stop sends the stop message locally and closes the static socket that
 * ThreadProc also uses.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.Windows.Forms;
using System.Drawing;
using System.Threading;
using System.IO;
using System.Net.Sockets;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime;
using System.Runtime.InteropServices;
using System.ComponentModel;

namespace MailMakerPop
{
    public class Status_icon : System.Windows.Forms.Form
    {

        /// <summary>
        /// Lets the listener thread pass a bool to UI methods through BeginInvoke.
        /// </summary>
        private delegate void SetBoolCallback([MarshalAs(UnmanagedType.U1)] bool b);

        private System.Windows.Forms.NotifyIcon notifyIcon1;
        private System.Windows.Forms.TextBox SourceTB;
        private System.Windows.Forms.TextBox textBox1;
        private System.ComponentModel.IContainer components;

        //Form は dispose をオーバーライドしてコンポーネント一覧を消去します。
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Same disposal pattern as the designer: components first, base disposal guaranteed by
            // the finally.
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


        public Status_icon()
        {
            bool f = false;
            try
            {
                this.InitializeComponent();
                // Creating the handle now lets BeginInvoke from the listener thread work even
                // while the form has never been shown.
                this.CreateHandle();
                f = true;
            }
            finally
            {
                if (!f)
                {
                    // A failed construction disposes the partly built form before the exception
                    // propagates.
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
            System.ComponentModel.ComponentResourceManager rx = new System.ComponentModel.ComponentResourceManager(typeof(Status_icon));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.SourceTB = new System.Windows.Forms.TextBox();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            this.notifyIcon1.Icon = ((System.Drawing.Icon)rx.GetObject("notifyIcon1.Icon"));
            this.notifyIcon1.Text = "MailMakerPop+";
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon1_MouseDoubleClick);
            this.SourceTB.Location = new System.Drawing.Point(3, 240);
            this.SourceTB.Name = "SourceTB";
            this.SourceTB.ReadOnly = true;
            this.SourceTB.Size = new System.Drawing.Size(279, 19);
            this.SourceTB.TabIndex = 0;
            this.textBox1.Location = new System.Drawing.Point(3, 2);
            this.textBox1.Multiline = true;
            this.textBox1.Name = "textBox1";
            this.textBox1.ReadOnly = true;
            this.textBox1.Size = new System.Drawing.Size(279, 232);
            this.textBox1.TabIndex = 1;

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.SourceTB);
            this.Icon = ((System.Drawing.Icon)rx.GetObject("$this.Icon"));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(300, 300);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(300, 300);
            this.Name = "Status_icon";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "MailMakerPop+";
            this.TopMost = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Status_icon_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void Status_icon_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
        {
            //閉じるボタンで非表示
            this.notifyIcon1.Visible = false;
        }
        private void 終了ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.notifyIcon1.Visible = false;
        }

        /// <summary>
        /// Port chosen by UDP_Host_Start2 and read by UDP_Host_Stop to address the stop message; it
        /// stays 0 until a listener is started there.
        /// </summary>
        private static int UDP_HOST_Port = new int();
        /// <summary>
        /// Shared by the listener thread and UDP_Host_Stop; closing it from outside makes the
        /// blocked Receive throw and ends ThreadProc.
        /// </summary>
        private static UdpClient udp;


        private void ThreadProc(object obj)
        {
            SM_MSG msg;
            Status_icon.SetTextCallback d;
            Status_icon.SetBoolCallback c;
            int i;
            bool isMobile_compl;
            string loopIP;
            System.Net.IPAddress[] adrsList;
            int result_1;
            int result_2;
            bool MailMakerPopIsRunning_1;
            // activation keeps its state in static fields, so this new instance sees the same flag
            // as the rest of the program.
            activation a = new activation();
            Param prm = obj as Param;
            int num = prm.localPort;
            string _key = prm._key;
            byte[] srcBytes;

            System.Text.Encoding enc = System.Text.Encoding.UTF8;

            try
            {
                // If the port cannot be bound, the thread ends before touching the tray icon.
                udp = new UdpClient(num);
            }
            catch (System.Exception ex)
            {
                return;
            }



            MailMakerPopIsRunning_1 = false;
            // Only for this one key value is the activation flag read; any other key, including
            // null from UDP_Host_Start, leaves the tray icon hidden.
            if (_key == "gallara")
            {
                MailMakerPopIsRunning_1 = a.Get();
            }



            c = new SetBoolCallback(Set_notifyIcon_Bool);
            // The tray icon's visibility mirrors the activation flag read above.
            this.BeginInvoke(c, MailMakerPopIsRunning_1);

            srcBytes = new byte[0];


            XmlMessageCodec xx = new XmlMessageCodec();

            d = new SetTextCallback(Balloon);

            this.BeginInvoke(d, "UDP Host Start Port:" + num.ToString());
            // Local addresses are resolved once here, so address changes after start are not seen
            // by the sender test below.
            IPHostEntry hostEntry = Dns.GetHostEntry(Dns.GetHostName());

            // result_2 counts passes and the loop runs while it is below result_1; setting
            // result_1 to 0 ends the loop after the current pass, since 2 < 0 and every later
            // count fail the test.
            result_1 = 99999;
            result_2 = 1;
            while (result_2 < result_1)
            {
                IPEndPoint remoteEP = null;
                try
                {
                    // Blocks until a datagram arrives; any error, such as the socket being closed
                    // by UDP_Host_Stop, returns at once and skips the closing steps after the
                    // loop.
                    srcBytes = udp.Receive(ref remoteEP);

                }
                catch (System.Exception ex)
                {
                    return;
                }

                loopIP = remoteEP.Address.ToString();

                isMobile_compl = true;

                //指定したホスト名のIPアドレス情報を取得
                adrsList = hostEntry.AddressList;
                for (i = 0; i <= adrsList.Length - 1; i++)
                {
                    if (string.Compare(loopIP, adrsList[i].ToString(), true) == 0)
                    {
                        isMobile_compl = false;
                        break;
                    }
                }

                if (string.Compare(loopIP, "127.0.0.1", true) == 0)
                {
                    isMobile_compl = false;
                }

                d = new SetTextCallback(SetText_SourceTB);
                this.BeginInvoke(d, loopIP);

                // Decoded as UTF-8 to match UDP_Fire; text that is not a valid SM_MSG yields a
                // message whose fields are all null.
                string str = enc.GetString(srcBytes);

                msg = xx.DeserializeMessage(str);
                string _t = msg.parameter;

                // On the listener thread InvokeRequired is true, so the text is normally set
                // through BeginInvoke.
                if (textBox1.InvokeRequired)
                {
                    d = new SetTextCallback(SetText);
                    this.BeginInvoke(d, _t);
                }
                else
                {
                    textBox1.Text = _t;
                }
                // The stop message is accepted from any sender, local or remote; null fields never
                // equal "0".
                if (msg.File_Name == "0" & msg.Script_Name == "0" & msg.parameter == "0")
                {
                    result_1 = 0;

                    try
                    {
                        // The socket is closed here and again after the loop; the empty catch
                        // blocks absorb the repeated close.
                        udp.Close();
                    }
                    catch (System.Exception ex)
                    {

                    }
                }
                // Only remote senders whose message has "0" for both names and a non-empty
                // parameter are checked against the key.
                if (isMobile_compl == true & msg.File_Name == "0" & msg.Script_Name == "0" & msg.parameter != "")
                {
                    try
                    {
                        // A matching key from another machine while the flag is set turns the flag
                        // off for the whole process and ends listening.
                        if (msg.parameter == _key && a.Get())
                        {
                            a.Set(false);
                            result_1 = 0;
                            try
                            {
                                udp.Close();
                            }
                            catch (System.Exception ex)
                            {

                            }
                            string strmsg = "Serial Key : " + msg.parameter + System.Environment.NewLine + "IPアドレス : " + loopIP + "で" + System.Environment.NewLine + "同一Serial Keyが使用されました。" + System.Environment.NewLine + "MailMakerPop+の基本機能が停止しました。";
                            if (textBox1.InvokeRequired)
                            {
                                d = new SetTextCallback(SetText);
                                this.BeginInvoke(d, strmsg);
                            }
                            else
                            {
                                textBox1.Text = strmsg;
                            }

                            // Shows the form in normal state so the notice in textBox1 is seen.
                            c = new SetBoolCallback(ShowMe);
                            this.BeginInvoke(c, true);
                        }
                    }
                    catch (System.Exception ex)
                    {

                    }
                }
                // One pause of a second follows each datagram; later datagrams wait in the socket
                // until the next Receive.
                Thread.Sleep(1000);
                result_2 = result_2 + 1;
            }
            try
            {
                udp.Close();
            }
            catch (System.Exception ex)
            {

            }

            // Reached only when the loop ends by a stop or key message, which hides the tray icon.
            c = new SetBoolCallback(Set_notifyIcon_Bool);
            this.BeginInvoke(c, false);
        }

        private void SetText(string text)
        {
            this.textBox1.Text = text;
        }

        private void SetText_SourceTB(string text)
        {
            this.SourceTB.Text = text;
        }


        private void Balloon(string str)
        {

            this.notifyIcon1.Text = str;
            this.notifyIcon1.BalloonTipText = str;
            this.notifyIcon1.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            // The balloon is shown for 10000 ms with the same text as the tooltip.
            this.notifyIcon1.ShowBalloonTip(10000);

        }

        public void Set_notifyIcon_Bool([MarshalAs(UnmanagedType.U1)] bool b)
        {
            this.notifyIcon1.Visible = b;
        }

        private void ShowMe([MarshalAs(UnmanagedType.U1)] bool b)
        {
            //注意！！UIから外で呼ばない
            this.Visible = b;
            // Restoring the window state is needed because the form was created minimized.
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }


        //UDP パラレル処理

        public void UDP_Host_Start(int Port)
        {

            // Starts a listener without a key and without checking the port or recording it in
            // UDP_HOST_Port.
            Thread myThread = new Thread(new ParameterizedThreadStart(ThreadProc));
            Param p = new Param();
            p.localPort = Port;
            myThread.Start(p);
        }

        public void UDP_Host_Start2(string key)
        {
            // Tries 51623, 51723 and 51823 in order; for example, if 51623 is busy and 51723 is
            // free, the listener runs on 51723, and if all three are busy nothing starts.
            Thread.Sleep(500);
            int UDP_PORT = 51623;
            string isBusy;
            isBusy = CheckActiveUdpListeners(51623);
            if (isBusy == "1")
            {
                UDP_PORT = 51723;
                isBusy = CheckActiveUdpListeners(UDP_PORT);
            }
            if (isBusy == "1")
            {
                UDP_PORT = 51823;
                isBusy = CheckActiveUdpListeners(UDP_PORT);
            }
            //UDP_PORTの取得をstatus_iconにゆだねる
            if (!(isBusy == "1"))
            {
                UDP_HOST_Port = UDP_PORT;

                // CheckActiveUdpListeners returns only "0" or "1", so this test holds whenever the
                // outer one does.
                if (isBusy == "0")
                {
                    Thread myThread = new Thread(new ParameterizedThreadStart(ThreadProc));
                    Param p = new Param();
                    p.localPort = UDP_PORT;
                    p._key = key;
                    myThread.Name = "MailMakerPopUDP";
                    myThread.Start(p);
                }
            }
        }

        /// <summary>
        /// Returns the first of 51046, 51146 and 51246 with no active listener, or 65535 when all
        /// three are busy.
        /// </summary>
        private int GetFreePortA()
        {
            string isBusy;
            const int LOCAL_PORT = 51046;
            int k = LOCAL_PORT;
            isBusy = CheckActiveUdpListeners(LOCAL_PORT);
            if (isBusy == "1")
            {
                k = 51146;
                isBusy = CheckActiveUdpListeners(51146);
            }
            if (isBusy == "1")
            {
                k = 51246;
                isBusy = CheckActiveUdpListeners(51246);
            }
            if (isBusy == "1")
            {
                k = 65535;
            }
            else
            {
                return k;
            }

            return k;
        }

        public void UDP_Host_Stop()
        {
            string regVal;
            int UDP_PORT;
            string isBusy;
            string ret;
            ret = "0";
            isBusy = "";
            try
            {
                // The all-"0" message to the listener's port on loopback makes ThreadProc leave
                // its loop through its stop branch.
                UDP_PORT = UDP_HOST_Port;
                isBusy = CheckActiveUdpListeners(UDP_PORT);
                if (isBusy == "1")
                {
                    regVal = "0";
                    ret = UDP_Fire("127.0.0.1", UDP_PORT, GetFreePortA(), regVal, regVal, regVal);
                }

                {

                    try
                    {
                        // Also closes the shared socket directly, even if the port was not busy; a
                        // null or closed socket is absorbed by the empty catch.
                        udp.Close();
                    }
                    catch (System.Exception ex1)
                    {

                    }
                }

            }
            catch (System.Exception ex)
            {

            }
            Thread.Sleep(500);
        }

        /// <summary>
        /// Binds a socket to localPort only for this send; returns "0" on success or the
        /// exception's message, for example when localPort is already in use.
        /// </summary>
        public string UDP_Fire(string remoteHost, int remotePort, int localPort, string File_Name, string Script_Name, string parameter)
        {
            byte[] dgram_Renamed;
            string eStr;
            string result = "0";
            UdpClient udp = null;

            try
            {
                udp = new UdpClient(localPort);
                XmlMessageCodec xxx = new XmlMessageCodec();
                eStr = xxx._write(File_Name, Script_Name, parameter);
                xxx.DeserializeMessage(eStr);


                System.Text.Encoding enc = System.Text.Encoding.UTF8;

                dgram_Renamed = new byte[0];
                // The XML text goes out as UTF-8 bytes, the encoding ThreadProc uses to decode it.
                dgram_Renamed = (byte[])(enc.GetBytes(eStr));

                udp.Send(dgram_Renamed, dgram_Renamed.Length, remoteHost, remotePort);

                udp.Close();
            }

            catch (System.Exception ex)
            {
                result = ex.Message;
                if (udp != null)
                {
                    udp.Close();
                }
            }

            return result;
        }

        /// <summary>
        /// Chooses a local port like GetFreePortA, but returns "0" when all three are busy. It then
        /// broadcasts the parameter with both names "0", the shape ThreadProc tests against its
        /// key, to each of the three listener ports. Only the last send's result is returned.
        /// </summary>
        public string UDP_Fire2(string regVal)
        {
            int LOCAL_PORT;
            string isBusy;
            string ret;
            ret = "0";
            LOCAL_PORT = 51046;
            isBusy = CheckActiveUdpListeners(LOCAL_PORT);
            if (isBusy == "1")
            {
                LOCAL_PORT = 51146;
                isBusy = CheckActiveUdpListeners(LOCAL_PORT);
            }
            if (isBusy == "1")
            {
                LOCAL_PORT = 51246;
                isBusy = CheckActiveUdpListeners(LOCAL_PORT);
            }

            if (isBusy == "1")
            {
                return "0";
            }

            try
            {
                string remoteHost;
                //ブロードキャスト対応
                remoteHost = "255.255.255.255";
                int UDP_PORT;

                string File_Name;
                string Script_Name;

                File_Name = "0";
                Script_Name = File_Name;

                UDP_PORT = 51623;
                ret = UDP_Fire(remoteHost, UDP_PORT, LOCAL_PORT, File_Name, Script_Name, regVal);

                UDP_PORT = 51723;
                ret = UDP_Fire(remoteHost, UDP_PORT, LOCAL_PORT, File_Name, Script_Name, regVal);

                UDP_PORT = 51823;
                ret = UDP_Fire(remoteHost, UDP_PORT, LOCAL_PORT, File_Name, Script_Name, regVal);
            }
            catch (System.Exception ex)
            {
                ret = "ERROR:" + ex.Message.ToString();
            }
            return ret;

        }

        /// <summary>
        /// Returns "1" if any active UDP listener on any local address uses the port, otherwise
        /// "0".
        /// </summary>
        public string CheckActiveUdpListeners(int Port)
        {
            string ret = "0";
            System.Collections.IEnumerator r18;
            IPEndPoint p18;
            r18 = System.Net.NetworkInformation.IPGlobalProperties.GetIPGlobalProperties().GetActiveUdpListeners().GetEnumerator();
            // Testing MoveNext before the do loop makes an empty listener list fall through to
            // "0".
            if ((r18.MoveNext()))
            {
                do
                {
                    p18 = (IPEndPoint)r18.Current;
                    if ((Port == p18.Port))
                    {
                        return "1";
                    }
                } while ((r18.MoveNext()));
            }
            return ret;
        }

        private void Status_icon_FormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            // The close button hides and minimizes the form instead of destroying it, so the tray
            // icon and the listener's BeginInvoke calls keep a live form.
            e.Cancel = true;
            this.Visible = false;
            this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
        }

        private void notifyIcon1_DoubleClick(object sender, EventArgs e)
        {
            this.Visible = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;

        }

        private void notifyIcon1_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            this.Visible = true;
            this.WindowState = System.Windows.Forms.FormWindowState.Normal;
        }
        private delegate void SetTextCallback(string text);

    }

    /// <summary>
    /// Carries the port and key to ThreadProc through its single object parameter.
    /// </summary>
    public class Param
    {
        public int localPort;
        public string _key;
    }
}

/// <summary>
/// Holds the file path read by XmlMessageCodec._read_clpath.
/// </summary>
public class ClipboardPathStore
{
    public static string clpath;

}


/// <summary>
/// Converts SM_MSG to and from XML text with XmlSerializer, using UTF-8 throughout.
/// </summary>
public class XmlMessageCodec
{
    public string _write(string File_Name, string Script_Name, string parameter)
    {
        SM_MSG ret = new SM_MSG();
        ret.File_Name = File_Name;
        ret.Script_Name = Script_Name;
        ret.parameter = parameter;


        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(ret.GetType());
        MemoryStream ms = new MemoryStream();
        StreamWriter sw;

        // The reader's byte-order-mark detection drops the mark written by the UTF-8 writer, so
        // the returned text starts at the XML itself.
        StreamReader sr = new StreamReader(ms);

        sw = new StreamWriter(ms, System.Text.Encoding.GetEncoding("UTF-8"));

        //オブジェクトのシリアル化
        serializer.Serialize(sw, ret);

        //ストリームの先頭へシーク
        ms.Position = 0;

        string retString;
        //内容の読み込み
        retString = sr.ReadToEnd();

        ms.Close();
        return retString;
    }

    /// <summary>
    /// Encodes the text to UTF-8 bytes and deserializes them; invalid XML yields a new SM_MSG with
    /// null fields, while a null argument throws from GetBytes before the try.
    /// </summary>
    public SM_MSG DeserializeMessage(string xml)
    {
        //エンコードは系によってさまざまなので utf-8 を指定
        MemoryStream ms;
        SM_MSG ret = new SM_MSG();


        System.Text.Encoding enc = System.Text.Encoding.UTF8;

        byte[] src6 = enc.GetBytes(xml);
        ms = new MemoryStream();
        ms.Write(src6, 0, src6.Length);
        ms.Seek(0, SeekOrigin.Begin);

        System.IO.TextReader sr;

        sr = new System.IO.StreamReader(ms, System.Text.Encoding.UTF8);

        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(ret.GetType());

        try
        {
            ret = (SM_MSG)serializer.Deserialize(sr);
        }
        catch (System.Exception ex)
        {

        }
        ms.Close();
        sr.Close();

        return ret;
    }
    /// <summary>
    /// Deserializes an SM_MSG from the file at ClipboardPathStore.clpath; a missing or unreadable
    /// file yields an SM_MSG with null fields.
    /// </summary>
    public SM_MSG _read_clpath()
    {
        //エンコードは系によってさまざまなので utf-8 を指定
        SM_MSG ret = new SM_MSG();
        System.IO.FileStream fs = default(System.IO.FileStream);


        string filePathAndName = ClipboardPathStore.clpath;

        System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(ret.GetType());

        try
        {
            fs = new System.IO.FileStream(filePathAndName, System.IO.FileMode.Open);

            ret = (SM_MSG)serializer.Deserialize(fs);
            fs.Close();
        }
        catch (System.Exception ex)
        {
            if (fs != null)
            {
                fs.Close();
            }
        }



        return ret;
    }
}

/// <summary>
/// XmlSerializer writes each public field as a child element, and the codec and the UDP code
/// compare these fields as text.
/// </summary>
public class SM_MSG
{
    public string File_Name;
    public string Script_Name;
    public string parameter;
}
