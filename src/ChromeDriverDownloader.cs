/*
 * Downloads the ChromeDriver build that matches the installed Chrome's major version and writes
 * chromedriver.exe into the given folder. It reads the Chrome version through DiagChecker, asks a
 * configured endpoint which driver version fits, then fetches that version's win64 zip from a
 * configured host. Any failure along the way returns false.
 */
using System.Configuration;
using System.IO.Compression;

namespace TaxAutoCheck;

public static class ChromeDriverDownloader
{
    // Fetches the driver that matches the installed Chrome's major version into folder.
    public static async Task<bool> DownloadAsync(string folder)
    {
        try
        {
            string? chrome = DiagChecker.GetChromeVersion();
            if (chrome == null) return false;
            var settings = ConfigurationManager.AppSettings;
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
            // The major version is the text before the first dot, so 120.0.6099.109 gives 120. It
            // is appended directly to the configured URL, and the reply is trimmed of surrounding
            // whitespace.
            string version = (await http.GetStringAsync(settings["ChromeDriverVersionUrl"] + chrome.Split('.')[0])).Trim();
            byte[] zip = await http.GetByteArrayAsync($"{settings["ChromeDriverDownloadUrl"]}/{version}/win64/chromedriver-win64.zip");
            using var archive = new ZipArchive(new MemoryStream(zip));
            // Unpacked in memory first, so a broken archive leaves no half-written file.
            using var driver = new MemoryStream();
            // First throws when no entry has the name chromedriver.exe, and the catch turns that
            // into false. The match is on the file name alone, so the entry's folder inside the
            // zip does not matter.
            using (var entry = archive.Entries.First(e => e.Name == "chromedriver.exe").Open())
                entry.CopyTo(driver);
            File.WriteAllBytes(Path.Combine(folder, "chromedriver.exe"), driver.ToArray());
            return true;
        }
        catch (Exception) { return false; }
    }
}
