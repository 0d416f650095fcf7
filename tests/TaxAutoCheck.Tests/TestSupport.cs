using System.Diagnostics;
using System.Net.Sockets;
using System.Text;
using Microsoft.Win32;

// The form, the registry value and the stand-in server are shared by all tests, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TaxAutoCheck.Tests;

// Runs stubs/server.py, the Telegram and download-host stand-in, on the port the test settings name.
public sealed class StubServer : IDisposable
{
    private readonly Process _process;
    private readonly StringBuilder _output = new();

    public StubServer()
    {
        string dir = AppDomain.CurrentDomain.BaseDirectory;
        while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir)!;
        _process = Process.Start(new ProcessStartInfo("python3", $"-u \"{Path.Combine(dir, "stubs", "server.py")}\"")
            { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true })!;
        _process.OutputDataReceived += (_, e) => { lock (_output) _output.AppendLine(e.Data); };
        _process.BeginOutputReadLine();
        _process.BeginErrorReadLine();
        for (int i = 0; ; i++)
        {
            try { new TcpClient("127.0.0.1", 8765).Close(); return; }
            catch (SocketException) when (i < 100) { Thread.Sleep(50); }
        }
    }

    public string Output { get { lock (_output) return _output.ToString(); } }

    public void Dispose()
    {
        _process.Kill();
        _process.WaitForExit();
    }
}

public static class TestSupport
{
    public static string Folder => AppDomain.CurrentDomain.BaseDirectory;

    // Runs body with the installed Chrome's version set (null: removed) as the checks read it, then puts the old one back.
    public static void WithChrome(string? version, Action body)
    {
        using var key = Registry.CurrentUser.CreateSubKey(@"Software\Google\Chrome\BLBeacon");
        object? old = key.GetValue("version");
        try { Set(version); body(); }
        finally { Set(old as string); }

        void Set(string? value)
        {
            if (value == null) key.DeleteValue("version", false);
            else key.SetValue("version", value);
        }
    }

    // Shows the window as Application.Run would, with the UI thread's own synchronization context.
    public static FormMain Show(IDiagnosticService? service = null)
    {
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        var form = new FormMain(service);
        form.Show();
        WaitFor(() => Find<Button>(form, "_btnStart").Enabled);
        return form;
    }

    public static T Find<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true)[0];

    // The icon, name, detail and link of check row i, in the order FormMain adds them.
    public static (Label Icon, Label Detail, LinkLabel Link) Row(FormMain form, int i)
    {
        var controls = Find<Panel>(form, "_pnlChecks").Controls;
        return ((Label)controls[4 * i], (Label)controls[4 * i + 2], (LinkLabel)controls[4 * i + 3]);
    }

    public static void Diagnose(FormMain form)
    {
        Find<Button>(form, "_btnStart").PerformClick();
        WaitFor(() => Find<Button>(form, "_btnStart").Enabled);
    }

    public static void Click(LinkLabel link) =>
        typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)!
            .Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });

    // Pumps the window's messages until done holds.
    public static void WaitFor(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            Assert.True(clock.Elapsed < TimeSpan.FromSeconds(30), "timed out");
            Application.DoEvents();
            Thread.Sleep(10);
        }
    }
}
