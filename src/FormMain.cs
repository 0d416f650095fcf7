/*
 * The form runs a list of environment checks from a diagnostic service, shows each check's outcome
 * in its own row, and then reports a combined verdict through a result reporter. The constructor
 * builds the controls and one row per check, then gathers the MAC address on a background task
 * when the form loads. The start button stays disabled until that task finishes. A run resets the
 * rows, executes every check with start and completion callbacks, and then shows the verdict,
 * saves a file and sends a message.
 */
using System.ComponentModel;
using System.Drawing;

namespace TaxAutoCheck;

public class FormMain : Form
{
    private readonly IDiagnosticService _diagnosticService;
    private readonly IResultReporter _resultReporter;
    private IContainer? components = null;
    private Panel pnlHeader = null!;
    private Label lblTitle = null!;
    private Label lblVersion = null!;
    private Panel pnlInfo = null!;
    private Label lblNameKey = null!;
    private TextBox _txtName = null!;
    private Label lblContactKey = null!;
    private TextBox _txtContact = null!;
    private Label lblMacKey = null!;
    private Label _lblMac = null!;
    private Panel _pnlChecks = null!;
    private ProgressBar _progress = null!;
    private Label _lblStatus = null!;
    private Button _btnStart = null!;
    private Button btnClose = null!;
    private Panel _pnlResult = null!;
    private Label _lblVerdict = null!;
    private Label _lblSendMsg = null!;
    private Label _lblSendNote = null!;
    /// <summary>
    /// These three lists run parallel to the service's Items list, with entry i in each belonging
    /// to Items[i]; every row method indexes them this way.
    /// </summary>
    private readonly List<Label> _rowIcons = new();
    private readonly List<Label> _rowDetails = new();
    private readonly List<LinkLabel> _rowLinks = new();
    /// <summary>
    /// This is set in the same UI step that enables the start button, so any run sees either the
    /// collected address or the fallback value.
    /// </summary>
    private string _mac = "";

    public FormMain(
        IDiagnosticService? diagnosticService = null,
        IResultReporter? resultReporter = null)
    {
        // When no service or reporter is injected, the default implementations are created.
        _diagnosticService = diagnosticService ?? new DiagnosticService();
        _resultReporter = resultReporter ?? new ResultReporter();
        InitializeComponent();
        lblVersion.Text = "v1.0";
        _btnStart.Click += BtnStart_Click;
        btnClose.Click += (_, _) => Close();

        // In design mode the constructor stops here, skipping row building and MAC collection.
        if (DesignMode) return;

        BuildCheckRows();

        // MAC 수집
        Load += (_, _) => Task.Run(() =>
        {
            string mac;
            // Any exception falls back to an all-zero address; the text shown below treats a
            // leading "00:00" as a failed collection.
            try { mac = DiagChecker.GetMacAddress(); } catch { mac = "00:00:00:00:00:00"; }
            // Task.Run runs on a pool thread, so the control updates are marshalled back to the UI
            // thread.
            Invoke(() =>
            {
                _mac = mac;
                _lblMac.Text = mac.StartsWith("00:00") ? "(수집 실패)" : mac;
                _btnStart.Enabled = true;
            });
        });
    }

    /// <summary>
    /// The lists and the panel are cleared first, so calling this again does not duplicate rows.
    /// </summary>
    private void BuildCheckRows()
    {
        _rowIcons.Clear();
        _rowDetails.Clear();
        _rowLinks.Clear();
        _pnlChecks.Controls.Clear();

        // Rows start 6 px down and are 56 px apart; the 290 px panel holds five rows.
        int y = 6;
        for (int i = 0; i < _diagnosticService.Items.Count; i++)
        {
            var check = _diagnosticService.Items[i];
            // The for-loop variable is shared across iterations, so the lambda captures this
            // per-iteration copy instead of the final value of i.
            int idx = i;
            var icon    = FormDesign.CreateRowIcon(y);
            var name    = FormDesign.CreateRowNameLabel(check.Name, check.IsRequired, y);
            var desc    = FormDesign.CreateRowDescLabel(check.Description, y);
            var link    = FormDesign.CreateRowLink(check.ActionText, check.ActionUrl, y);

            link.LinkClicked += async (_, _) =>
            {
                // The ChromeDriver row downloads the driver and re-checks in place; every other
                // row opens the URL stored in the link's Tag.
                if (check.Name == "ChromeDriver")
                    await HandleChromeDriverDownloadAsync(idx, link);
                else
                    OpenUrl(link.Tag?.ToString() ?? "");
            };

            _pnlChecks.Controls.AddRange(new Control[] { icon, name, desc, link });
            _rowIcons.Add(icon);
            _rowDetails.Add(desc);
            _rowLinks.Add(link);
            y += 56;
        }
    }

    /// <summary>
    /// Because this is an async void handler, the catch keeps failures from escaping to the message
    /// loop, and the finally block re-enables the button in every case.
    /// </summary>
    private async void BtnStart_Click(object? sender, EventArgs e)
    {
        try
        {
            _btnStart.Enabled = false;
            _pnlResult.Visible = false;
            _progress.Visible = true;
            // Maximum equals the item count, so setting Value to i + 1 fills the bar on the last
            // item; for example, 5 items reach Value 5 at index 4.
            _progress.Maximum = _diagnosticService.Items.Count;
            _progress.Value = 0;
            ResetRows();

            await _diagnosticService.RunAllAsync(
                onStart: i => {
                    _lblStatus.Text = $"검사 중: {_diagnosticService.Items[i].Name}...";
                    _rowIcons[i].Text = "…";
                    _rowIcons[i].ForeColor = Color.FromArgb(180, 180, 180);
                },
                onComplete: i => ApplyRowResult(i));

            _progress.Visible = false;
            _lblStatus.Text = "진단 완료";
            await ShowResultAndSendAsync();
        }
        catch (Exception ex)
        {
            _progress.Visible = false;
            _lblStatus.Text = "오류 발생";
            MessageBox.Show($"진단 중 오류가 발생했습니다.\n{ex.Message}", "오류",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        finally { _btnStart.Enabled = true; }
    }

    private void ResetRows()
    {
        for (int i = 0; i < _diagnosticService.Items.Count; i++)
        {
            _rowIcons[i].Text      = "○";
            _rowIcons[i].ForeColor = Color.FromArgb(180, 180, 180);
            _rowDetails[i].Text    = _diagnosticService.Items[i].Description;
            _rowDetails[i].ForeColor = FormDesign.Gray;
            _rowLinks[i].Visible   = false;
        }
    }

    private void ApplyRowResult(int i)
    {
        var check = _diagnosticService.Items[i];
        // A check whose Result is missing counts as failed.
        bool pass = check.Result?.Pass ?? false;
        // The action link appears only when a check fails and has a URL.
        bool showLink = !pass && !string.IsNullOrEmpty(check.ActionUrl);

        _rowIcons[i].Text      = pass ? "●" : "✕";
        // A pass shows green; a failure shows red if the check is required and orange otherwise.
        _rowIcons[i].ForeColor = pass ? FormDesign.Green : check.IsRequired ? FormDesign.Red : Color.Orange;
        _rowDetails[i].Text    = check.Result?.Detail ?? "";
        _rowDetails[i].ForeColor = pass ? Color.FromArgb(60,60,60) : check.IsRequired ? FormDesign.Red : Color.DarkOrange;
        _rowLinks[i].Visible   = showLink;
        // RunAllAsync finishes the checks in order, so check i done means i + 1 done.
        _progress.Value        = i + 1;
    }

    // ── 결과 판정 + 텔레그램 전송
    private async Task ShowResultAndSendAsync()
    {
        var items = _diagnosticService.Items;
        // All returns true on an empty sequence, so with no required checks the verdict is a pass.
        bool allRequired = items.Where(c => c.IsRequired).All(c => c.Result?.Pass ?? false);

        string name = _txtName.Text.Trim();
        string contact  = _txtContact.Text.Trim();

        // 판정 표시
        _pnlResult.Visible = true;
        if (allRequired)
        {
            _lblVerdict.Text      = "✅  구매 가능 — 환경 조건을 모두 충족합니다.";
            _lblVerdict.ForeColor = FormDesign.Green;
            _pnlResult.BackColor  = Color.FromArgb(232, 245, 233);
        }
        else
        {
            // Failed required checks are listed by name, separated by commas.
            var fail = items.Where(c => c.IsRequired && c.Result?.Pass == false)
                            .Select(c => c.Name).ToList();
            _lblVerdict.Text      = $"❌  부적합 — {string.Join(", ", fail)} 해결 필요";
            _lblVerdict.ForeColor = FormDesign.Red;
            _pnlResult.BackColor  = Color.FromArgb(255, 235, 238);
        }

        // 텔레그램 전송
        _lblSendMsg.Text = "진단 결과를 개발자에게 전송 중...";

        string msg = _resultReporter.BuildHtmlMessage(items, _mac, name, contact, allRequired);
        // A null path means nothing was saved, which leaves saveNote empty.
        string? filePath = _resultReporter.SaveToFile(items, _mac, name, contact, allRequired);

        bool sent = await _resultReporter.SendTelegramAsync(msg);

        string saveNote = filePath != null
            ? $"  |  💾 {System.IO.Path.GetFileName(filePath)}"
            : "";

        // The text depends on both the verdict and the send outcome; the two failure branches show
        // the same text.
        _lblSendMsg.Text = allRequired
            ? (sent
                ? $"✔ 전송 완료 — 라이선스 발급까지 곧 연락드리겠습니다.{saveNote}"
                : $"⚠ 전송 실패 — support@helpdesk.example 으로 화면 캡처 후 문의.{saveNote}")
            : (sent
                ? $"✔ 전송 완료 — 해결 후 재진단 또는 support@helpdesk.example 문의.{saveNote}"
                : $"⚠ 전송 실패 — support@helpdesk.example 으로 화면 캡처 후 문의.{saveNote}");
    }

    // ChromeDriver 바로 다운로드 처리
    private async Task HandleChromeDriverDownloadAsync(int idx, LinkLabel lnk)
    {
        // The original text is kept for restoring after a failed download, and the link is
        // disabled so repeated clicks cannot start parallel downloads.
        string origText = lnk.Text;
        lnk.Text = "다운로드 중...";
        lnk.Enabled = false;

        // The driver is downloaded into the application's base directory.
        bool ok = await ChromeDriverDownloader.DownloadAsync(AppDomain.CurrentDomain.BaseDirectory);

        if (ok)
        {
            // 다운로드 후 재진단
            var run = _diagnosticService.Items[idx].Run;
            // Only this one check is re-run, on the thread pool; a missing Run delegate produces a
            // failed result instead.
            var result = run != null
                ? await Task.Run(run)
                : new CheckResult(false, "진단 항목 없음");
            _diagnosticService.Items[idx].Result = result;
            ApplyRowResult(idx);
            // This overrides the visibility that ApplyRowResult set, so the link depends only on
            // the new pass result.
            _rowLinks[idx].Visible = !result.Pass;
        }
        else
        {
            lnk.Text = origText;
            lnk.Enabled = true;
        }
    }

    /// <summary>
    /// Empty URLs are ignored, shell execution lets the OS open the URL with its default handler,
    /// and any launch error is swallowed.
    /// </summary>
    private static void OpenUrl(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        try { System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true }); }
        catch (Exception) { }
    }
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null) components.Dispose();
        base.Dispose(disposing);
    }

    #region UI 코드 (Designer 역할)

    /// <summary>
    /// All controls are built in code at fixed pixel positions, with layout suspended until the
    /// end. The start button begins disabled, and the progress bar and result panel begin hidden.
    /// </summary>
    private void InitializeComponent()
    {
        pnlHeader  = new Panel();
        lblTitle   = new Label();
        lblVersion = new Label();
        pnlInfo    = new Panel();
        lblNameKey    = new Label();
        _txtName      = new TextBox();
        lblContactKey = new Label();
        _txtContact   = new TextBox();
        lblMacKey  = new Label();
        _lblMac    = new Label();
        _pnlChecks = new Panel();
        _progress  = new ProgressBar();
        _lblStatus = new Label();
        _btnStart  = new Button();
        btnClose   = new Button();
        _pnlResult = new Panel();
        _lblVerdict = new Label();
        _lblSendMsg = new Label();
        _lblSendNote = new Label();

        pnlHeader.SuspendLayout();
        pnlInfo.SuspendLayout();
        _pnlResult.SuspendLayout();
        SuspendLayout();

        // pnlHeader
        pnlHeader.BackColor = Color.FromArgb(25, 118, 210);
        pnlHeader.Controls.Add(lblVersion);
        pnlHeader.Controls.Add(lblTitle);
        pnlHeader.Location = new Point(0, 0);
        pnlHeader.Name = "pnlHeader";
        pnlHeader.Size = new Size(520, 58);
        pnlHeader.TabIndex = 0;

        // lblTitle
        lblTitle.AutoSize = false;
        lblTitle.Font = new Font("맑은 고딕", 14f, FontStyle.Bold);
        lblTitle.ForeColor = Color.White;
        lblTitle.Location = new Point(16, 0);
        lblTitle.Name = "lblTitle";
        lblTitle.Size = new Size(488, 48);
        lblTitle.Text = "TaxAutoDown  구매 전 환경 진단";
        lblTitle.TextAlign = ContentAlignment.MiddleLeft;
        lblTitle.TabIndex = 0;

        // lblVersion
        lblVersion.AutoSize = true;
        lblVersion.Font = new Font("맑은 고딕", 9f);
        lblVersion.ForeColor = Color.FromArgb(200, 230, 255);
        lblVersion.Location = new Point(460, 38);
        lblVersion.Name = "lblVersion";
        lblVersion.Text = "v1.0";
        lblVersion.TabIndex = 1;

        // pnlInfo (이름 입력)
        pnlInfo.BackColor = Color.FromArgb(245, 248, 255);
        pnlInfo.BorderStyle = BorderStyle.FixedSingle;
        pnlInfo.Controls.Add(_lblMac);
        pnlInfo.Controls.Add(lblMacKey);
        pnlInfo.Controls.Add(_txtContact);
        pnlInfo.Controls.Add(lblContactKey);
        pnlInfo.Controls.Add(_txtName);
        pnlInfo.Controls.Add(lblNameKey);
        pnlInfo.Location = new Point(12, 66);
        pnlInfo.Name = "pnlInfo";
        pnlInfo.Size = new Size(496, 80);
        pnlInfo.TabIndex = 1;

        // lblNameKey
        lblNameKey.AutoSize = false;
        lblNameKey.Font = new Font("맑은 고딕", 10f);
        lblNameKey.ForeColor = Color.FromArgb(60, 60, 60);
        lblNameKey.Location = new Point(10, 12);
        lblNameKey.Name = "lblNameKey";
        lblNameKey.Size = new Size(60, 26);
        lblNameKey.Text = "이  름 :";
        lblNameKey.TextAlign = ContentAlignment.MiddleRight;
        lblNameKey.TabIndex = 0;

        // _txtName
        _txtName.Font = new Font("맑은 고딕", 10f);
        _txtName.Location = new Point(76, 10);
        _txtName.Name = "_txtName";
        new ToolTip().SetToolTip(_txtName, "홍길동 (선택)");
        _txtName.Size = new Size(160, 26);
        _txtName.TabIndex = 1;

        // lblContactKey
        lblContactKey.AutoSize = false;
        lblContactKey.Font = new Font("맑은 고딕", 10f);
        lblContactKey.ForeColor = Color.FromArgb(60, 60, 60);
        lblContactKey.Location = new Point(258, 12);
        lblContactKey.Name = "lblContactKey";
        lblContactKey.Size = new Size(60, 26);
        lblContactKey.Text = "이메일 :";
        lblContactKey.TextAlign = ContentAlignment.MiddleRight;
        lblContactKey.TabIndex = 2;

        // _txtContact
        _txtContact.Font = new Font("맑은 고딕", 10f);
        _txtContact.Location = new Point(324, 10);
        _txtContact.Name = "_txtContact";
        new ToolTip().SetToolTip(_txtContact, "example@email.com (선택)");
        _txtContact.Size = new Size(158, 26);
        _txtContact.TabIndex = 3;

        // lblMacKey
        lblMacKey.AutoSize = false;
        lblMacKey.Font = new Font("맑은 고딕", 10f, FontStyle.Bold);
        lblMacKey.ForeColor = Color.FromArgb(60, 60, 60);
        lblMacKey.Location = new Point(10, 46);
        lblMacKey.Name = "lblMacKey";
        lblMacKey.Size = new Size(60, 26);
        lblMacKey.Text = "MAC :";
        lblMacKey.TextAlign = ContentAlignment.MiddleRight;
        lblMacKey.TabIndex = 4;

        // _lblMac
        _lblMac.AutoSize = false;
        _lblMac.Font = new Font("맑은 고딕", 10f);
        _lblMac.ForeColor = Color.FromArgb(120, 120, 120);
        _lblMac.Location = new Point(76, 46);
        _lblMac.Name = "_lblMac";
        _lblMac.Size = new Size(300, 26);
        _lblMac.TextAlign = ContentAlignment.MiddleLeft;
        _lblMac.Text = "수집 중...";
        _lblMac.TabIndex = 5;

        // _pnlChecks
        _pnlChecks.BackColor = Color.White;
        _pnlChecks.BorderStyle = BorderStyle.FixedSingle;
        _pnlChecks.Location = new Point(12, 154);
        _pnlChecks.Name = "_pnlChecks";
        _pnlChecks.Size = new Size(496, 290);
        _pnlChecks.TabIndex = 2;

        // _progress
        _progress.Location = new Point(12, 454);
        _progress.Name = "_progress";
        _progress.Size = new Size(380, 18);
        _progress.Style = ProgressBarStyle.Continuous;
        _progress.TabIndex = 3;
        _progress.Visible = false;

        // _lblStatus
        _lblStatus.AutoSize = false;
        _lblStatus.Font = new Font("맑은 고딕", 9f);
        _lblStatus.ForeColor = Color.FromArgb(120, 120, 120);
        _lblStatus.Location = new Point(12, 474);
        _lblStatus.Name = "_lblStatus";
        _lblStatus.Size = new Size(496, 20);
        _lblStatus.Text = "";
        _lblStatus.TabIndex = 4;

        // _btnStart
        _btnStart.BackColor = Color.FromArgb(25, 118, 210);
        _btnStart.Cursor = Cursors.Hand;
        _btnStart.Enabled = false;
        _btnStart.FlatStyle = FlatStyle.Flat;
        _btnStart.FlatAppearance.BorderSize = 0;
        _btnStart.Font = new Font("맑은 고딕", 11f, FontStyle.Bold);
        _btnStart.ForeColor = Color.White;
        _btnStart.Location = new Point(12, 498);
        _btnStart.Name = "_btnStart";
        _btnStart.Size = new Size(120, 40);
        _btnStart.TabIndex = 5;
        _btnStart.Text = "진단 시작";
        _btnStart.UseVisualStyleBackColor = false;

        // btnClose
        btnClose.BackColor = Color.FromArgb(96, 96, 96);
        btnClose.Cursor = Cursors.Hand;
        btnClose.FlatStyle = FlatStyle.Flat;
        btnClose.FlatAppearance.BorderSize = 0;
        btnClose.Font = new Font("맑은 고딕", 11f);
        btnClose.ForeColor = Color.White;
        btnClose.Location = new Point(388, 498);
        btnClose.Name = "btnClose";
        btnClose.Size = new Size(120, 40);
        btnClose.TabIndex = 6;
        btnClose.Text = "닫기";
        btnClose.UseVisualStyleBackColor = false;

        // _lblSendNote
        _lblSendNote.AutoSize = false;
        _lblSendNote.Font = new Font("맑은 고딕", 8.5f);
        _lblSendNote.ForeColor = Color.FromArgb(150, 150, 150);
        _lblSendNote.Location = new Point(12, 542);
        _lblSendNote.Name = "_lblSendNote";
        _lblSendNote.Size = new Size(496, 16);
        _lblSendNote.Text = "※ 진단 결과는 라이선스 발급을 위해 개발자에게 자동으로 전송됩니다.";
        _lblSendNote.TabIndex = 8;

        // _pnlResult
        _pnlResult.BackColor = Color.FromArgb(245, 248, 255);
        _pnlResult.BorderStyle = BorderStyle.FixedSingle;
        _pnlResult.Controls.Add(_lblSendMsg);
        _pnlResult.Controls.Add(_lblVerdict);
        _pnlResult.Location = new Point(12, 562);
        _pnlResult.Name = "_pnlResult";
        _pnlResult.Size = new Size(496, 80);
        _pnlResult.TabIndex = 7;
        _pnlResult.Visible = false;

        // _lblVerdict
        _lblVerdict.AutoSize = false;
        _lblVerdict.Font = new Font("맑은 고딕", 13f, FontStyle.Bold);
        _lblVerdict.Location = new Point(6, 4);
        _lblVerdict.Name = "_lblVerdict";
        _lblVerdict.Size = new Size(490, 36);
        _lblVerdict.TextAlign = ContentAlignment.MiddleLeft;
        _lblVerdict.TabIndex = 0;

        // _lblSendMsg
        _lblSendMsg.AutoSize = false;
        _lblSendMsg.Font = new Font("맑은 고딕", 9f);
        _lblSendMsg.ForeColor = Color.FromArgb(120, 120, 120);
        _lblSendMsg.Location = new Point(6, 44);
        _lblSendMsg.Name = "_lblSendMsg";
        _lblSendMsg.Size = new Size(490, 36);
        _lblSendMsg.TextAlign = ContentAlignment.MiddleLeft;
        _lblSendMsg.TabIndex = 1;

        // FormMain
        BackColor       = Color.White;
        ClientSize      = new Size(520, 656);
        Controls.Add(_pnlResult);
        Controls.Add(_lblSendNote);
        Controls.Add(btnClose);
        Controls.Add(_btnStart);
        Controls.Add(_lblStatus);
        Controls.Add(_progress);
        Controls.Add(_pnlChecks);
        Controls.Add(pnlInfo);
        Controls.Add(pnlHeader);
        Font            = new Font("맑은 고딕", 10f);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox     = false;
        Name            = "FormMain";
        StartPosition   = FormStartPosition.CenterScreen;
        Text            = "TaxAutoDown — 구매 전 환경 진단";

        pnlHeader.ResumeLayout(false);
        pnlHeader.PerformLayout();
        pnlInfo.ResumeLayout(false);
        pnlInfo.PerformLayout();
        _pnlResult.ResumeLayout(false);
        ResumeLayout(false);
    }

    #endregion
}
