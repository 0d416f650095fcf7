/*
 * Drives FormMain through its real UI. The tests start the form, click buttons and links, pump the
 * message loop until it settles, and then read controls by name. A DiagnosticService with replaced
 * Run delegates forces chosen outcomes. The stub server answers report posts and driver downloads,
 * and WithChrome sets the Chrome version the checks read.
 */
using System.Text.RegularExpressions;
using static TaxAutoCheck.Tests.TestSupport;

namespace TaxAutoCheck.Tests;

public class FormMainTests
{
    [Fact]
    public void Start_ListsEveryCheckAndTheMac()
    {
        using var form = Show();
        // Row names are the only bold labels in the check panel, so filtering on bold yields them
        // in row order.
        var names = Find<Panel>(form, "_pnlChecks").Controls.OfType<Label>().Where(l => l.Font.Bold).Select(l => l.Text);
        Assert.Equal(new[] { "운영체제", "Chrome", "ChromeDriver", "인터넷 연결", "화면 해상도 (선택)" }, names);
        // Accepts either a MAC in GetMacAddress's format or a failure text in parentheses.
        Assert.Matches(new Regex(@"^([0-9A-F]{2}:){5}[0-9A-F]{2}$|^\(수집 실패\)$"), Find<Label>(form, "_lblMac").Text);
    }

    [Fact]
    public void Close_ClosesTheWindow()
    {
        var form = Show();
        Find<Button>(form, "btnClose").PerformClick();
        Assert.True(form.IsDisposed);
    }

    [Fact]
    public void Diagnose_NamesOnlyTheFailedRequiredChecks()
    {
        var service = new DiagnosticService();
        // Everything passes except Chrome, which is required, and the resolution check, which is
        // optional, so the verdict must name Chrome alone.
        foreach (var item in service.Items) item.Run = () => new CheckResult(true, "통과");
        service.Items[1].Run = () => new CheckResult(false, "Chrome 없음");
        service.Items[4].Run = () => new CheckResult(false, "800×600");
        using var form = Show(service);

        Diagnose(form);
        Assert.Equal("❌  부적합 — Chrome 해결 필요", Find<Label>(form, "_lblVerdict").Text);
        Assert.Equal(new[] { "●", "✕", "●", "●", "✕" }, Enumerable.Range(0, 5).Select(i => Row(form, i).Icon.Text));
        Assert.Equal("Chrome 없음", Row(form, 1).Detail.Text);
        // Only Chrome's link shows. The resolution row fails as well but has no action text.
        Assert.Equal(new[] { false, true, false, false, false }, Enumerable.Range(0, 5).Select(i => Row(form, i).Link.Visible));
        // No stub server runs here, so posting the report fails and the form reports the failure.
        Assert.StartsWith("⚠ 전송 실패", Find<Label>(form, "_lblSendMsg").Text);
        // The verdict must be in sight on the smallest screen the resolution check passes.
        Assert.InRange(form.Height, 0, 720);

        // A failed optional check leaves the PC fit.
        service.Items[1].Run = () => new CheckResult(true, "Chrome 120");
        // Rerunning on the same form recomputes every row, and now only the optional check fails.
        Diagnose(form);
        Assert.StartsWith("✅  구매 가능", Find<Label>(form, "_lblVerdict").Text);
    }

    [Fact]
    public void Report_SendsTheResultAndShowsTheSavedFile()
    {
        // With the server running, the send succeeds and the server's output captures what was
        // posted.
        using var server = new StubServer();
        using var form = Show();
        // Angle brackets in the name show the escaping: they stay plain in the saved file and are
        // entity-encoded in the posted message.
        Find<TextBox>(form, "_txtName").Text = "<홍길동>";
        Find<TextBox>(form, "_txtContact").Text = "buyer@example.com";

        Diagnose(form);
        string sendMsg = Find<Label>(form, "_lblSendMsg").Text;
        Assert.StartsWith("✔ 전송 완료", sendMsg);
        // The file name is read out of the status text and looked up in the program folder, where
        // SaveToFile writes.
        string file = Path.Combine(Folder, Regex.Match(sendMsg, @"진단결과_\d{8}_\d{6}\.txt").Value);
        string mac = Find<Label>(form, "_lblMac").Text;
        Assert.Contains("이름: <홍길동>", File.ReadAllText(file));
        Assert.Contains("이름: &lt;홍길동&gt;", server.Output);
        Assert.Contains(mac.StartsWith("(") ? "00:00:00:00:00:00" : mac, server.Output);
    }

    [Fact]
    public void HelpLink_OpensItsUrl()
    {
        // The shell opens an executable as it opens a URL, so a script stands in for the browser.
        string opened = Path.Combine(Folder, "opened.txt"), opener = Path.Combine(Folder, "opener.sh");
        File.Delete(opened);
        // The script only touches a marker file, so the file's existence proves the link launched
        // ActionUrl.
        File.WriteAllText(opener, $"#!/bin/sh\ntouch '{opened}'\n");
        // The shell cannot launch the script without the execute bit.
        System.Diagnostics.Process.Start("chmod", $"+x \"{opener}\"")!.WaitForExit();
        var service = new DiagnosticService();
        service.Items[1].Run = () => new CheckResult(false, "Chrome 없음");
        service.Items[1].ActionUrl = opener;
        using var form = Show(service);

        Diagnose(form);
        Click(Row(form, 1).Link);
        // The launch runs apart from the form, so the test keeps pumping until the marker appears
        // or the 30-second limit ends the test.
        WaitFor(() => File.Exists(opened));
    }

    [Fact]
    public void ChromeDriverLink_DownloadsTheDriverAndRechecks()
    {
        string driver = Path.Combine(Folder, "chromedriver.exe");
        // Starting without a driver makes row 2 fail, which shows its download link.
        File.Delete(driver);
        using var server = new StubServer();
        using var form = Show();
        Diagnose(form);
        var (icon, _, link) = Row(form, 2);
        Assert.Equal("✕", icon.Text);

        // With no Chrome the download fails, and the link comes back for another try.
        WithChrome(null, () =>
        {
            Click(link);
            // The test waits for the link to be enabled again and expects its original text to be
            // restored after the failed attempt.
            WaitFor(() => link.Enabled);
            Assert.Equal("바로 다운로드", link.Text);
            Assert.False(File.Exists(driver));
        });

        WithChrome("120.0.6099.109", () =>
        {
            // With a Chrome version set and the stub server as the download host, the driver is
            // written, the row is rechecked until it passes, and the link is hidden.
            Click(link);
            WaitFor(() => icon.Text == "●");
            Assert.True(File.Exists(driver));
            Assert.False(link.Visible);
        });
    }
}
