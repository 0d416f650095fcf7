/*
 * Factory methods that build the four controls of one check row: a status icon, a bold name, a
 * grey description and a hidden action link. Each takes the row's top y and applies fixed offsets
 * from it, so a caller places a whole row by passing y alone. Gray colours the description, while
 * Green and Red are public for other code to use.
 */
using System.Drawing;

namespace TaxAutoCheck;

// Controls of one check row in FormMain's 496 px wide panel; rows are 56 px apart.
public static class FormDesign
{
    public static readonly Color Gray  = Color.FromArgb(120, 120, 120);
    public static readonly Color Green = Color.FromArgb(46, 125, 50);
    public static readonly Color Red   = Color.FromArgb(198, 40, 40);

    public static Label CreateRowIcon(int y) => new()
    {
        AutoSize = false,
        Font = new Font("맑은 고딕", 14f),
        ForeColor = Color.FromArgb(180, 180, 180),
        Location = new Point(8, y),
        Size = new Size(28, 28),
        Text = "○",
        TextAlign = ContentAlignment.MiddleCenter,
    };

    public static Label CreateRowNameLabel(string name, bool isRequired, int y) => new()
    {
        AutoSize = false,
        Font = new Font("맑은 고딕", 10f, FontStyle.Bold),
        ForeColor = Color.FromArgb(60, 60, 60),
        Location = new Point(40, y + 2),
        Size = new Size(300, 24),
        Text = isRequired ? name : $"{name} (선택)",
        TextAlign = ContentAlignment.MiddleLeft,
    };

    public static Label CreateRowDescLabel(string text, int y) => new()
    {
        AutoSize = false,
        Font = new Font("맑은 고딕", 9f),
        ForeColor = Gray,
        Location = new Point(40, y + 26),
        Size = new Size(444, 24),
        Text = text,
        TextAlign = ContentAlignment.MiddleLeft,
    };

    /// <summary>
    /// The link sits at the right: x 384 plus width 100 ends at 484, the same right edge as the
    /// description label (40 + 444). The URL is kept in Tag, and the link starts hidden.
    /// </summary>
    public static LinkLabel CreateRowLink(string text, string url, int y) => new()
    {
        AutoSize = false,
        Font = new Font("맑은 고딕", 9f),
        Location = new Point(384, y + 6),
        Size = new Size(100, 20),
        Tag = url,
        Text = text,
        Visible = false,
    };
}
