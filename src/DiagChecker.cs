/*
 * Static probes of the local machine. Each Check method returns a CheckResult whose Pass flag and
 * detail text fill one row of the diagnostic list. GetMacAddress and GetChromeVersion return raw
 * values, and the driver download also uses GetChromeVersion. The probes read the registry, the
 * network interfaces, the screen, the program folder and a configured URL, and they keep no state.
 */
using System.Configuration;
using System.Net.NetworkInformation;
using Microsoft.Win32;

namespace TaxAutoCheck;

public static class DiagChecker
{
    public static string GetMacAddress()
    {
        // Takes the first interface that is up, is not loopback and has a six-byte address. With
        // no such interface, six zero bytes are used, so the result always has six pairs.
        var bytes = NetworkInterface.GetAllNetworkInterfaces()
            .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
            .Select(n => n.GetPhysicalAddress().GetAddressBytes())
            .FirstOrDefault(b => b.Length == 6) ?? new byte[6];
        // X2 gives two upper-case hex digits per byte, so 0x0A becomes 0A and a full result looks
        // like AA:BB:CC:DD:EE:FF.
        return string.Join(":", bytes.Select(b => b.ToString("X2")));
    }

    public static CheckResult CheckOs()
    {
        var os = Environment.OSVersion;
        if (os.Platform == PlatformID.Win32NT)
        {
            // Without a manifest net48 reports 6.2 on Windows 10/11; the registry holds the real version.
            using var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            // A missing key, or a value that is not an int, falls back to the major version that
            // Environment reports.
            int major = key?.GetValue("CurrentMajorVersionNumber") is int m ? m : os.Version.Major;
            string build = key?.GetValue("CurrentBuildNumber") as string ?? os.Version.Build.ToString();
            // Only a major version of 10 or more passes. A non-NT platform or a lower version
            // falls through to the failing result, which quotes the reported version string.
            if (major >= 10) return new(true, $"Windows {major} (빌드 {build})");
        }
        return new(false, $"Windows 10 이상 필요 (현재: {os.VersionString})");
    }

    public static string? GetChromeVersion()
    {
        // Reads the version from the current user's hive. It returns null when the key or value is
        // missing or is not a string, and CheckChrome treats null as not installed.
        using var key = Registry.CurrentUser.OpenSubKey(@"Software\Google\Chrome\BLBeacon");
        return key?.GetValue("version") as string;
    }

    public static CheckResult CheckChrome()
    {
        string? version = GetChromeVersion();
        return version != null ? new(true, $"Chrome {version}") : new(false, "Chrome이 설치되어 있지 않습니다.");
    }

    public static CheckResult CheckChromeDriver()
    {
        // Looks only in the application base directory, so a driver anywhere else, including on
        // PATH, does not count.
        string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "chromedriver.exe");
        return File.Exists(path) ? new(true, "chromedriver.exe 확인") : new(false, "chromedriver.exe가 없습니다.");
    }

    public static CheckResult CheckInternet()
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
            // Any HTTP response counts as connected, even an error status. Only a thrown exception
            // fails the check, such as the 5-second timeout or a name lookup failure. The call
            // blocks its thread, and DiagnosticService runs checks through Task.Run.
            using var response = http.GetAsync(ConfigurationManager.AppSettings["InternetCheckUrl"]).GetAwaiter().GetResult();
            return new(true, "연결됨");
        }
        catch (Exception ex)
        {
            // GetBaseException unwraps to the innermost cause, so the detail shows, for example,
            // the socket error rather than the outer request message.
            return new(false, $"연결 실패: {ex.GetBaseException().Message}");
        }
    }

    public static CheckResult CheckResolution()
    {
        var size = Screen.PrimaryScreen.Bounds.Size;
        // Both sides must reach the minimum: 1366×768 passes, but 1280×700 fails on height.
        bool pass = size.Width >= 1280 && size.Height >= 720;
        string detail = $"{size.Width}×{size.Height}";
        return new(pass, pass ? detail : $"{detail} (1280×720 미만)");
    }
}
