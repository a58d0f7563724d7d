/*
 * Supplies the shared look of the dialogs: a fixed set of colours, lazily built fonts and DPI
 * scaling, plus four WinForms controls that use them. Palette and Layout hold static, process-wide
 * state: a bitmap cache keyed by kind and size, a DPI factor measured once, and font instances
 * made on first use and then reused. The controls pass their pixel sizes through Layout.Scale, so
 * their metrics grow with screen DPI, and they take colours from Palette. TextBoxPanel,
 * ListItemRow and RoundedPanel paint themselves with double buffering, draw their own borders in
 * OnPaint and repaint on every resize.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Windows.Forms;
using App.Localization;

// Shared UI: palette, typography and custom controls.

namespace App.Dialogs {

internal static class Palette
{
    public const string AppSeed = "Arko Seed";
    /// <summary>
    /// Holds one Bitmap per packed key for the life of the process; every caller asking for the
    /// same kind and size gets the same instance, so callers must not dispose or change it.
    /// </summary>
    private static readonly Dictionary<long, Bitmap> BitmapCache = new Dictionary<long, Bitmap>();

    // Rendered bitmap, cached per (kind, size); an empty bitmap if rendering throws.
    public static Bitmap LoadBitmap(Precision kind, int sz = 24)
    {
        // Packs kind above bit 16 and the size below it; for example, kind 2 at size 24 gives
        // 131072 | 24 = 131096.
        long key = ((long)(int)kind << 16) | (uint)sz;
        // The lock makes lookup, render and store one step, so two threads asking for the same key
        // render it only once.
        lock (BitmapCache)
        {
            if (BitmapCache.TryGetValue(key, out Bitmap hit)) return hit;
            try { hit = IconPainter.RenderBitmap(kind, sz); }
            catch (Exception ex) { Logger.LogException(ex); hit = new Bitmap(sz, sz); }
            // A failed render is cached too, so later calls for that key get the blank bitmap
            // without rendering again.
            BitmapCache[key] = hit;
            return hit;
        }
    }

    /// <summary>
    /// Interpolates each channel linearly, alpha included: u = 0 gives a and u = 1 gives b.
    /// Blending oat (240,238,230) toward cream (232,230,220) at 0.5 gives (236,234,225). A u
    /// outside 0..1 can push a channel past 0..255, and then Color.FromArgb throws.
    /// </summary>
    public static Color Blend(Color a, Color b, double u)
    {
        return Color.FromArgb(
            (int)Math.Round(a.A + (b.A - a.A) * u),
            (int)Math.Round(a.R + (b.R - a.R) * u),
            (int)Math.Round(a.G + (b.G - a.G) * u),
            (int)Math.Round(a.B + (b.B - a.B) * u));
    }
    /// <summary>
    /// Four of these colours come from IconPainter, so icons and dialogs share ink, paper, muted
    /// and accent tones; the rest are fixed RGB values.
    /// </summary>
    public static readonly Color Foreground = IconPainter.InkColor;
    public static readonly Color TextDark = Color.FromArgb(61, 61, 58);       // charcoal     #3D3D3A
    public static readonly Color Surface = IconPainter.PaperColor;
    public static readonly Color Background = Color.FromArgb(240, 238, 230);    // oat          #F0EEE6
    public static readonly Color Border = Color.FromArgb(232, 230, 220);    // cream        #E8E6DC — hairlines
    public static readonly Color Accent = IconPainter.MutedColor;
    public static readonly Color TextMuted = Color.FromArgb(115, 114, 108);    // stone        #73726C
    public static readonly Color Primary = IconPainter.AccentColor;
    public static readonly Color PrimaryDark = Color.FromArgb(193, 95, 60);       // terracotta   #C15F3C
    public static readonly Color Success = Color.FromArgb(120, 140, 93);     // sage         #788C5D
    public static readonly Color Info = Color.FromArgb(106, 155, 204);    // sky          #6A9BCC
}

internal static class Layout
{
    /// <summary>
    /// Zero means not yet measured; after the first call the value is kept, so later DPI changes
    /// are not picked up.
    /// </summary>
    private static float dpiScale;
    // Scale factor (>= 1) from the screen's current DPI.
    public static float DpiScale()
    {
        if (dpiScale > 0f) return dpiScale;
        // FromHwnd(IntPtr.Zero) gives a Graphics for the screen; 144 DPI yields 1.5, while 72 DPI
        // is clamped up to 1.
        try { using (Graphics g = Graphics.FromHwnd(IntPtr.Zero)) dpiScale = Math.Max(1f, g.DpiX / 96f); }
        catch (Exception) { dpiScale = 1f; }
        return dpiScale;
    }
    /// <summary>
    /// Rounds with Math.Round's default round-half-to-even rule: 30 px at scale 1.25 is 37.5 and
    /// becomes 38.
    /// </summary>
    public static int Scale(int px) => (int)Math.Round(px * DpiScale());
    public static float Scale(float px) => px * DpiScale();
    // Left/top/right/bottom — scaled together.
    public static Padding MakePadding(int l, int t, int r, int b) => new Padding(Scale(l), Scale(t), Scale(r), Scale(b));
    /// <summary>
    /// Each font is created on first request and then reused; the instances are shared, so callers
    /// must not dispose them.
    /// </summary>
    private static Font titleFont, smallFont, bodyFont, captionFont, subtitleFont;

    public static Font TitleFont() => titleFont ?? (titleFont = new Font(StringTable.GetString0(), 15f, FontStyle.Regular));
    public static Font SmallFont() => smallFont ?? (smallFont = new Font(StringTable.GetString1(), 9f));
    public static Font BodyFont() => bodyFont ?? (bodyFont = new Font(StringTable.GetString2(), 10f));
    public static Font CaptionFont() => captionFont ?? (captionFont = new Font(StringTable.GetString2(), 7.5f));
    public static Font SubtitleFont() => subtitleFont ?? (subtitleFont = new Font(StringTable.GetString3(), 10.5f));

    public static GraphicsPath RoundedRectPath(RectangleF rect, float radius)
    {
        GraphicsPath path = new GraphicsPath();
        // d is the corner diameter, capped at the shorter side; a radius of half the shorter side
        // or more gives a pill with fully round ends.
        float d = Math.Min(2f * radius, Math.Min(rect.Width, rect.Height));
        // Arcs run clockwise from the top-left corner, and the path joins them with straight
        // edges; the caller owns the returned path and must dispose it.
        path.AddArc(rect.Left, rect.Top, d, d, 180f, 90f);
        path.AddArc(rect.Right - d, rect.Top, d, d, 270f, 90f);
        path.AddArc(rect.Right - d, rect.Bottom - d, d, d, 0f, 90f);
        path.AddArc(rect.Left, rect.Bottom - d, d, d, 90f, 90f);
        path.CloseFigure();
        return path;
    }
}

internal sealed class StyledButton : Button
{
    public enum ButtonVariant { Primary, Secondary, Ghost }
    /// <summary>
    /// Shared by all primary buttons and created when the first one is built.
    /// </summary>
    private static Font primaryFont;

    public StyledButton(string text, ButtonVariant kind = ButtonVariant.Secondary)
    {
        Text = text;
        AutoSize = true;
        AutoSizeMode = AutoSizeMode.GrowAndShrink;
        // AutoSize fits the button to its text, but the height never drops below 30 scaled pixels.
        MinimumSize = new Size(0, App.Dialogs.Layout.Scale(30));
        Padding = App.Dialogs.Layout.MakePadding(10, 2, 10, 2);
        Margin = App.Dialogs.Layout.MakePadding(0, 0, 8, 0);
        FlatStyle = FlatStyle.Flat;
        UseVisualStyleBackColor = false;
        Cursor = Cursors.Hand;
        Font = kind == ButtonVariant.Primary ? primaryFont ?? (primaryFont = new Font(StringTable.GetString2(), 9f)) : App.Dialogs.Layout.SmallFont();

        switch (kind)
        {
            case ButtonVariant.Primary: // filled call to action
                BackColor = Palette.Primary;
                ForeColor = Color.White;
                FlatAppearance.BorderSize = 0;
                FlatAppearance.MouseOverBackColor = Palette.PrimaryDark;
                // The pressed state darkens the hover colour a further 15% toward the foreground
                // ink.
                FlatAppearance.MouseDownBackColor = Palette.Blend(Palette.PrimaryDark, Palette.Foreground, 0.15);
                break;
            case ButtonVariant.Secondary: // outlined
                BackColor = Color.White;
                ForeColor = Palette.Foreground;
                // The outline is the hairline colour pushed 18% toward the ink so it shows on
                // white; TextBoxPanel uses the same blend for its idle frame.
                FlatAppearance.BorderColor = Palette.Blend(Palette.Border, Palette.Foreground, 0.18);
                FlatAppearance.BorderSize = 1;
                FlatAppearance.MouseOverBackColor = Palette.Background;
                FlatAppearance.MouseDownBackColor = Palette.Border;
                break;
            default: // ghost — toolbar link
                BackColor = Palette.Surface;
                ForeColor = Palette.TextDark;
                FlatAppearance.BorderSize = 0;
                FlatAppearance.MouseOverBackColor = Palette.Background;
                FlatAppearance.MouseDownBackColor = Palette.Border;
                break;
        }
    }

    // No dotted focus frame.
    protected override bool ShowFocusCues => false;
}

internal sealed class TextBoxPanel : Panel
{
    public readonly TextBox Input;

    public TextBoxPanel(int width)
    {
        // The inner box has no border of its own; the panel paints the frame around it.
        Input = new TextBox { BorderStyle = BorderStyle.None, BackColor = Color.White };
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Color.White;
        Size = new Size(width, App.Dialogs.Layout.Scale(30));
        Cursor = Cursors.IBeam;
        Controls.Add(Input);
        // A change of focus repaints the panel, so the frame switches between the accent colour
        // and the idle colour.
        Input.GotFocus += (s, u) => Invalidate();
        Input.LostFocus += (s, u) => Invalidate();
        // A click on the padding around the box moves focus into it.
        Click += (s, u) => Input.Focus();
    }

    // Internal rect derived from the (already DPI-scaled) Size at layout time, not
    // hardcoded client offsets.
    protected override void OnLayout(LayoutEventArgs e)
    {
        base.OnLayout(e);
        int padX = App.Dialogs.Layout.Scale(9);
        // Centres the box vertically and insets it 9 scaled pixels on each side; with Height 30
        // and a PreferredHeight of 20, the top is 5.
        Input.SetBounds(padX, (Height - Input.PreferredHeight) / 2, Width - 2 * padX, Input.PreferredHeight);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor); // white well
        // Width - 1 and Height - 1 keep the right and bottom edges of the 1-pixel frame inside the
        // client area.
        using (Pen pen = new Pen(Input.Focused ? Palette.Primary : Palette.Blend(Palette.Border, Palette.Foreground, 0.18)))
            e.Graphics.DrawRectangle(pen, 0, 0, Width - 1, Height - 1);
    }
}

// List row: the icon on the left, a caption over the name, the code name right-aligned,
// and a hairline along the bottom edge.
internal sealed class ListItemRow : Control
{
    private readonly Precision kind;
    private readonly string codeName;

    public ListItemRow(Precision kind, string codeName)
    {
        this.kind = kind; this.codeName = codeName;
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Palette.Surface;
        Height = App.Dialogs.Layout.Scale(76);
        // Because each row is docked to the top, rows added to the same parent stack one under
        // another.
        Dock = DockStyle.Top;
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        g.Clear(BackColor);

        // icon on the left
        float iconSz = App.Dialogs.Layout.Scale(44f);
        float padX = App.Dialogs.Layout.Scale(20f);
        IconPainter.DrawIcon(g, kind, new RectangleF(padX, (Height - iconSz) / 2f, iconSz, iconSz), true);

        // caption over the name
        string name = IconPainter.GetLabel(kind).Replace(StringTable.GetString4(), StringTable.GetString5());
        SizeF subBox = g.MeasureString(StringTable.GetString6(), App.Dialogs.Layout.CaptionFont());
        SizeF nameBox = g.MeasureString(name, App.Dialogs.Layout.TitleFont());
        // The negative gap pulls the name 3 scaled pixels up under the caption, so the two lines
        // sit closer.
        float twoLineGap = App.Dialogs.Layout.Scale(-3f);
        float lines = subBox.Height + twoLineGap + nameBox.Height;
        // Centres the caption-and-name block vertically, using the measured heights, which depend
        // on the fonts and the DPI scale.
        float textTop = (Height - lines) / 2f;
        float textLeft = padX + iconSz + App.Dialogs.Layout.Scale(10f);

        using (SolidBrush dark = new SolidBrush(Palette.Foreground))
        using (SolidBrush red = new SolidBrush(Palette.Primary))
        {
            g.DrawString(StringTable.GetString6(), App.Dialogs.Layout.CaptionFont(), red, textLeft + App.Dialogs.Layout.Scale(2f), textTop);
            g.DrawString(name, App.Dialogs.Layout.TitleFont(), dark, textLeft, textTop + subBox.Height + twoLineGap);
        }

        // The code name is skipped when it is null or empty; otherwise it is right-aligned and
        // vertically centred in a rectangle that ends 22 scaled pixels short of the right edge.
        if (!string.IsNullOrEmpty(codeName))
            using (SolidBrush dark = new SolidBrush(Palette.TextMuted))
            using (StringFormat right = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center })
                g.DrawString(codeName, App.Dialogs.Layout.SmallFont(), dark, new RectangleF(0, 0, Width - App.Dialogs.Layout.Scale(22f), Height), right);

        // hairline under the card
        using (Pen pen = new Pen(Palette.Border))
            g.DrawLine(pen, 0, Height - 1, Width, Height - 1);
    }
}

// Rounded card with a coloured pill along the left edge.
internal sealed class RoundedPanel : Panel
{
    /// <summary>
    /// This colours the pill, not the outline of the card.
    /// </summary>
    private Color borderColor = Palette.Primary; // pill colour
    public RoundedPanel()
    {
        SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
        BackColor = Palette.Surface;
        Padding = App.Dialogs.Layout.MakePadding(16, 10, 12, 10); // the left gutter the pill sits in
    }

    public Color BorderColor
    {
        get => borderColor;
        // Setting the colour repaints the panel, so the pill changes at once.
        set { borderColor = value; Invalidate(); }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics g = e.Graphics;
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Clearing with Surface fills the corners left outside the rounded card.
        g.Clear(BackColor);
        // The half-pixel offset centres the 1-pixel pen on pixel rows, and shrinking by 1.5 keeps
        // the right and bottom strokes inside the client area.
        using (GraphicsPath card = App.Dialogs.Layout.RoundedRectPath(new RectangleF(0.5f, 0.5f, Width - 1.5f, Height - 1.5f), App.Dialogs.Layout.Scale(8f)))
        using (SolidBrush fill = new SolidBrush(Palette.Background))
        using (Pen ring = new Pen(Palette.Border))
        {
            g.FillPath(fill, card);
            g.DrawPath(ring, card);
        }
        // The pill is 3.5 scaled pixels wide with radius 1.75, so both ends are fully round; it
        // sits at x 6, 9 scaled pixels from top and bottom, inside the 16-pixel left padding.
        using (GraphicsPath pill = App.Dialogs.Layout.RoundedRectPath(new RectangleF(App.Dialogs.Layout.Scale(6f), App.Dialogs.Layout.Scale(9f), App.Dialogs.Layout.Scale(3.5f), Height - App.Dialogs.Layout.Scale(18f)), App.Dialogs.Layout.Scale(1.75f)))
        using (SolidBrush fill = new SolidBrush(borderColor))
            g.FillPath(fill, pill);
    }
}
}
