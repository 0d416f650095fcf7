/*
 * Turns the check list and the user's name, contact and MAC into a report. The report is either
 * saved as a text file beside the program or posted as an HTML message through the Telegram Bot
 * API. Both outputs come from one Compose layout and differ only in how headings and user text are
 * wrapped. Failures return null or false instead of throwing, so callers only test the result.
 */
using System.Configuration;
using System.Text;

namespace TaxAutoCheck;

public interface IResultReporter
{
    string BuildHtmlMessage(IReadOnlyList<CheckItem> items, string mac, string name, string contact, bool allRequired);
    string? SaveToFile(IReadOnlyList<CheckItem> items, string mac, string name, string contact, bool allRequired);
    Task<bool> SendTelegramAsync(string text);
}

public class ResultReporter : IResultReporter
{
    public string BuildHtmlMessage(IReadOnlyList<CheckItem> items, string mac, string name, string contact, bool allRequired)
        => Compose(items, mac, name, contact, allRequired, s => $"<b>{s}</b>",
            s => s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));

    public string? SaveToFile(IReadOnlyList<CheckItem> items, string mac, string name, string contact, bool allRequired)
    {
        try
        {
            // The name has second granularity, so two saves in the same second write to the same
            // path. A write error, such as a read-only folder, returns null.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, $"진단결과_{DateTime.Now:yyyyMMdd_HHmmss}.txt");
            File.WriteAllText(path, Compose(items, mac, name, contact, allRequired, s => s, s => s));
            return path;
        }
        catch (Exception) { return null; }
    }

    public async Task<bool> SendTelegramAsync(string text)
    {
        try
        {
            var settings = ConfigurationManager.AppSettings;
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
            // FormUrlEncodedContent encodes the text for the body. With parse_mode HTML the server
            // parses the tags, so malformed markup can bring a non-success reply.
            using var form = new FormUrlEncodedContent(new Dictionary<string, string>
            {
                ["chat_id"] = settings["TelegramChatId"] ?? "",
                ["text"] = text,
                ["parse_mode"] = "HTML",
            });
            // The bot token goes into the URL path after "bot", and a missing setting simply
            // leaves that part empty.
            using var response = await http.PostAsync($"{settings["TelegramApiUrl"]}/bot{settings["TelegramBotToken"]}/sendMessage", form);
            // Only a success status returns true. Timeouts and connection failures end in the
            // catch.
            return response.IsSuccessStatusCode;
        }
        catch (Exception) { return false; }
    }

    // One layout for both: the message marks headings in bold and escapes user text, the file keeps it plain.
    private static string Compose(IReadOnlyList<CheckItem> items, string mac, string name, string contact, bool allRequired,
        Func<string, string> bold, Func<string, string> text)
    {
        var sb = new StringBuilder();
        sb.AppendLine(bold(allRequired ? "✅ 구매 가능" : "❌ 부적합"));
        sb.AppendLine($"이름: {text(name)}");
        sb.AppendLine($"이메일: {text(contact)}");
        sb.AppendLine($"MAC: {text(mac)}");
        sb.AppendLine($"시각: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
        sb.AppendLine();
        sb.AppendLine(bold("진단 항목"));
        foreach (var c in items)
            sb.AppendLine($"{(c.Result?.Pass == true ? "●" : "✕")} {text(c.Name)}{(c.IsRequired ? "" : " (선택)")}: {text(c.Result?.Detail ?? "")}");
        return sb.ToString();
    }
}
