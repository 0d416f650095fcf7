/*
 * Checks that the message and the saved file carry the same report, with escaping only in the
 * message. It also checks that sending is true only while the stub server accepts the text.
 */
using static TaxAutoCheck.Tests.TestSupport;

namespace TaxAutoCheck.Tests;

public class ResultReporterTests
{
    [Fact]
    public void MessageAndFile_HoldEveryCheck_EscapedInTheMessageOnly()
    {
        var items = new CheckItem[]
        {
            new() { Name = "Chrome", IsRequired = true, Result = new CheckResult(true, "Chrome 120") },
            new() { Name = "화면 해상도", Result = new CheckResult(false, "800×600 <낮음>") },
        };
        var reporter = new ResultReporter();
        // The name and contact contain <, > and &, so every escape is exercised. The optional
        // failing item tests the suffix and an escaped detail.
        string html = reporter.BuildHtmlMessage(items, "AA:BB:CC:DD:EE:FF", "<홍길동>", "a&b@example.com", false);
        Assert.Contains("이름: &lt;홍길동&gt;", html);
        Assert.Contains("이메일: a&amp;b@example.com", html);
        Assert.Contains("● Chrome: Chrome 120", html);
        Assert.Contains("✕ 화면 해상도 (선택): 800×600 &lt;낮음&gt;", html);

        string path = reporter.SaveToFile(items, "AA:BB:CC:DD:EE:FF", "<홍길동>", "a&b@example.com", false)!;
        // SaveToFile writes into the program folder, which here is the test output folder.
        Assert.Equal(Path.Combine(Folder, Path.GetFileName(path)), path);
        // Stripping the bold tags and decoding the entities should give exactly the file text,
        // which shows the two outputs differ only in markup.
        string plain = html.Replace("<b>", "").Replace("</b>", "").Replace("&lt;", "<").Replace("&gt;", ">").Replace("&amp;", "&");
        // The time stamp may have moved on a second.
        Assert.Equal(plain.Split('\n').Where(l => !l.StartsWith("시각")), File.ReadAllText(path).Split('\n').Where(l => !l.StartsWith("시각")));
    }

    [Fact]
    public async Task Send_IsTrueOnlyWhenTelegramTakesTheMessage()
    {
        var reporter = new ResultReporter();
        using (new StubServer())
        {
            Assert.True(await reporter.SendTelegramAsync("<b>진단</b> 결과"));
            // The stub refuses the unclosed tag, so only well-formed HTML yields true.
            Assert.False(await reporter.SendTelegramAsync("<b>닫히지 않은 태그"));
        }
        // Once the server is gone, the same well-formed text fails too.
        Assert.False(await reporter.SendTelegramAsync("<b>진단</b> 결과"));
    }
}
