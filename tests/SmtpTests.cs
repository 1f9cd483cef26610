using System;
using System.IO;
using System.Linq;
using System.Text;
using MailMakerPop3;
using Xunit;

public class SmtpTests
{
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void Send_delivers_into_the_maildir(int ssl)
    {
        string subject = "MMP send " + ssl + " " + Guid.NewGuid().ToString("N");
        // 36 characters: Mono drops the base64 padding of the name, and this one has none
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
        File.WriteAllText(file, "file attachment");
        var c = new smtpClient();
        // Each setter returns "" on success and a message otherwise, as the invalid address below
        // shows.
        Assert.Equal("", c.setCharset("utf-8"));
        Assert.Equal("", c.setFrom("from@example.com", "From Name"));
        Assert.Equal("", c.setReplyTo("reply@example.com", ""));
        Assert.Equal("", c.setSender("sender@example.com", ""));
        Assert.Equal("", c.setTo_Add("test@example.com", "To"));
        Assert.Equal("", c.setCC_Add("cc@example.com", ""));
        Assert.Equal("", c.setBcc_Add("bcc@example.com", ""));
        Assert.NotEqual("", c.setTo_Add("not an address", ""));
        Assert.Equal("", c.setSubject(subject));
        Assert.Equal("", c.setBody_Add("plain", "body text"));
        Assert.Equal("", c.setAttachmentFile_Add(file));
        Assert.Equal("", c.setAttachmentFile_Add2(Encoding.UTF8.GetBytes("attached"), "a.txt"));
        Assert.Equal("", c.SMTPAuthentication("", ""));
        Assert.Equal("", c.Send("localhost", 10025, ssl, 20));
        // The subject goes out base64 encoded in utf-8, so the mail is found by that text, and the
        // GUID singles it out among older mails.
        string b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(subject));
        string mail = Directory.GetFiles(PopTests.Maildir, "*", SearchOption.AllDirectories).Select(File.ReadAllText).Single(t => t.Contains(b64));
        Assert.Contains("<from@example.com>", mail);
        Assert.Contains("Reply-To: reply@example.com", mail);
        Assert.Contains("<test@example.com>", mail);
        Assert.Contains("Cc: cc@example.com", mail);
        // Bcc is looked for only after X-RcptTo, the recipient list recorded on delivery, and not
        // among the headers.
        Assert.Contains("bcc@example.com", mail.Substring(mail.IndexOf("X-RcptTo")));
        Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("body text")), mail);
        Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("file attachment")), mail);
        Assert.Contains("filename=" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Path.GetFileName(file))), mail);
        Assert.Contains(Convert.ToBase64String(Encoding.UTF8.GetBytes("attached")), mail);
    }
}

public class FileTests
{
    [Theory]
    [InlineData("utf-8")]
    [InlineData("shift_jis")]
    public void FileWrite_then_FileRead_gives_the_text_back(string encoding)
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        var f = new FileClass(encoding);
        // FileWrite creates the missing "new" directory.
        Assert.Equal("OK", f.FileWrite(Path.Combine(dir, "new", "a.txt"), "日本語\rline 2"));
        Assert.Equal("日本語\rline 2", f.FileRead(Path.Combine(dir, "new", "a.txt")));
        // A lone CR is stored as CRLF on disk, yet FileRead returns the lone CR.
        Assert.Equal("日本語\r\nline 2", File.ReadAllText(Path.Combine(dir, "new", "a.txt"), Encoding.GetEncoding(encoding)));
        // A missing file gives a message that starts with "ERROR: " rather than an exception.
        Assert.StartsWith("ERROR: ", f.FileRead(Path.Combine(dir, "missing.txt")));
        Directory.Delete(dir, true);
        var b = new MyBase64str(encoding);
        Assert.Equal("日本語", b.Decode64(b.Encode64("日本語")));
        // Encode64 encodes the bytes of the chosen charset, so utf-8 and shift_jis give different
        // output.
        Assert.Equal(Convert.ToBase64String(Encoding.GetEncoding(encoding).GetBytes("日本語")), b.Encode64("日本語"));
    }
}
