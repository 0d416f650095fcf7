/*
 * Checks that a download with no answering host returns false and writes nothing.
 */
using static TaxAutoCheck.Tests.TestSupport;

namespace TaxAutoCheck.Tests;

public class ChromeDriverDownloaderTests
{
    [Fact]
    public void Download_FailsAndWritesNothingWhenTheHostDoesNotAnswer()
    {
        string folder = Directory.CreateDirectory(Path.Combine(Folder, "download")).FullName;
        // The driver is removed first, so an empty folder afterwards proves that nothing was
        // written.
        File.Delete(Path.Combine(folder, "chromedriver.exe"));
        WithChrome("120.0.6099.109", () => Assert.False(ChromeDriverDownloader.DownloadAsync(folder).Result));
        Assert.Empty(Directory.GetFiles(folder));
    }
}
