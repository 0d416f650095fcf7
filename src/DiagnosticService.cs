/*
 * Holds the fixed list of checks the form shows and runs them in order. Each CheckItem pairs
 * display text and an optional help link with a Run delegate from DiagChecker. RunAllAsync writes
 * each outcome into the item's Result, so the list itself is the state shared with callers. Tests
 * replace Run delegates on these same items to force chosen outcomes.
 */
namespace TaxAutoCheck;

public class CheckResult
{
    public CheckResult(bool pass, string detail)
    {
        Pass = pass;
        Detail = detail;
    }

    public bool Pass { get; }
    public string Detail { get; }
}

public class CheckItem
{
    public string Name { get; set; } = "";
    public string Description { get; set; } = "";
    public bool IsRequired { get; set; }
    public string ActionText { get; set; } = "";
    public string ActionUrl { get; set; } = "";
    /// <summary>
    /// When Run is null, RunAllAsync stores a null Result, and the report prints such an item as
    /// failed with an empty detail.
    /// </summary>
    public Func<CheckResult>? Run { get; set; }
    public CheckResult? Result { get; set; }
}

public interface IDiagnosticService
{
    IReadOnlyList<CheckItem> Items { get; }
    Task RunAllAsync(Action<int> onStart, Action<int> onComplete);
}

public class DiagnosticService : IDiagnosticService
{
    /// <summary>
    /// Order matters, because rows are addressed by index: index 1 is Chrome and index 2 is
    /// ChromeDriver. Only the resolution item leaves IsRequired false, so its failure alone does
    /// not make the PC unfit.
    /// </summary>
    public IReadOnlyList<CheckItem> Items { get; } = new List<CheckItem>
    {
        new() { Name = "운영체제", Description = "Windows 10 이상", IsRequired = true, Run = DiagChecker.CheckOs },
        new() { Name = "Chrome", Description = "Chrome 브라우저 설치 여부", IsRequired = true, Run = DiagChecker.CheckChrome,
                ActionText = "Chrome 설치", ActionUrl = "https://www.google.com/chrome/" },
        new() { Name = "ChromeDriver", Description = "프로그램 폴더의 chromedriver.exe", IsRequired = true, Run = DiagChecker.CheckChromeDriver,
                ActionText = "바로 다운로드", ActionUrl = "https://googlechromelabs.github.io/chrome-for-testing/" },
        new() { Name = "인터넷 연결", Description = "인터넷 접속 가능 여부", IsRequired = true, Run = DiagChecker.CheckInternet },
        new() { Name = "화면 해상도", Description = "1280×720 이상 권장", Run = DiagChecker.CheckResolution },
    };

    // Each check runs off the UI thread; the callbacks come back on the caller's thread.
    public async Task RunAllAsync(Action<int> onStart, Action<int> onComplete)
    {
        for (int i = 0; i < Items.Count; i++)
        {
            onStart(i);
            var run = Items[i].Run;
            // Checks run one after another, never in parallel, so onStart and onComplete strictly
            // alternate for each index. An exception from a check propagates out of the await and
            // the remaining checks do not run.
            Items[i].Result = run != null ? await Task.Run(run) : null;
            onComplete(i);
        }
    }
}
