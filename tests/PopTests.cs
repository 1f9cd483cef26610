using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailMakerPop3;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class PopTests
{
    // the Maildir that tests/servers/run.sh gives dovecot and aiosmtpd
    internal static string Maildir => Path.Combine(Environment.GetEnvironmentVariable("MMP_DIR"), "Maildir");

    internal static void Deliver(params string[] mails)
    {
        // Only the files whose names start with "dovecot" survive, so each test sees just its own
        // mails.
        foreach (string f in Directory.GetFiles(Maildir, "*", SearchOption.AllDirectories).Where(f => !Path.GetFileName(f).StartsWith("dovecot")))
            File.Delete(f);
        // The leading index keeps the delivery order, and the GUID keeps the names unique.
        for (int i = 0; i < mails.Length; i++)
            File.WriteAllText(Path.Combine(Maildir, "new", i + "." + Guid.NewGuid().ToString("N") + ".test"), mails[i]);
    }

    /// <summary>
    /// The lines with dots check dot-stuffing: ".leading dot" is sent as "..leading dot" and must
    /// not end the transfer.
    /// </summary>
    public const string Plain = "From: a@example.com\r\nSubject: plain\r\n\r\nfirst line\r\nends with a dot.\r\n\r\n.leading dot\r\n";

    [Fact]
    public void Connect_gives_the_STAT_reply_and_a_wrong_password_its_ERR()
    {
        Deliver(Plain);
        var p = new PopMailMain();
        try
        {
            // Connect returns the STAT reply, that is, +OK, the message count and the total size.
            Assert.Matches(@"^\+OK 1 \d+$", p.Connect("127.0.0.1", 11110, 0, "test", "secret"));
            Assert.Equal("mails exist = 1", GLOBAL.fm1.label2.Text);
            // Connect2 takes only an encoding, so it reuses the last Connect's session details;
            // after a failed login it gives null.
            PopClient second = p.Connect2(Encoding.ASCII);
            Assert.StartsWith("+OK 1 ", second.getSTAT());
            second.Close();
            p.PopClose();
            Assert.StartsWith("+OK 1 ", p.Connect("localhost", 11995, 1, "test", "secret"));
            p.PopClose();
            // A failed login returns the -ERR line and also logs it in listBox1.
            Assert.StartsWith("-ERR", p.Connect("127.0.0.1", 11110, 0, "test", "wrong"));
            Assert.Contains(GLOBAL.fm1.listBox1.Items.Cast<string>(), s => s.StartsWith("-ERR"));
            Assert.Null(p.Connect2(Encoding.ASCII));
        }
        finally { p.PopClose(); }
    }

    [Fact]
    public void DeleteMail_then_QUIT_removes_the_mail()
    {
        Deliver(Plain, Plain);
        var p = new PopMailMain();
        try
        {
            p.Connect("127.0.0.1", 11110, 0, "test", "secret");
            // SendLine reports only the write; the server's answer is read separately with
            // ReadLine.
            Assert.Equal("+OK", p.SendLine("NOOP"));
            Assert.StartsWith("+OK", p.ReadLine());
            Assert.StartsWith("+OK", p.DeleteMail("1"));
            p.SendLine("QUIT");
            Assert.StartsWith("+OK", p.ReadLine());
            Assert.Equal("+OK POP3 server signing off", p.PopClose());
            // The deletion takes effect only at QUIT, so one of the two mails is left.
            Assert.StartsWith("+OK 1 ", p.Connect("127.0.0.1", 11110, 0, "test", "secret"));
        }
        finally { p.PopClose(); }
    }

    [Theory]
    [InlineData("127.0.0.1", 11110, 0)]
    [InlineData("localhost", 11995, 1)]
    public void GetMail_i_reads_the_whole_mail_at_once(string host, int port, int ssl)
    {
        // 200 extra lines make the mail span many reads, and a dot at the end of a line must not
        // be stuffed.
        string big = Plain + string.Concat(Enumerable.Repeat("0123456789 line ends with a dot.\r\n", 200));
        Deliver(big);
        var p = new PopMailMain();
        try
        {
            p.Connect(host, port, ssl, "test", "secret");
            Assert.Matches("^[0-9a-f]{16}$", p.mUIDLn("1"));
            var watch = System.Diagnostics.Stopwatch.StartNew();
            string mail = p.GetMail_i("1");
            // The 5-second bound catches a read that waits for a timeout instead of stopping at
            // the final dot line.
            Assert.InRange(watch.ElapsedMilliseconds, 0, 5000);
            Assert.StartsWith("+OK", mail);
            // The raw reply keeps the dot-stuffing and the closing ".\r\n".
            Assert.EndsWith(big.Replace("\r\n.", "\r\n..") + ".\r\n", mail);
            Assert.StartsWith("-ERR", p.GetMail_i("9"));
            Assert.InRange(watch.ElapsedMilliseconds, 0, 5000);
            p.MMpWindow("show");
            GLOBAL.fm1.Controls.OfType<Button>().First(b => b.Text == "RUN").PerformClick();
            // Once RUN has been clicked on the progress window, GetMail_i returns just "+OK" and
            // logs it.
            Assert.Equal("+OK", p.GetMail_i("1"));
            Assert.Equal("+OK", GLOBAL.fm1.listBox1.Items.Cast<string>().Last());
            p.SendLine("QUIT");
            p.ReadLine();
            Assert.NotEqual("", p.GetMail_i("1"));
            Assert.Null(PopMailMain.M2);
        }
        finally { p.PopClose(); p.MMpWindow("hide"); }
    }

    [Fact]
    public void GetMail_Binary_saves_the_raw_mail_to_a_file()
    {
        Deliver(Plain);
        var p = new PopMailMain();
        string full = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "sub", "m1.eml");
        try
        {
            p.Connect("127.0.0.1", 11110, 0, "test", "secret");
            string uidl = p.mUIDLn("1");
            string saved = p.GetMail_Binary("1");
            // The file is named from the UIDL under Local, host and user beneath the startup
            // folder.
            Assert.Equal(Path.Combine(Application.StartupPath, "Local", "127.0.0.1", "test", uidl + ".txt"), saved);
            Assert.EndsWith(Plain.Replace("\r\n.", "\r\n..") + ".\r\n", File.ReadAllText(saved));
            // The missing "sub" directory is created on the way.
            Assert.Equal(full, p.GetMail_Binary2("1", full));
            Assert.EndsWith(Plain.Replace("\r\n.", "\r\n..") + ".\r\n", File.ReadAllText(full));
        }
        finally { p.PopClose(); Directory.Delete(Path.GetDirectoryName(Path.GetDirectoryName(full)), true); }
    }

    [Fact]
    public void MMpWindow_shows_and_CLOSE_hides_the_progress_window()
    {
        var p = new PopMailMain();
        Assert.Equal("+OK", p.MMpWindow("show"));
        Assert.True(GLOBAL.fm1.Visible);
        p.activateWindow("account 1");
        Assert.Equal("account 1", GLOBAL.fm1.toolStripStatusLabel1.Text);
        GLOBAL.fm1.Controls.OfType<Button>().First(b => b.Text == "CLOSE").PerformClick();
        Assert.False(GLOBAL.fm1.Visible);
        p.MMpWindow("show");
        Assert.Equal("+OK", p.MMpWindow("hide"));
        Assert.False(GLOBAL.fm1.Visible);
    }
}
