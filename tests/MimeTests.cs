using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using MailMakerPop3;
using Xunit;

public class MimeTests
{
    /// <summary>
    /// Built once so the test mails and the expected strings take their iso-2022-jp bytes from the
    /// same encoder.
    /// </summary>
    static readonly Encoding Jis = Encoding.GetEncoding("iso-2022-jp");
    /// <summary>
    /// Each byte value from 0 to 255 appears once, so any byte that a text conversion alters shows
    /// up in the attachment round trip.
    /// </summary>
    static readonly byte[] Data = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();

    // multipart/mixed with a quoted boundary: a base64 iso-2022-jp text and a base64 attachment
    internal static readonly string Mixed =
        "From: a@example.com\r\nSubject: =?ISO-2022-JP?B?" + Convert.ToBase64String(Jis.GetBytes("テスト件名")) + "?=\r\n" +
        "MIME-Version: 1.0\r\nContent-Type: multipart/mixed;\r\n boundary=\"XYZ\"\r\n\r\nThis is a multi-part message.\r\n" +
        "--XYZ\r\nContent-Type: text/plain; charset=\"iso-2022-jp\"\r\nContent-Transfer-Encoding: base64\r\n\r\n" +
        Convert.ToBase64String(Jis.GetBytes("本文です")) + "\r\n" +
        "--XYZ\r\nContent-Type: application/octet-stream; name=\"data.bin\"\r\nContent-Transfer-Encoding: base64\r\n" +
        "Content-Disposition: attachment; filename=\"data.bin\"\r\n\r\n" + Convert.ToBase64String(Data, Base64FormattingOptions.InsertLineBreaks) + "\r\n" +
        "--XYZ--\r\n";

    // nested multiparts with bare boundaries: quoted-printable utf-8 and iso-8859-1, 7bit iso-2022-jp
    const string Nested =
        "From: =?UTF-8?Q?J=C3=BCrgen?= <j@example.org>\r\nSubject: =?utf-8?Q?caf=C3=A9_cr=C3=A8me?= =?shift_jis?B?k/qWe4zq?=\r\nContent-Type: multipart/mixed; boundary=OUTER\r\n\r\n" +
        "--OUTER\r\nContent-Type: multipart/alternative; boundary=INNER\r\n\r\n" +
        "--INNER\r\nContent-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\ncaf=C3=A9 au lait,=\r\n soft\r\nline 2\r\n" +
        "--INNER\r\nContent-Type: text/plain; charset=ISO-2022-JP\r\nContent-Transfer-Encoding: 7bit\r\n\r\n\u001b$BF|K\\8l\u001b(B\r\n" +
        "--INNER--\r\n" +
        "--OUTER\r\nContent-Type: text/plain; charset=iso-8859-1\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\nna=EFve\r\n" +
        "--OUTER--\r\n";

    [Fact]
    public void Header_fields_decode_B_and_Q_words()
    {
        var p = new PopMailMain();
        Assert.Equal("Information Line:OK", p.SetMailForReprocess(Mixed));
        Assert.StartsWith("From: a@example.com\r\nSubject: =?ISO-2022-JP?B?", p.GetHeader());
        // mInformation keeps the space after the colon, which is why every expected value starts
        // with one.
        Assert.Equal(" テスト件名", p.mInformation("Subject"));
        p.SetMailForReprocess(Nested);
        // Adjacent encoded words in different charsets are joined with the whitespace between them
        // dropped.
        Assert.Equal(" café crème日本語", p.mInformation("Subject"));
        Assert.Equal(" Jürgen <j@example.org>", p.mInformation("From"));
    }

    [Fact]
    public void BodyAnalyzer_splits_quoted_bare_and_nested_multiparts()
    {
        var p = new PopMailMain();
        p.SetMailForReprocess(Mixed);
        // The part count comes back as a string, and listView1 gets one item per part.
        Assert.Equal("2", p.BodyAnalyzer());
        Assert.Equal(2, GLOBAL.fmail.listView1.Items.Count);
        Assert.Equal("text/plain", p.GetBodyContentType(0));
        Assert.Equal("iso-2022-jp", p.GetBodyCharset(0));
        Assert.Equal("base64", p.GetBodyContentTransferEncoding(0));
        Assert.Equal("application/octet-stream", p.GetBodyContentType(1));
        // With a field name the filename value is returned without its quotes; with an empty name
        // the whole part header is returned.
        Assert.Equal("data.bin", p.GetMultipartHeaderInfo(1, "Content-Disposition"));
        Assert.StartsWith("Content-Type: application/octet-stream;", p.GetMultipartHeaderInfo(1, ""));
        p.SetMailForReprocess(Nested);
        // Nested multiparts are flattened in order: the two INNER parts are 0 and 1, and the OUTER
        // text is 2.
        Assert.Equal("3", p.BodyAnalyzer());
        Assert.Equal("quoted-printable", p.GetBodyContentTransferEncoding(0));
        Assert.Equal("ISO-2022-JP", p.GetBodyCharset(1));
        Assert.Equal("iso-8859-1", p.GetBodyCharset(2));
        p.SetMailForReprocess(PopTests.Plain);
        // A mail without a Content-Type still counts as one part.
        Assert.Equal("1", p.BodyAnalyzer());
    }

    [Fact]
    public void GetBody_decodes_base64_quoted_printable_and_7bit_jis()
    {
        var p = new PopMailMain();
        p.SetMailForReprocess(Mixed);
        p.BodyAnalyzer();
        Assert.Equal("本文です", p.GetBody(0));
        // For an attachment GetBody gives the file name, not the content.
        Assert.Equal("data.bin", p.GetBody(1));
        p.SetMailForReprocess(Nested);
        p.BodyAnalyzer();
        // The soft break "=\r\n" joins the lines, and the space that starts the next line is kept.
        Assert.Equal("café au lait, soft\r\nline 2\r\n", p.GetBody(0));
        Assert.Equal("日本語", p.GetBody(1));
        Assert.Equal("naïve\r\n", p.GetBody(2));
        // QP_charset appends CRLF to the decoded text.
        Assert.Equal("caf\u00e9 au lait\r\n", new QuotedPrintable("utf-8").QP_charset("caf=C3=A9 au lait"));
        // an escaped equals sign inside the escaped JIS section
        p.SetMailForReprocess("Content-Type: text/plain; charset=iso-2022-jp\r\nContent-Transfer-Encoding: quoted-printable\r\n\r\n=1B=24=42=3DQ=1B=28=42 end\r\n");
        p.BodyAnalyzer();
        Assert.Equal("術 end\r\n", p.GetBody(0));
    }

    [Fact]
    public void A_mail_fetched_over_POP3_is_parsed_and_8bit_read_in_its_charset()
    {
        // characters that cross the reads' chunks, a last character whose byte before CR is a shift_jis lead byte
        string jp = string.Concat(Enumerable.Repeat("日本語", 700));
        // Deliver empties the Maildir first, so these are messages 1, 2 and 3.
        PopTests.Deliver(Mixed, "Subject: 8bit\r\nContent-Type: text/plain; charset=utf-8; format=flowed\r\nContent-Transfer-Encoding: 8bit\r\n\r\ncafé " + jp + "\r\n",
            "Subject: =?ISO-2022-JP?B?" + Convert.ToBase64String(Jis.GetBytes("お知らせ")) + "?=\r\nContent-Type: text/plain; charset=ISO-2022-JP\r\n" +
            "Content-Transfer-Encoding: base64\r\n\r\n" + Convert.ToBase64String(Jis.GetBytes("来週の予定です")) + "\r\n");
        var p = new PopMailMain();
        try
        {
            p.Connect("127.0.0.1", 11110, 0, "test", "secret");
            p.GetMail_i("1");
            Assert.Equal(" テスト件名", p.mInformation("Subject"));
            Assert.Equal("2", p.BodyAnalyzer());
            Assert.Equal("本文です", p.GetBody(0));
            p.GetMail_i("2");
            Assert.Equal("1", p.BodyAnalyzer());
            // 700 repeats make 2100 characters, which must arrive whole across the chunk
            // boundaries.
            Assert.StartsWith("café " + jp + "\r\n", p.GetBody(0));
            p.GetMail_i("3");
            p.BodyAnalyzer();
            Assert.Equal("来週の予定です", p.GetBody(0));
        }
        finally { p.PopClose(); }
    }

    [Fact]
    public void GetAttachedFile_saves_under_the_attachments_own_name()
    {
        var p = new PopMailMain();
        p.SetMailForReprocess(Mixed);
        p.BodyAnalyzer();
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string saved = p.GetAttachedFile(1, dir);
        Assert.Equal(Path.Combine(dir, "data.bin"), saved);
        Assert.Equal(Data, File.ReadAllBytes(saved));
        Directory.Delete(dir, true);
        // The buffer copy does not depend on the file deleted above.
        Assert.Equal(Data, p.GetAttachedFileAtBuffer(1));
        Assert.Equal("data.bin", p.GetAttachedFileName(1));
        // A part with no file name reports "unknown".
        Assert.Equal("unknown", p.GetAttachedFileName(0));
        p.SetMailForReprocess(Mixed.Replace("base64", "7bit"));
        p.BodyAnalyzer();
        // With the encoding renamed to 7bit, saving returns an "ERROR:" message instead of
        // throwing.
        Assert.StartsWith("ERROR:", p.GetAttachedFile(1, dir));
        p.SetMailForReprocess(Mixed);
        p.BodyAnalyzer();
        // the dialog offers the attachment's name; cancel it from a timer
        string offered = null;
        var timer = new Timer { Interval = 500 };
        timer.Tick += (s, e) =>
        {
            // The save dialog runs its own message loop on this thread, so this timer still fires
            // while GetAttachedFile blocks.
            Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            // A tick can come before the dialog opens; polling goes on until it does.
            if (dialog == null) return;
            // Stopped first so that a later tick cannot click a second time.
            timer.Stop();
            // Empty combos and any whose text contains "(" are skipped, which leaves the one
            // holding the offered name.
            offered = Controls(dialog).OfType<ComboBox>().Select(c => c.Text).FirstOrDefault(t => t != "" && !t.Contains("("));
            // "&" is removed because the button text may carry a mnemonic marker.
            Controls(dialog).OfType<Button>().First(b => b.Text.Replace("&", "") == "Cancel").PerformClick();
        };
        timer.Start();
        Assert.Equal("Cancel", p.GetAttachedFile(1, ""));
        Assert.Equal("data.bin", offered);
    }

    static System.Collections.Generic.IEnumerable<Control> Controls(Control c)
    {
        // Walks every descendant, because dialog controls can sit inside child containers.
        return c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(Controls(x)));
    }
}
