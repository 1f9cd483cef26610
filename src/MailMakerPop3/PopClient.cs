/*
 * Runs a POP3 client session over one TcpClient, wrapped in an SslStream when GLOBAL.SSLBoolean is
 * set, and reports progress and errors through controls on GLOBAL.fm1. The constructor connects
 * and checks the greeting, Login sends USER and PASS, and the list, stat and UIDL methods send one
 * command and parse its reply. The message retrievals send RETR and read until the terminating dot
 * line, either line by line through the shared _reader or as raw chunks straight from the stream.
 * The SSL flag is read again on every call, so it must keep the value it had when the connection
 * was built. HandleError copies each reported line into GLOBAL.error and the form's list box.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Collections;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Windows.Forms;
using System.Security.Cryptography;

namespace MailMakerPop3
{
    /// <summary>
    /// Owns the connection objects for one POP3 session; Dispose and Close both release them and
    /// set the fields to null.
    /// </summary>
    public class PopClient : IDisposable
    {
        /// <summary>
        /// Set only when GLOBAL.SSLBoolean was true at construction; it stays null on plain
        /// connections.
        /// </summary>
        private SslStream _SSLstream;
        private TcpClient _tcpClient;
        /// <summary>
        /// Line reader used by the command methods; it wraps either _SSLstream or the raw network
        /// stream and decodes with GLOBAL.enc until ChangeReaderEncoding replaces it.
        /// </summary>
        private StreamReader _reader;
        /// <summary>
        /// Connects, runs the TLS handshake with hostname as the target host, then reads the
        /// greeting. A non-+OK greeting and any socket or authentication exception are caught here
        /// and handed to HandleError instead of reaching the caller, so callers must check
        /// GLOBAL.error or the list box to learn that the connection failed.
        /// </summary>
        public PopClient(string hostname, int port)
        {
            try
            {
                _tcpClient = new TcpClient(hostname, port);
                if (GLOBAL.SSLBoolean)
                {
                    _SSLstream = new SslStream(_tcpClient.GetStream());
                    _SSLstream.AuthenticateAsClient(hostname);
                    _reader = new StreamReader(_SSLstream, GLOBAL.enc);
                }
                else
                {
                    _reader = new StreamReader(_tcpClient.GetStream(), GLOBAL.enc);
                }

                // ReadLine also passes this greeting to HandleError, so a successful greeting
                // appears in the list box as well.
                string response = ReadLine();
                if (!response.StartsWith("+OK"))
                {
                    throw new PopClientException(
                        "Expected +OK from POP3 server, got:" + response + ". TCP/IP protocol reached POP3 server OK, but connection details are incorrect.");
                }
            }
            catch (Exception ex)
            {
                HandleError(ex.Message);
            }

        }

        /// <summary>
        /// Replaces _reader with a new reader over the same stream, so call it only between server
        /// replies; characters already buffered by the old reader are not carried over. The
        /// "us-ascii" special case applies only on the SSL path; the plain path looks up every
        /// name, including "us-ascii", with GetEncoding.
        /// </summary>
        public void ChangeReaderEncoding(string enc)
        {
            if (GLOBAL.SSLBoolean)
            {
                if (enc == "us-ascii")
                {
                    _reader = new StreamReader(_SSLstream, System.Text.Encoding.ASCII);
                }
                else
                {
                    _reader = new StreamReader(_SSLstream, System.Text.Encoding.GetEncoding(enc));
                }
            }
            else
            {
                _reader = new StreamReader(_tcpClient.GetStream(), System.Text.Encoding.GetEncoding(enc));
            }
        }

        /// <summary>
        /// Disposing the reader also closes the stream beneath it, and the fields are set to null
        /// so a second Dispose does nothing. Unlike Close, this method does not touch _SSLstream
        /// directly.
        /// </summary>
        public void Dispose()
        {
            if (_reader != null)
            {
                _reader.Dispose();
                _reader = null;
            }
            if (_tcpClient != null)
            {
                _tcpClient.Close();
                _tcpClient = null;
            }
        }

        /// <summary>
        /// Returns the server's reply to PASS on success. Otherwise it returns the first failing
        /// reply or the exception message. For example, if the server answers USER with "-ERR
        /// unknown user", that line is returned and PASS is never sent. Callers tell the cases
        /// apart by testing for a "+OK" prefix.
        /// </summary>
        public String Login(string username, string password)
        {
            string response = string.Empty;
            try
            {
                GLOBAL.fm1.Text = "Login user=" + username;

                // Resets the shared cancel flag at the start of each login.
                GLOBAL.UserCancel = false;
                SendLine("USER " + username);
                response = ReadLine();
                if (!response.StartsWith("+OK"))
                {
                    throw new PopClientException(response);
                }
                SendLine("PASS " + password);
                response = ReadLine();
                if (!response.StartsWith("+OK"))
                {
                    throw new PopClientException(response);
                }
                // On successful login, server responds with: +OK
            }
            catch (Exception ex)
            {
                response = ex.Message;
            }
            return response;
        }

        /// <summary>
        /// Returns the raw STAT line, for example "+OK 3 1200" (count, then total size); GetMail
        /// extracts the count from it.
        /// </summary>
        public String getSTAT()
        {
            SendLine("STAT");
            string response = ReadLine();
            return (response);
        }

        /// <summary>
        /// Returns the message numbers from a multi-line LIST reply, reading until the single "."
        /// line.
        /// </summary>
        public ArrayList GetList()
        {
            SendLine("LIST");
            string response = ReadLine();
            if (!response.StartsWith("+OK"))
            {
                throw new PopClientException("Expected +OK response to LIST, got:" + response + ". This may be because your email server doesn't support the POP3 LIST command.");
            }
            ArrayList list = new ArrayList();

            while (true)
            {
                response = ReadLine();
                if (response == ".")
                    break;

                // Each line is of format:   1  456
                int spaceIndex = response.IndexOf(' ');
                // Only the text before the first space is kept, so "1 456" gives "1". A line with
                // no space, or one that starts with a space (index 0), is stored unchanged.
                if (spaceIndex > 0)
                    response = response.Substring(0, spaceIndex);

                list.Add(response);
            }

            return list;
        }

        /// <summary>
        /// Returns the single-line "+OK n size" reply that the retrieval methods parse to get the
        /// expected byte count.
        /// </summary>
        public String GetListn(String num)
        {
            SendLine("LIST " + num);
            string response = ReadLine();
            return response;
        }

        /// <summary>
        /// Same parsing as GetList, so the list holds the message numbers from each UIDL line, not
        /// the unique ids; a line "2 abc" contributes "2".
        /// </summary>
        public ArrayList getUIDL()
        {
            SendLine("UIDL");
            string response = ReadLine();
            if (!response.StartsWith("+OK"))
            {
                throw new PopClientException("Expected +OK response to UIDL, got:" + response + ". This may be because your email server doesn't support the POP3 UIDL command.");
            }
            ArrayList list = new ArrayList();

            while (true)
            {
                response = ReadLine();
                if (response == ".")
                    break;

                int spaceIndex = response.IndexOf(' ');
                if (spaceIndex > 0)
                    response = response.Substring(0, spaceIndex);

                list.Add(response);
            }

            return list;
        }
        /// <summary>
        /// Returns the unique-id text for one message. A reply that does not start with +OK is
        /// returned unchanged.
        /// </summary>
        public String getUIDLn(String num)
        {
            SendLine("UIDL " + num);
            string response = ReadLine();

            if (response.StartsWith("+OK"))
            {
                // Each line is of format:   +OK 0 84 4bab01ff634e101fe0b70a713e836656
                Regex re = new Regex(@"(?<=\+OK\s+)(?<num>\d+)\s+(?<UIDL>.*)", RegexOptions.IgnoreCase);
                // The lookbehind requires "+OK" and whitespace before the number, and the UIDL
                // group takes everything after the next whitespace. If a +OK line does not fit the
                // pattern, the group is empty and an empty string is returned.
                Match m = re.Match(response);

                response = m.Groups["UIDL"].Value;
            }
            return response;
        }

        /// <summary>
        /// Consumes a RETR reply to drive the progress display, then returns text read from a local
        /// file named after GLOBAL.UIDL instead of the received lines. Only a non-+OK RETR reply is
        /// kept in the result, ahead of the file contents.
        /// </summary>
        public String xxGetMail(String num)
        {
            // get email length and replace status window string "*" with length number
            Regex r = new Regex(@"(?<=\+OK\s+\d+\s+)(\d+)", RegexOptions.IgnoreCase);
            // The size query goes through GLOBAL.popx, not this instance, so it reaches this
            // connection only when GLOBAL.popx refers to it. If the reply has no size, length is
            // empty and int.Parse throws FormatException.
            Match m = r.Match(GLOBAL.popx.GetListn(num));
            string length = m.Groups[1].Value;

            double d;

            d = int.Parse(length);


            double counter1 = 0;
            // The original size is kept in dvideMe as the divisor for the percentage, while d
            // counts down.
            double dvideMe = d;


            SendLine("RETR " + num);
            string response = ReadLine();
            StringBuilder builder = new StringBuilder();

            if (!response.StartsWith("+OK"))
            {
                builder.Append(response);
            }
            else
            {
                while (true)
                {
                    response = ReadLineSilent();
                    if (response == "." || response == null)
                    {
                        break;
                    }

                    // Each line counts its length plus one for the removed line break. With a
                    // 1000-byte message and a 79-character line, d becomes 920, counter1 becomes
                    // 80 and dval becomes 8.
                    d = d - response.Length - 1;
                    counter1 = counter1 + response.Length + 1;
                    GLOBAL.fm1.label1.Text = d.ToString();

                    GLOBAL.fm1.label1.Refresh();
                    int dval = (int)((counter1 / dvideMe) * 100);
                    // counter1 can exceed the LIST size, so the percentage is capped at 100 to
                    // stay within the progress bar's range.
                    if (dval > 100)
                    {
                        dval = 100;
                    }
                    GLOBAL.fm1.progressBar1.Value = dval;

                }
            }

            // Clearing the label and bar lets the next message start its display from zero.
            GLOBAL.fm1.label1.Text = "";
            GLOBAL.fm1.progressBar1.Value = 0;

            // The leading backslash makes this path rooted at the current drive, not at the
            // application folder used by ReadRowData_BinaryWriter.
            string userfile = @"\Local\" + GLOBAL.dirHost + @"\" + GLOBAL.dirUser;

            using (FileStream input = new FileStream(userfile + "\\" + GLOBAL.UIDL + ".txt", FileMode.Open, FileAccess.Read))
            {
                BinaryReader reader = new BinaryReader(input);
                char[] chars = new char[1024];

                // BinaryReader.ReadChars returns an empty array at end of file, which ends the
                // loop; a decoding exception also stops reading and keeps what was appended so
                // far.
                while (chars.Length > 0)
                {
                    try
                    {
                        chars = reader.ReadChars(1024);
                        builder.Append(new String(chars));
                    }
                    catch
                    {
                        break;
                    }
                }
                reader.Close();
                input.Close();
            }
            return builder.ToString();
        }

        /// <summary>
        /// Retrieves one message line by line through _reader and returns it with CRLF restored
        /// after each line. It also shows "n of total" in label2 and updates the byte countdown and
        /// progress bar.
        /// </summary>
        public String GetMail(String num)
        {
            // get email length and replace status window string "*" with length number
            Regex r = new Regex(@"(?<=OK\s+\d+\s+)(\d+)", RegexOptions.IgnoreCase);
            Match m = r.Match(GetListn(num));
            string length = m.Groups[1].Value;

            double d;

            d = int.Parse(length);


            double counter1 = 0;
            double dvideMe = d;
            r = new Regex(@"(?<=OK\s+)(\d+)", RegexOptions.IgnoreCase);
            // The match is the first number after "OK" in the STAT reply, which is the message
            // count. "+OK 3 1200" gives "3", so label2 shows "2 of 3" for message 2.
            m = r.Match(getSTAT());
            string totalmailnumber = m.Groups[0].Value;

            GLOBAL.fm1.label2.Text = num + " of " + totalmailnumber;

            GLOBAL.fm1.label2.Refresh();



            SendLine("RETR " + num);
            string response = ReadLine();
            StringBuilder builder = new StringBuilder();

            // A non-+OK reply to RETR becomes the whole result, so callers can test the returned
            // text's prefix.
            if (!response.StartsWith("+OK"))
            {
                builder.Append(response);
            }
            else
            {
                while (true)
                {
                    // ReadLineSilent keeps body lines out of the list box. A null return means the
                    // connection closed, which also ends the message.
                    response = ReadLineSilent();
                    if (response == "." || response == null)
                    {
                        break;
                    }
                    builder.Append(response);
                    builder.Append("\r\n");
                    d = d - response.Length - 1;
                    counter1 = counter1 + response.Length + 1;
                    GLOBAL.fm1.label1.Text = d.ToString();

                    GLOBAL.fm1.label1.Refresh();
                    int dval = (int)((counter1 / dvideMe) * 100);
                    if (dval > 100)
                    {
                        dval = 100;
                    }
                    GLOBAL.fm1.progressBar1.Value = dval;

                }
            }

            GLOBAL.fm1.label1.Text = "";
            GLOBAL.fm1.progressBar1.Value = 0;
            return builder.ToString();
        }

        /// <summary>
        /// Works only on SSL connections, because it passes _SSLstream directly and that field is
        /// null otherwise. The returned text comes from ReadMessage, not from _reader.
        /// </summary>
        public String GetMail2(String num)
        {
            SendLine("RETR " + num);
            StringBuilder builder = new StringBuilder();

            string response = this.ReadMessage(_SSLstream);

            builder.Append(response);

            return builder.ToString();
        }

        /// <summary>
        /// Reads raw bytes from the stream, bypassing _reader, so the result includes the "+OK"
        /// status line and the "\r\n.\r\n" terminator. The 250 ms timeout set here stays on the
        /// stream after the method returns and so also applies to later reads through _reader.
        /// </summary>
        public string ReadMessage(SslStream sslStream)
        {
            // Read the message sent by the server.
            // The end of the message is signaled using the
            // "\r\n.\r\n" marker.
            byte[] buffer = new byte[4096];
            StringBuilder messageData = new StringBuilder();
            int bytesRead = -1;
            System.Text.Decoder decoder = System.Text.Encoding.UTF8.GetDecoder();

            do
            {
                // bytesRead is reset before each read, so a timeout or other caught exception
                // leaves it at 0, and the loop condition then stops after decoding nothing.
                bytesRead = 0;
                // Read the first batch of the TLS response bytes

                    sslStream.ReadTimeout = 250;

                try
                {
                    if (sslStream.CanRead)
                    {
                        bytesRead = sslStream.Read(buffer, 0, buffer.Length);
                    }
                    else
                    {
                        break;
                    }
                }
                catch
                {
                }

                // Use Decoder class to convert from bytes to UTF8
                // in case a character spans two buffers.

                char[] chars = new char[decoder.GetCharCount(buffer, 0, bytesRead)];
                // A single Decoder instance keeps a partial UTF-8 sequence from the end of one
                // buffer and completes it with the next.
                decoder.GetChars(buffer, 0, bytesRead, chars, 0);
                messageData.Append(chars);
                // Check for EOM.
            } while (sslStream.CanRead && (messageData.ToString().IndexOf("\r\n.\r\n") == -1 && bytesRead != 0));


            {
                // Two further reads are made and their bytes discarded. A timeout counts as zero
                // bytes, and none of this data is added to the result.
                try
                {
                    bytesRead = sslStream.Read(buffer, 0, buffer.Length);
                }
                catch
                {
                    bytesRead = 0;
                }
            }
            {
                try
                {
                    bytesRead = sslStream.Read(buffer, 0, buffer.Length);
                }
                catch
                {
                    bytesRead = 0;
                }
            }

            string response = string.Empty;
            // Sends STAT repeatedly until a line starting with +OK or -ERR comes back through
            // _reader, or the connection returns null. Lines read in between are discarded by this
            // loop, although ReadLine still logs each of them.
            do
            {
                response = getSTAT();
            } while (response != null && !response.StartsWith("+OK") && !response.StartsWith("-ERR"));
            return messageData.ToString();
        }

        /// <summary>
        /// Returns the raw DELE reply, starting with "+OK" or "-ERR"; nothing is parsed.
        /// </summary>
        public String DeleteMail(String num)
        {
            SendLine("DELE " + num);
            string response = ReadLine();
            return response;
        }

        /// <summary>
        /// Each release has its own try/catch, so a null field or a failure in one step does not
        /// stop the others. The fixed return string is shaped like a POP3 reply and sends nothing
        /// to the server.
        /// </summary>
        public String Close()
        {
            try
            {
                _reader.Dispose();
            }
            catch
            {
            }
            _reader = null;
            try
            {
                _tcpClient.Close();
            }
            catch
            {
            }
            _tcpClient = null;
            try
            {
                _SSLstream.Dispose();
            }
            catch
            {
            }
            _SSLstream = null;
            return "+OK POP3 server signing off";
        }

        /// <summary>
        /// Writes ASCII bytes to the raw network stream whatever the SSL setting, and adds no line
        /// ending.
        /// </summary>
        private void SendData(string data)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            _tcpClient.GetStream().Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Appends the CRLF that POP3 commands require. ASCII encoding turns any non-ASCII
        /// character in s into '?'.
        /// </summary>
        public void SendLine(string s)
        {
            byte[] data = Encoding.ASCII.GetBytes(s + "\r\n");
            if (GLOBAL.SSLBoolean)
            {
                _SSLstream.Write(data, 0, data.Length);
            }
            else
            {
                _tcpClient.GetStream().Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Returns the next line from _reader, the exception message if the read fails, or null
        /// when the server has closed the connection. Every non-null line, including +OK replies,
        /// goes through HandleError, so GLOBAL.error holds the last line read, not only failures.
        /// </summary>
        public String ReadLine()
        {
            string response;
            try
            {
                response = _reader.ReadLine();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                response = ex.Message;
            }

            if (response == null)
                GLOBAL.error = "Connection broken by remote host / POP3 server";
            else
                HandleError(response);
            return response;
        }

        /// <summary>
        /// Reads nothing from the server. It passes an empty string to HandleError, which adds a
        /// blank list entry, and returns that string.
        /// </summary>
        private String ReadEmptyLine()
        {
            string response = string.Empty;

            if (response == null)
                GLOBAL.error = "Connection broken by remote host / POP3 server";
            else
                HandleError(response);
            return response;
        }

        /// <summary>
        /// Same as ReadLine but logs nothing, so message bodies do not fill the list box. On a read
        /// exception the message text is returned as if it were a line.
        /// </summary>
        private String ReadLineSilent()
        {
            string response;
            try
            {
                response = _reader.ReadLine();
            }
            catch (Exception ex)
            {
                response = ex.Message;
            }

            if (response == null)
                GLOBAL.error = "Connection broken by remote host / POP3 server";

            return response;
        }

        /// <summary>
        /// Saves the raw RETR byte stream, including the status line and terminator, to
        /// Local/host/user/&lt;escaped UIDL&gt;.txt under the application folder. It returns the
        /// file's full path when the terminator is seen; otherwise it returns the -ERR chunk, the
        /// repeated chunk or the error message. Callers can recognise success by comparing the
        /// result with the path.
        /// </summary>
        public string ReadRowData_BinaryWriter(string num)
        {
            Regex r = new Regex(@"(?<=\+OK\s+\d+\s+)(\d+)", RegexOptions.IgnoreCase);
            Match m = r.Match(GLOBAL.popx.GetListn(num));
            string length = m.Groups[1].Value;

            double d;

            d = int.Parse(length);

            double counter1 = 0;
            double dvideMe = d;

            // Do a regex to count emails correctly

            Regex r1 = new Regex(@"(\d+)$", RegexOptions.IgnoreCase); // take total int not connection int
            // Takes the trailing number from label2's current text as the total, so "2 of 15"
            // keeps "15". If the label does not end in digits, the total is empty and the label
            // reads "3 of ".
            Match m1 = r1.Match(GLOBAL.fm1.label2.Text);
            string totalmailnumber = m1.Groups[0].Value;

            GLOBAL.fm1.label2.Text = num + " of " + totalmailnumber;

            GLOBAL.fm1.label2.Refresh();

            SendLine("RETR " + num);
            string response = "";
            byte[] p1 = new byte[1400];
            StringBuilder builder = new StringBuilder();
            int av = 0;

            string directory = Path.Combine(Application.StartupPath, "Local", GLOBAL.dirHost, GLOBAL.dirUser);
            Directory.CreateDirectory(directory);
            String UIDLdir = GLOBAL.UIDL;
            // These characters are replaced with percent codes so the UIDL can be used as a file
            // name; for example "a/b" becomes "a%2Fb".
            UIDLdir = UIDLdir.Replace(@"\", @"%5C");
            UIDLdir = UIDLdir.Replace(@"*", @"%2A");
            UIDLdir = UIDLdir.Replace(@"/", @"%2F");
            UIDLdir = UIDLdir.Replace(@"!", @"%21");
            UIDLdir = UIDLdir.Replace("+", @"%2B");
            UIDLdir = UIDLdir.Replace("$", @"%24");
            UIDLdir = UIDLdir.Replace("?", @"%3F");
            UIDLdir = UIDLdir.Replace(@"'", @"%27");
            UIDLdir = UIDLdir.Replace(@",", @"%2C");
            UIDLdir = UIDLdir.Replace(@"`", @"%60");
            UIDLdir = UIDLdir.Replace(@":", @"%3A");

            using (FileStream input = new FileStream(Path.Combine(directory, UIDLdir + ".txt"), FileMode.Create))
            {

                BinaryWriter writer = new BinaryWriter(input);

                string d1 = String.Empty;
                string d2 = String.Empty;
                string d3 = String.Empty;
                string d4 = String.Empty;
                int countRepeats = 0;
                if (GLOBAL.SSLBoolean)
                {
                    // A read that waits more than 40000 ms throws. On SSL the inner catch turns
                    // that into av = 0, which ends the loop; on plain TCP the outer catch logs it
                    // and ends the loop.
                    _SSLstream.ReadTimeout = 40000;
                }
                else
                {
                    _tcpClient.GetStream().ReadTimeout = 40000;
                }
                do
                {
                    try
                    {

                        if (GLOBAL.SSLBoolean)
                        {
                            try
                            {
                                av = _SSLstream.Read(p1, 0, p1.Length);
                            }
                            catch (Exception ex)
                            {
                                response = ex.Message;
                                av = 0;
                            }
                        }
                        else
                        {
                            av = _tcpClient.GetStream().Read(p1, 0, p1.Length);
                        }

                        // The raw bytes include the status line and terminator, so the count
                        // received can pass the LIST size. d is therefore floored at 0 and the
                        // percentage capped at 100.
                        d = d - av;
                        if (d < 0)
                        {
                            d = 0;
                        }
                        GLOBAL.fm1.label1.Text = d.ToString();
                        
                        counter1 = counter1 + av;

                        GLOBAL.fm1.label1.Refresh();
                        int dval = (int)((counter1 / dvideMe) * 100);
                        if (dval > 100)
                        {
                            dval = 100;
                        }
                        GLOBAL.fm1.progressBar1.Value = dval;

                        try
                        {
                            // The raw bytes are written before any end-of-message checks, so the
                            // final chunk, terminator included, always reaches the file.
                            writer.Write(p1, 0, av);
                        }
                        catch
                        {
                        }
                        try
                        {
                            d3 = d2;
                            // The chunk is decoded as ASCII only for the checks below; the file
                            // keeps the original bytes.
                            d2 = Encoding.ASCII.GetString(p1, 0, av);
                            builder.Append(d2);

                            if (d1 == d2)
                            {
                                countRepeats++;
                            }
                            else
                            {
                                countRepeats = 0;
                            }
                            d1 = d2;

                            // Ten identical chunks in a row end the download, with that chunk's
                            // text as the result.
                            if (countRepeats > 9)
                            {
                                av = 0;
                                response = d2;
                                break;
                            }

                            // "^" matches only at the start of the chunk, so this detects a -ERR
                            // reply to RETR that arrives as the first chunk.
                            Regex rx = new Regex(@"^-ERR", RegexOptions.IgnoreCase);
                            Match mx = rx.Match(d2);
                            if (mx.Value != string.Empty)
                            {
                                av = 0;
                                response = d2;
                                break;
                            }

                            // Joining the previous chunk with the current one finds the terminator
                            // even when it is split, for example "...\r\n." at the end of one read
                            // and "\r\n" at the start of the next. The "$" anchor accepts it only
                            // at the very end.
                            d4 = d3 + d2;
                            Regex rxd4 = new Regex(@"\r\n\.(\r\n)$", RegexOptions.IgnoreCase);
                            MatchCollection mclistd4 = rxd4.Matches(d4);
                            if (mclistd4.Count != 0)
                            {
                                rxd4 = new Regex(@"(\r\n)", RegexOptions.Singleline);
                                // Removing the line breaks from "\r\n.\r\n" leaves ".", which
                                // confirms the terminator; the file path becomes the result.
                                string sd4 = rxd4.Replace(mclistd4[0].Value, string.Empty);
                                if (sd4 == ".")
                                {
                                    av = 0;
                                    response = input.Name;
                                    break;
                                }
                            }


                        }
                        catch
                        {
                        }

                    }
                    catch (Exception ex)
                    {
                        response = ex.Message;
                        av = 0;
                        GLOBAL.fm1.listBox1.Items.Add("Error reading data from server: " + response + ".");
                    }
                }
                while (av != 0);

                input.Close();
                writer.Close();
            }

            GLOBAL.fm1.label1.Text = "";
            GLOBAL.fm1.progressBar1.Value = 0;

            return response;
        }

        /// <summary>
        /// Same download as ReadRowData_BinaryWriter, but the caller supplies the destination path.
        /// The folder is created first, and success returns the FileStream's full name.
        /// </summary>
        public string ReadRowData_BinaryWriter2(string num, string fullPath)
        {
            Regex r = new Regex(@"(?<=\+OK\s+\d+\s+)(\d+)", RegexOptions.IgnoreCase);
            Match m = r.Match(GLOBAL.popx.GetListn(num));
            string length = m.Groups[1].Value;

            double d;

            d = int.Parse(length);

            double counter1 = 0;
            double dvideMe = d;

            // Do a regex to count emails correctly

            Regex r1 = new Regex(@"(\d+)$", RegexOptions.IgnoreCase); // take total int not connection int
            Match m1 = r1.Match(GLOBAL.fm1.label2.Text);
            string totalmailnumber = m1.Groups[0].Value;

            GLOBAL.fm1.label2.Text = num + " of " + totalmailnumber;

            GLOBAL.fm1.label2.Refresh();

            SendLine("RETR " + num);
            string response = "";
            byte[] p1 = new byte[1400];
            StringBuilder builder = new StringBuilder();
            int av = 0;
            string folderPath = Path.GetDirectoryName(fullPath);
            Directory.CreateDirectory(folderPath);
            string fileName = Path.GetFileName(fullPath);
            // FileMode.Create overwrites an existing file at this path.
            using (FileStream input = new FileStream(Path.Combine(folderPath, fileName), FileMode.Create))
            {
                BinaryWriter writer = new BinaryWriter(input);

                string d1 = String.Empty;
                string d2 = String.Empty;
                string d3 = String.Empty;
                string d4 = String.Empty;
                int countRepeats = 0;
                if (GLOBAL.SSLBoolean)
                {
                    _SSLstream.ReadTimeout = 40000;
                }
                else
                {
                    _tcpClient.GetStream().ReadTimeout = 40000;
                }
                do
                {
                    try
                    {

                        if (GLOBAL.SSLBoolean)
                        {
                            try
                            {
                                av = _SSLstream.Read(p1, 0, p1.Length);
                            }
                            catch (Exception ex)
                            {
                                response = ex.Message;
                                av = 0;
                            }
                        }
                        else
                        {
                            av = _tcpClient.GetStream().Read(p1, 0, p1.Length);
                        }

                        d = d - av;
                        if (d < 0)
                        {
                            d = 0;
                        }
                        GLOBAL.fm1.label1.Text = d.ToString();

                        counter1 = counter1 + av;

                        GLOBAL.fm1.label1.Refresh();
                        int dval = (int)((counter1 / dvideMe) * 100);
                        if (dval > 100)
                        {
                            dval = 100;
                        }
                        GLOBAL.fm1.progressBar1.Value = dval;

                        try
                        {
                            writer.Write(p1, 0, av);
                        }
                        catch
                        {
                        }
                        try
                        {
                            d3 = d2;
                            d2 = Encoding.ASCII.GetString(p1, 0, av);
                            builder.Append(d2);

                            if (d1 == d2)
                            {
                                countRepeats++;
                            }
                            else
                            {
                                countRepeats = 0;
                            }
                            d1 = d2;

                            if (countRepeats > 9)
                            {
                                av = 0;
                                response = d2;
                                break;
                            }

                            Regex rx = new Regex(@"^-ERR", RegexOptions.IgnoreCase);
                            Match mx = rx.Match(d2);
                            if (mx.Value != string.Empty)
                            {
                                av = 0;
                                response = d2;
                                break;
                            }

                            d4 = d3 + d2;
                            Regex rxd4 = new Regex(@"\r\n\.(\r\n)$", RegexOptions.IgnoreCase);
                            MatchCollection mclistd4 = rxd4.Matches(d4);
                            if (mclistd4.Count != 0)
                            {
                                rxd4 = new Regex(@"(\r\n)", RegexOptions.Singleline);
                                string sd4 = rxd4.Replace(mclistd4[0].Value, string.Empty);
                                if (sd4 == ".")
                                {
                                    av = 0;
                                    response = input.Name;
                                    break;
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        response = ex.Message;
                        av = 0;
                        GLOBAL.fm1.listBox1.Items.Add("Error reading data from server: " + response + ".");
                    }
                }
                while (av != 0);

                input.Close();
                writer.Close();
            }

            GLOBAL.fm1.label1.Text = "";
            GLOBAL.fm1.progressBar1.Value = 0;

            return response;
        }

        /// <summary>
        /// Reads one RETR reply as raw chunks and decodes them with the given encoding, or with
        /// GLOBAL.enc when enc is empty. It returns everything received, status line and terminator
        /// included, whichever way the loop ends; nothing is written to disk.
        /// </summary>
        public String ReadRowData_StringBuilder(String num, string enc)
        {
            string response = string.Empty;

            Regex r = new Regex(@"(?<=\+OK\s+\d+\s+)(\d+)", RegexOptions.IgnoreCase);
            Match m = r.Match(GLOBAL.popx.GetListn(num));
            string length = m.Groups[1].Value;

            // If the LIST reply yields no size, parsing fails and 100 is used as the divisor. The
            // error text stored in response is cleared again before RETR is sent.
            double d = 100;
            try
            {
                d = int.Parse(length);
            }
            catch (Exception ex)
            {
                response = ex.Message;
            }
            double counter1 = 0;
            double dvideMe = d;

            // Do a regex to count emails correctly

            Regex r1 = new Regex(@"(\d+)$", RegexOptions.IgnoreCase); // take total int not connection int
            Match m1 = r1.Match(GLOBAL.fm1.label2.Text);
            string totalmailnumber = m1.Groups[0].Value;

            GLOBAL.fm1.label2.Text = num + " of " + totalmailnumber;

            GLOBAL.fm1.label2.Refresh();

            // One Decoder is used for the whole message, so a multi-byte character split across
            // two chunks is decoded correctly.
            System.Text.Decoder decoder = (enc == "" ? GLOBAL.enc : System.Text.Encoding.GetEncoding(enc)).GetDecoder();
            SendLine("RETR " + num);
            response = "";
            byte[] p1 = new byte[1400];
            // The char buffer is twice the byte buffer's size. If a chunk ever decodes to more
            // characters than this, GetChars throws and the inner catch logs the error and ends
            // the loop.
            char[] chars = new char[p1.Length * 2];
            StringBuilder builder = new StringBuilder();
            int av = 0;

            string d1 = String.Empty;
            string d2 = String.Empty;
            string d3 = String.Empty;
            string d4 = String.Empty;
            int countRepeats = 0;
            if (GLOBAL.SSLBoolean)
            {
                _SSLstream.ReadTimeout = 40000;
            }
            else
            {
                _tcpClient.GetStream().ReadTimeout = 40000;
            }
            do
            {
                try
                {

                    if (GLOBAL.SSLBoolean)
                    {
                        try
                        {
                            av = _SSLstream.Read(p1, 0, p1.Length);
                        }
                        catch (Exception ex)
                        {
                            response = ex.Message;
                            av = 0;
                        }
                    }
                    else
                    {
                        av = _tcpClient.GetStream().Read(p1, 0, p1.Length);
                    }

                    d = d - av;
                    if (d < 0)
                    {
                        d = 0;
                    }
                    GLOBAL.fm1.label1.Text = d.ToString();
                    counter1 = counter1 + av;

                    GLOBAL.fm1.label1.Refresh();
                    int dval = (int)((counter1 / dvideMe) * 100);
                    if (dval > 100)
                    {
                        dval = 100;
                    }
                    GLOBAL.fm1.progressBar1.Value = dval;

                    try
                    {
                        d3 = d2;
                        d2 = new string(chars, 0, decoder.GetChars(p1, 0, av, chars, 0));
                        builder.Append(d2);

                        if (d1 == d2)
                        {
                            countRepeats++;
                        }
                        else
                        {
                            countRepeats = 0;
                        }
                        d1 = d2;

                        if (countRepeats > 9)
                        {
                            av = 0;
                            response = builder.ToString();
                            break;
                        }

                        Regex rx = new Regex(@"^-ERR", RegexOptions.IgnoreCase);
                        Match mx = rx.Match(d2);
                        if (mx.Value != string.Empty)
                        {
                            av = 0;
                            response = builder.ToString();
                            break;
                        }

                        d4 = d3 + d2;
                        // Unlike the binary versions, this pattern also accepts a bare "\n" before
                        // the dot, so both "\r\n.\r\n" and "\n.\r\n" end the message.
                        Regex rxd4 = new Regex(@"\n\.(\r\n)$", RegexOptions.IgnoreCase);
                        MatchCollection mclistd4 = rxd4.Matches(d4);
                        if (mclistd4.Count != 0)
                        {
                            rxd4 = new Regex(@"(\r?\n)", RegexOptions.Singleline);
                            string sd4 = rxd4.Replace(mclistd4[0].Value, string.Empty);
                            if (sd4 == ".")
                            {
                                av = 0;
                                response = builder.ToString();
                                break;
                            }
                        }


                    }
                    catch (Exception ex)
                    {
                        response = ex.Message;
                        av = 0;
                        GLOBAL.fm1.listBox1.Items.Add("Error reading data from server: " + response + ".");
                    }
                }
                catch (Exception ex)
                {
                    response = ex.Message;
                    av = 0;
                    GLOBAL.fm1.listBox1.Items.Add("Error reading data from server: " + response + ".");
                }
            }
            while (av != 0);

            GLOBAL.fm1.label1.Text = "";
            GLOBAL.fm1.progressBar1.Value = 0;

            return response;

        }

        /// <summary>
        /// Every reported string, including normal replies from ReadLine, becomes GLOBAL.error and
        /// a new list box entry. Selecting the last entry scrolls it into view, and Refresh
        /// repaints at once while network calls are still running.
        /// </summary>
        private void HandleError(string response)
        {
            GLOBAL.error = response;
            GLOBAL.fm1.listBox1.Items.Add(response);
            GLOBAL.fm1.listBox1.SelectedIndex = GLOBAL.fm1.listBox1.Items.Count - 1;
            GLOBAL.fm1.listBox1.Refresh();
        }

        /// <summary>
        /// Writes msg to the console.
        /// </summary>
        private void Trace(string msg)
        {
            Console.WriteLine(msg);
        }

    }

    /// <summary>
    /// Thrown when a reply does not start with +OK. The constructor and Login catch it themselves;
    /// GetList and getUIDL let it reach the caller.
    /// </summary>
    public class PopClientException : Exception
    {
        public PopClientException()
            : base()
        {
        }
        public PopClientException(string message)
            : base(message)
        {
        }
        public PopClientException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
