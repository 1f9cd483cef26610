using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using MailMakerPop;
using Xunit;

public class HelperTests
{
    [Fact]
    public void Regex_options_matches_groups_and_line_ends()
    {
        // digitRegex2 options are static. The empty SetRegexOptions call below clears IgnoreCase
        // for the later asserts.
        var r = new digitRegex2();
        Assert.Equal("IgnoreCase ", r.SetRegexOptions("IgnoreCase"));
        Assert.Equal("BB", r.MatchX("b+", "aBBc"));
        Assert.Equal("", r.SetRegexOptions(""));
        // Matching is case-sensitive again, so "A0" is skipped.
        Assert.Equal("a1", r.MatchX("(?<l>[a-z])(?<d>\\d)", "A0 a1 b2"));
        Assert.Equal("1", r.GetMatchGroups("d"));
        Assert.Equal("b2", r.GetNextMatch());
        // There is no third match, so the result is the empty string.
        Assert.Equal("", r.GetNextMatch());
        Assert.Equal("x-y-", r.ReplaceX("\\d", "x1y2", "-"));
        Assert.Equal("a\r\nb\r\n", r.EnsureCrLf("a\rb\r"));
        Assert.Equal("a\rb\rc", r.NormalizeToCr("a\r\nb\nc"));
        // The source has no CRLF, so its CR is converted and the pattern matches.
        Assert.Equal("a\r\nb", r.MatchX("a\r\nb", "a\rb"));
    }

    [Fact]
    public void Fire_NTP_gives_the_servers_time()
    {
        var ntp = new NtpTimeForm();
        // This needs an NTP server answering on this machine, and the result must be within 5
        // seconds of local time.
        ntp.Fire_NTP("127.0.0.1");
        DateTime t = DateTime.ParseExact(ntp.Get_Result(), "yyyy/MM/dd HH:mm:ss", null);
        Assert.InRange((DateTime.Now - t).TotalSeconds, -5, 5);
    }

    [Fact]
    public void Get_TimeStamp_keeps_its_far_future_default_without_an_answer()
    {
        // a network namespace of its own: the three named servers can't be reached, nothing leaves this machine
        var psi = new ProcessStartInfo("unshare", "-n sh -c 'ip link set lo up; exec mono Example.exe'")
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory };
        using (Process host = Process.Start(psi))
        {
            // The request is one line, the type and method separated by a tab; the answer is read
            // from the first output line.
            host.StandardInput.WriteLine("NtpTimeForm\tGet_TimeStamp");
            host.StandardInput.Close();
            Assert.Equal(new DateTime(2222, 3, 4, 3, 0, 0), DateTime.Parse(host.StandardOutput.ReadLine()));
            host.WaitForExit();
        }
    }

    [Fact]
    public void Status_window_shows_what_the_UDP_listener_receives_until_stopped()
    {
        var st = new ST_Form();
        Status_icon si = ST_Form.StatusIconInstance;
        si.UDP_Host_Start2("KEY-1");
        // The loop waits up to 50 × 100 ms = 5 s for the listener on 51623 to come up.
        for (int i = 0; i < 50 && si.CheckActiveUdpListeners(51623) == "0"; i++)
            Thread.Sleep(100);
        Assert.Equal("1", si.CheckActiveUdpListeners(51623));
        Assert.Equal("0", si.UDP_Fire("127.0.0.1", 51623, 51046, "0", "0", "hello"));
        // DoEvents lets the form process the received datagram, again for at most 5 s.
        for (int i = 0; i < 50 && si.Controls["SourceTB"].Text == ""; i++)
        {
            Application.DoEvents();
            Thread.Sleep(100);
        }
        Application.DoEvents();
        Assert.Equal("hello", si.Controls["textBox1"].Text);
        Assert.Equal("127.0.0.1", si.Controls["SourceTB"].Text);
        si.UDP_Host_Stop();
        Assert.Equal("0", si.CheckActiveUdpListeners(51623));
        // Disposing ST_Form must hide the icon window even after Show.
        si.Show();
        st.Dispose();
        Assert.False(si.Visible);
    }

    [Fact]
    public void XmlMessageCodec_round_trips_a_message_and_reads_the_clipboard_path()
    {
        var codec = new XmlMessageCodec();
        string xml = codec._write("file", "script", "パラメータ");
        SM_MSG m = codec.DeserializeMessage(xml);
        Assert.Equal(new[] { "file", "script", "パラメータ" }, new[] { m.File_Name, m.Script_Name, m.parameter });
        // Text that is not XML gives a message with a null parameter instead of throwing.
        Assert.Null(codec.DeserializeMessage("not xml").parameter);
        ClipboardPathStore.clpath = Path.GetTempFileName();
        File.WriteAllText(ClipboardPathStore.clpath, xml);
        Assert.Equal("パラメータ", codec._read_clpath().parameter);
        File.Delete(ClipboardPathStore.clpath);
        // A missing file also gives a null parameter.
        Assert.Null(codec._read_clpath().parameter);
    }

    [Fact]
    public void Licence_state_starts_inactive_and_is_shared()
    {
        Assert.False(new activation().Get());
        Assert.Equal("0", new MMpStatus().Get());
        // State is shared across instances, and setting "1" in MMpStatus does not activate.
        new activation().Set_Status("checked");
        Assert.Equal("checked", new activation().Get_Status());
        new MMpStatus().Set("1");
        Assert.Equal("1", new MMpStatus().Get());
        Assert.False(new activation().Get());
    }
}
