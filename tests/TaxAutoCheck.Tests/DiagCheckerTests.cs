/*
 * Exercises each DiagChecker probe against state the tests control: the Chrome registry value, a
 * file in the program folder and a local stub server.
 */
using static TaxAutoCheck.Tests.TestSupport;

namespace TaxAutoCheck.Tests;

public class DiagCheckerTests
{
    [Fact]
    public void Os_FailsOutsideWindowsAndNamesTheSystem()
    {
        // Expects a non-Windows host, so CheckOs must fail and quote the OS version string.
        var result = DiagChecker.CheckOs();
        Assert.False(result.Pass);
        Assert.Contains(Environment.OSVersion.VersionString, result.Detail);
    }

    [Fact]
    public void Chrome_PassesWithTheRegistryVersionOnly()
    {
        WithChrome("120.0.6099.109", () => Assert.Equal("Chrome 120.0.6099.109", DiagChecker.CheckChrome().Detail));
        WithChrome(null, () => Assert.False(DiagChecker.CheckChrome().Pass));
    }

    [Fact]
    public void ChromeDriver_PassesWhenTheFileIsInTheProgramFolder()
    {
        string driver = Path.Combine(Folder, "chromedriver.exe");
        File.WriteAllText(driver, "");
        Assert.True(DiagChecker.CheckChromeDriver().Pass);
        File.Delete(driver);
        Assert.False(DiagChecker.CheckChromeDriver().Pass);
    }

    [Fact]
    public void Internet_PassesOnlyWhenTheCheckUrlAnswers()
    {
        // Relies on the test settings pointing InternetCheckUrl at the stub server. Once the
        // server is disposed, the same call must fail.
        using (new StubServer())
            Assert.True(DiagChecker.CheckInternet().Pass);
        Assert.False(DiagChecker.CheckInternet().Pass);
    }
}
