using System;
using System.Diagnostics;
using MailMakerPop;
using Xunit;

public class HelperTests
{
    [Fact]
    public void Regex_options_matches_groups_and_line_ends()
    {
        var r = new digitRegex2();
        Assert.Equal("IgnoreCase ", r.SetRegexOptions("IgnoreCase"));
        Assert.Equal("BB", r.MatchX("b+", "aBBc"));
        Assert.Equal("", r.SetRegexOptions(""));
        Assert.Equal("a1", r.MatchX("(?<l>[a-z])(?<d>\\d)", "A0 a1 b2"));
        Assert.Equal("1", r.GetMatchGroups("d"));
        Assert.Equal("b2", r.GetNextMatch());
        Assert.Equal("", r.GetNextMatch());
        Assert.Equal("x-y-", r.ReplaceX("\\d", "x1y2", "-"));
        Assert.Equal("a\r\nb\r\n", r.EnsureCrLf("a\rb\r"));
        Assert.Equal("a\rb\rc", r.NormalizeToCr("a\r\nb\nc"));
        Assert.Equal("a\r\nb", r.MatchX("a\r\nb", "a\rb"));
    }

    [Fact]
    public void Fire_NTP_gives_the_servers_time()
    {
        var ntp = new NtpTimeForm();
        ntp.Fire_NTP("127.0.0.1");
        DateTime t = DateTime.ParseExact(ntp.Get_Result(), "yyyy/MM/dd HH:mm:ss", null);
        Assert.InRange((DateTime.Now - t).TotalSeconds, -5, 5);
    }

    [Fact]
    public void Get_TimeStamp_keeps_its_far_future_default_without_an_answer()
    {
        // a network namespace of its own: the three named servers can't be reached, nothing leaves this machine
        var psi = new ProcessStartInfo("unshare", "-n sh -c 'ip link set lo up; exec mono Example.exe'")
        { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        using (Process host = Process.Start(psi))
        {
            host.StandardInput.WriteLine("NtpTimeForm\tGet_TimeStamp");
            host.StandardInput.Close();
            Assert.Equal(new DateTime(2222, 3, 4, 3, 0, 0), DateTime.Parse(host.StandardOutput.ReadLine()));
            host.WaitForExit();
        }
    }

    [Fact]
    public void Licence_state_starts_inactive_and_is_shared()
    {
        Assert.False(new activation().Get());
        Assert.Equal("0", new MMpStatus().Get());
        new activation().Set_Status("checked");
        Assert.Equal("checked", new activation().Get_Status());
        new MMpStatus().Set("1");
        Assert.Equal("1", new MMpStatus().Get());
        Assert.False(new activation().Get());
    }
}
