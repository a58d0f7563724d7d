/*
 * Renders a pie menu onto a Graphics at one scale, using fonts and a string format created in the
 * constructor and freed in Dispose. Draw takes the layout from the interaction. It paints each
 * slice first, then the centre disc with a pointer arc toward the last angle, then the title pill
 * on top. Each slice gets a fill, a clipped header band and its cells, then an outline and its
 * header glyph and text. Each cell gets a hover or selection fill or separator lines, an optional
 * direction digit, icons or dotted placeholders, and its label, with icons and label centred as a
 * block. Static helpers find a symbol font once per process and turn icon names into glyphs.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Drawing.Text;
using PieMenu.Model;

namespace App.Core;

using System;
using System.Collections.Generic;
using System.Linq;

// Draws a pie (PieInteraction) and measures its text: one instance per scale.
internal sealed class IconLoader : IDisposable
{
    /// <summary>
    /// Base sizes are in pixels at scale 1 and are multiplied by the scale.
    /// </summary>
    private const float FontSizeBase = 12.0f;
    private const float HintSizeBase = 10.0f;
    private const float CornerBase = 4.0f;
    /// <summary>
    /// Degrees of arc drawn, centred on the last pointer angle.
    /// </summary>
    private const float PointerSweep = 45.0f;
    /// <summary>
    /// Alpha out of 255 for the slice, centre and title fills.
    /// </summary>
    private const byte SurfaceAlpha = 242;

    // Symbol fonts tried for group glyphs, first installed one wins.
    private static readonly string[] GlyphFamilies =
    {
        "Segoe UI Symbol",
        "Segoe UI",
        "DejaVu Sans",
        "Noto Sans Symbols2",
        "Symbola"
    };

    // Icon presets: the first word of a group's icon picks its glyph.
    private static readonly Dictionary<string, string> Glyphs =
        new(StringComparer.OrdinalIgnoreCase)
        {
            ["Point"] = "\u25CF",
            ["Vector"] = "\u2197",
            ["Line"] = "\u2571",
            ["Curve"] = "\u223F",
            ["Surface"] = "\u25B1",
            ["Brep"] = "\u25C6",
            ["Mesh"] = "\u25A6",
            ["Transform"] = "\u21BB",
            ["Move"] = "\u21C4",
            ["Math"] = "\u2211",
            ["Number"] = "#",
            ["Domain"] = "\u2194",
            ["List"] = "\u2630",
            ["Tree"] = "\u22D4",
            ["Set"] = "\u222A",
            ["Intersect"] = "\u2229",
            ["Analysis"] = "\u2221",
            ["Text"] = "\u00B6",
            ["Color"] = "\u25D0",
            ["Display"] = "\u25C9",
            ["Params"] = "\u25C7",
            ["Input"] = "\u21E5",
            ["Script"] = "\u270E",
            ["Util"] = "\u2699",
            ["Star"] = "\u2605",
            ["Heart"] = "\u2665"
        };

    private static string? _glyphFamily;
    /// <summary>
    /// Kept apart from the family so that a lookup that found no font is not repeated.
    /// </summary>
    private static bool _glyphFamilyResolved;

    private readonly float _scale;
    private readonly Font _font;
    private readonly Font _titleFont;
    private readonly Font _hintFont;
    private readonly Font _glyphFont;
    /// <summary>
    /// True only when the glyph font was created here; the title-font fallback must not be disposed
    /// twice.
    /// </summary>
    private readonly bool _ownsGlyphFont;
    private readonly StringFormat _format;

    public IconLoader(float scale)
    {
        // A zero or negative scale falls back to 1.
        _scale = scale > 0.0f ? scale : 1.0f;
        var family = App.Dialogs.Layout.BodyFont().FontFamily;
        // Pixel units make the size a pixel height, so scale 1.5 gives an 18 px body font.
        _font = new Font(family, FontSizeBase * _scale, FontStyle.Regular, GraphicsUnit.Pixel);
        _titleFont = new Font(family, FontSizeBase * _scale, FontStyle.Bold, GraphicsUnit.Pixel);
        _hintFont = new Font(family, HintSizeBase * _scale, FontStyle.Regular, GraphicsUnit.Pixel);
        var glyphFont = CreateGlyphFont(14.0f * _scale);
        // A non-null glyph font is owned; a null one falls back to the bold title font.
        _ownsGlyphFont = glyphFont is { };
        _glyphFont = glyphFont ?? _titleFont;
        // Labels stay on one line and are cut with an ellipsis when they overflow their rectangle.
        _format = new StringFormat(StringFormatFlags.NoWrap)
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center,
            Trimming = StringTrimming.EllipsisCharacter
        };
    }

    public float Scale() => _scale;

    public Font GetFont() => _font;

    /// <summary>
    /// Callers set these quality modes on the Graphics themselves before drawing.
    /// </summary>
    public static void PrepareGraphics(Graphics graphics)
    {
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
        graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
        graphics.PixelOffsetMode = PixelOffsetMode.HighQuality;
        graphics.CompositingQuality = CompositingQuality.HighQuality;
    }

    /// <summary>
    /// Empty text measures zero wide but one line high, so rows built from it keep their height.
    /// </summary>
    public SizeF MeasureText(Graphics graphics, string text) =>
        string.IsNullOrEmpty(text)
            ? new SizeF(0.0f, _font.GetHeight(graphics))
            : graphics.MeasureString(text, _font);

    // The glyph font at a pixel size, or null if no symbol font is installed.
    public static Font? CreateGlyphFont(float size)
    {
        var family = GlyphFamily();
        if (family is null)
        {
            return null;
        }
        try
        {
            // The size is held at 1 px or more, and any failure to build the font yields null like
            // a missing family.
            return new Font(family, Math.Max(1.0f, size), FontStyle.Regular, GraphicsUnit.Pixel);
        }
        catch (Exception)
        {
            return null;
        }
    }

    // A preset's symbol, else the name's first letter; null for no icon.
    public static string? GetGlyph(string? iconName)
    {
        if (string.IsNullOrWhiteSpace(iconName))
        {
            return null;
        }
        // The whole trimmed name is looked up, ignoring case. Otherwise the first letter or digit
        // is used, so "  my tool" gives "M". A name with neither, such as "--", gives its first
        // character.
        var name = iconName!.Trim();
        if (Glyphs.TryGetValue(name, out var glyph))
        {
            return glyph;
        }
        var first = name.FirstOrDefault(char.IsLetterOrDigit);
        return (first == default(char) ? name[0] : first)
            .ToString()
            .ToUpperInvariant();
    }

    private static string? GlyphFamily()
    {
        if (_glyphFamilyResolved)
        {
            return _glyphFamily;
        }
        // Set before the lookup, so a failure is cached as null too.
        _glyphFamilyResolved = true;
        try
        {
            using var installed = new InstalledFontCollection();
            var names = new HashSet<string>(
                installed.Families.Select((FontFamily family) => family.Name),
                StringComparer.OrdinalIgnoreCase
            );
            // Takes the first family in list order that is installed, comparing names without
            // case.
            _glyphFamily = GlyphFamilies.FirstOrDefault(names.Contains);
        }
        catch (Exception)
        {
            _glyphFamily = null;
        }
        return _glyphFamily;
    }

    public void Draw(Graphics graphics, PieInteraction interaction)
    {
        var layout = interaction.Layout();
        if (layout is null)
        {
            return;
        }
        // Slices come first, so the centre disc and the title overlap them.
        foreach (var slice in layout.Slices())
        {
            DrawSlice(graphics, interaction, layout, slice);
        }
        DrawCenter(graphics, interaction, layout);
        DrawTitle(graphics, interaction.Title(), layout);
    }

    private void DrawCenter(Graphics graphics, PieInteraction interaction, PieLayout layout)
    {
        var center = layout.Center();
        var radius = layout.InnerRadius();
        var circle = new RectangleF(center.X - radius, center.Y - radius, 2.0f * radius, 2.0f * radius);
        using (var fill = new SolidBrush(Color.FromArgb(SurfaceAlpha, App.Dialogs.Palette.Surface)))
        {
            graphics.FillEllipse(fill, circle);
        }
        using (var outline = new Pen(App.Dialogs.Palette.Border, Math.Max(1.0f, layout.Scale())))
        {
            graphics.DrawEllipse(outline, circle);
        }
        var dot = 2.5f * layout.Scale();
        using (var brush = new SolidBrush(App.Dialogs.Palette.TextMuted))
        {
            graphics.FillEllipse(brush, center.X - dot, center.Y - dot, 2.0f * dot, 2.0f * dot);
        }
        var angle = interaction.LastAngle();
        if (!angle.HasValue)
        {
            return;
        }
        // Radians become degrees, and GDI+ measures arcs clockwise from +x with y pointing down.
        // So π/2 gives 90, and the arc runs from 67.5 to 112.5, below the centre.
        var degrees = (float)(angle.Value * 180.0 / Math.PI);
        var width = 4.0f * layout.Scale();
        // Insets by half the pen width so the stroke stays inside the circle's outline.
        var arc = RectangleF.Inflate(circle, -width / 2.0f, -width / 2.0f);
        using (var pointer = new Pen(App.Dialogs.Palette.Primary, width))
        {
            pointer.StartCap = LineCap.Round;
            pointer.EndCap = LineCap.Round;
            graphics.DrawArc(pointer, arc, degrees - PointerSweep / 2.0f, PointerSweep);
        }
    }

    private void DrawTitle(Graphics graphics, string title, PieLayout layout)
    {
        if (string.IsNullOrEmpty(title))
        {
            return;
        }
        var anchor = layout.AnchorPoint();
        var size = graphics.MeasureString(title, _titleFont);
        var padding = layout.ElementPadding();
        // Pads the text by the padding on each side and half of it above and below; text 60×14
        // with padding 8 gives a box 76×22.
        var box = new RectangleF(
            anchor.X - size.Width / 2.0f - padding,
            anchor.Y - size.Height / 2.0f - padding / 2.0f,
            size.Width + 2.0f * padding,
            size.Height + padding
        );
        // A corner radius of half the height gives rounded ends.
        using (var path = App.Dialogs.Layout.RoundedRectPath(box, box.Height / 2.0f))
        using (var fill = new SolidBrush(Color.FromArgb(SurfaceAlpha, App.Dialogs.Palette.Background)))
        using (var outline = new Pen(App.Dialogs.Palette.Border, Math.Max(1.0f, layout.Scale())))
        {
            graphics.FillPath(fill, path);
            graphics.DrawPath(outline, path);
        }
        using var brush = new SolidBrush(App.Dialogs.Palette.Foreground);
        graphics.DrawString(title, _titleFont, brush, anchor.X - size.Width / 2.0f, anchor.Y - size.Height / 2.0f);
    }

    private void DrawSlice(Graphics graphics, PieInteraction interaction, PieLayout layout, PieLayout.PieSlice slice)
    {
        var rect = slice.Rect();
        var scale = layout.Scale();
        var corner = CornerBase * scale;
        // Compares by reference with the hovered slice.
        var hovered = slice == interaction.HoveredSlice();
        using (var path = App.Dialogs.Layout.RoundedRectPath(rect, corner))
        {
            using (var fill = new SolidBrush(Color.FromArgb(SurfaceAlpha, App.Dialogs.Palette.Surface)))
            {
                graphics.FillPath(fill, path);
            }
            if (slice.TitleHeightValue() > 0.0f)
            {
                // Clips the header band to the rounded path so its corners follow the slice;
                // Restore removes the clip again.
                var clip = graphics.Save();
                graphics.SetClip(path, CombineMode.Intersect);
                using (var header = new SolidBrush(Color.FromArgb(SurfaceAlpha, App.Dialogs.Palette.Background)))
                {
                    graphics.FillRectangle(header, slice.TitleRect());
                }
                graphics.Restore(clip);
            }
            // Cells are drawn before the outline, so the outline covers their edges.
            foreach (var cell in slice.Cells())
            {
                DrawCell(graphics, interaction, layout, cell);
            }
            using var outline = hovered
                ? new Pen(App.Dialogs.Palette.Primary, 2.0f * scale)
                : new Pen(App.Dialogs.Palette.Border, Math.Max(1.0f, scale));
            graphics.DrawPath(outline, path);
        }
        // The header glyph and text are drawn after the path is disposed and the clip removed.
        if (slice.TitleHeightValue() > 0.0f)
        {
            DrawHeader(graphics, layout, slice);
        }
    }

    private void DrawHeader(Graphics graphics, PieLayout layout, PieLayout.PieSlice slice)
    {
        var title = slice.TitleRect();
        // The icon size also serves as padding here.
        var padding = layout.IconSize();
        var left = title.Left + padding;
        var glyph = GetGlyph(slice.Group().Icon);
        if (glyph is { })
        {
            // The glyph sits in a square as tall as the title height, centred vertically in the
            // header, and the text starts after it.
            var box = new RectangleF(left, title.Top + (title.Height - layout.TitleHeight()) / 2.0f, layout.TitleHeight(), layout.TitleHeight());
            using var glyphBrush = new SolidBrush(App.Dialogs.Palette.Primary);
            using var centred = new StringFormat(StringFormatFlags.NoWrap | StringFormatFlags.NoClip)
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center
            };
            graphics.DrawString(glyph, _glyphFont, glyphBrush, box, centred);
            left = box.Right + padding;
        }
        var text = slice.Group().Title;
        if (string.IsNullOrWhiteSpace(text))
        {
            return;
        }
        using var brush = new SolidBrush(App.Dialogs.Palette.TextDark);
        graphics.DrawString(text, _titleFont, brush, RectangleF.FromLTRB(left, title.Top, title.Right - padding / 2.0f, title.Bottom), _format);
    }

    private void DrawCell(Graphics graphics, PieInteraction interaction, PieLayout layout, PieLayout.PieCell cell)
    {
        var rect = cell.AbsoluteRect();
        var button = cell.Button();
        var scale = layout.Scale();
        var padding = layout.IconSize();
        // A missing enable callback means enabled, and a disabled cell never shows hover.
        var enabled = interaction.IsEnabled()?.Invoke(button) ?? true;
        var hovered = enabled && cell == interaction.HoveredCell();
        var selected = cell == interaction.SelectedCell();

        if (hovered || selected)
        {
            var inset = RectangleF.Inflate(rect, -1.5f * scale, -1.5f * scale);
            using var path = App.Dialogs.Layout.RoundedRectPath(inset, CornerBase * scale * 0.75f);
            // A hovered cell gets solid primary; a selected cell gets primary at alpha 56 plus a
            // ring.
            using var fill = new SolidBrush(
                hovered
                    ? App.Dialogs.Palette.Primary
                    : Color.FromArgb(56, App.Dialogs.Palette.Primary)
            );
            graphics.FillPath(fill, path);
            if (selected && !hovered)
            {
                using var ring = new Pen(App.Dialogs.Palette.Primary, 1.5f * scale);
                graphics.DrawPath(ring, path);
            }
        }
        else
        {
            using var line = new Pen(App.Dialogs.Palette.Border, Math.Max(1.0f, scale * 0.75f));
            // Separators are drawn only between cells, stop half the padding short of each end,
            // and are skipped on highlighted cells.
            if (!cell.IsLastColumn())
            {
                graphics.DrawLine(line, rect.Right, rect.Top + padding / 2.0f, rect.Right, rect.Bottom - padding / 2.0f);
            }
            if (!cell.IsLastRow())
            {
                graphics.DrawLine(line, rect.Left + padding / 2.0f, rect.Bottom, rect.Right - padding / 2.0f, rect.Bottom);
            }
        }

        var right = rect.Right - padding;
        // Label-only slices reserve space on the right for the direction digit.
        if (cell.Slice().IsLabelOnly())
        {
            right = DrawDirectionHint(graphics, cell, rect, padding, hovered);
        }
        var label = PieLayout.GetLabel(button);
        var iconsWidth = layout.MeasureButton(button);
        var labelWidth = string.IsNullOrEmpty(label) ? 0.0f : graphics.MeasureString(label, _font).Width;
        var left = rect.Left + padding;
        // Centres icons and label together. With rect 0–200 and padding 8, left is 8 and right
        // 192; icons 40 and label 60 leave 84 spare, so left moves to 50. With no spare room the
        // label starts at the padding and is cut.
        var spare = right - left - iconsWidth - labelWidth;
        if (spare > 0.0f)
        {
            left += spare / 2.0f;
        }

        DrawIcons(graphics, interaction, layout, button, rect, left, enabled);

        if (string.IsNullOrEmpty(label))
        {
            return;
        }
        var color = hovered
            ? Color.White
            : enabled
                ? App.Dialogs.Palette.Foreground
                : App.Dialogs.Palette.TextMuted;
        using var brush = new SolidBrush(color);
        // Math.Max keeps the text width from going negative when the icons fill the cell.
        var textRect = RectangleF.FromLTRB(left + iconsWidth, rect.Top, Math.Max(left + iconsWidth, right), rect.Bottom);
        graphics.DrawString(label, _font, brush, textRect, _format);
    }

    // The numpad digit of the slice, right-aligned; returns the label's right edge.
    private float DrawDirectionHint(Graphics graphics, PieLayout.PieCell cell, RectangleF rect, float padding, bool hovered)
    {
        // The slice direction's numeric value is shown as a digit.
        var hint = ((int)cell.Slice().Direction()).ToString();
        // The width is reserved from a sample string, so every slice keeps the same label edge
        // whatever the digit.
        var reserved = MeasureText(graphics, ResourceStrings.Strings.DirectionHintSample()).Width + padding;
        var size = graphics.MeasureString(hint, _hintFont);
        var color = hovered
            ? Color.FromArgb(200, Color.White)
            : App.Dialogs.Palette.TextMuted;
        using var brush = new SolidBrush(color);
        graphics.DrawString(hint, _hintFont, brush, rect.Right - padding - size.Width, rect.Top + (rect.Height - size.Height) / 2.0f);
        // Returns the label's right edge, inset by the wider of the sample and the actual hint.
        return rect.Right - padding - Math.Max(reserved - padding, size.Width);
    }

    private static void DrawIcons(Graphics graphics, PieInteraction interaction, PieLayout layout, PieButton button, RectangleF rect, float left, bool enabled)
    {
        var count = PieLayout.CountComponents(button);
        if (count == 0)
        {
            return;
        }
        // The icon list may be null, shorter than the count or hold nulls; each gap gets a dotted
        // placeholder box.
        var icons = interaction.IconProvider()?.Invoke(button);
        var size = layout.SlotSize();
        var top = rect.Top + (rect.Height - size) / 2.0f;
        // Attributes exist only for disabled buttons, and a null in using is allowed.
        using var attributes = enabled ? null : GreyAttributes();
        for (var index = 0; index < count; index++)
        {
            // Slots are spaced one slot size plus the minimum gap apart.
            var slot = new RectangleF(left + index * (size + layout.MinGap()), top, size, size);
            var icon = icons is { } && index < icons.Count ? icons[index] : null;
            if (icon is null)
            {
                using var pen = new Pen(App.Dialogs.Palette.TextMuted, Math.Max(1.0f, layout.Scale()))
                {
                    DashStyle = DashStyle.Dot
                };
                graphics.DrawRectangle(pen, slot.X + 1.0f, slot.Y + 1.0f, slot.Width - 2.0f, slot.Height - 2.0f);
                continue;
            }
            var target = Rectangle.Round(slot);
            if (attributes is null)
            {
                graphics.DrawImage(icon, target);
            }
            else
            {
                // Drawing with ImageAttributes needs the overload that takes the source rectangle.
                graphics.DrawImage(icon, target, 0, 0, icon.Width, icon.Height, GraphicsUnit.Pixel, attributes);
            }
        }
    }

    // Grey and faded, for icons of buttons that do nothing here.
    private static ImageAttributes GreyAttributes()
    {
        // Each colour channel becomes 0.30R+0.59G+0.11B, a grey of about the same brightness, and
        // alpha is scaled to 0.45.
        var matrix = new ColorMatrix(new[]
        {
            new[] { 0.30f, 0.30f, 0.30f, 0.0f, 0.0f },
            new[] { 0.59f, 0.59f, 0.59f, 0.0f, 0.0f },
            new[] { 0.11f, 0.11f, 0.11f, 0.0f, 0.0f },
            new[] { 0.0f, 0.0f, 0.0f, 0.45f, 0.0f },
            new[] { 0.0f, 0.0f, 0.0f, 0.0f, 1.0f }
        });
        var attributes = new ImageAttributes();
        attributes.SetColorMatrix(matrix);
        return attributes;
    }

    public void Dispose()
    {
        _format.Dispose();
        // The glyph font is disposed only when it was created here; otherwise it is the title
        // font, disposed below.
        if (_ownsGlyphFont)
        {
            _glyphFont.Dispose();
        }
        _hintFont.Dispose();
        _titleFont.Dispose();
        _font.Dispose();
    }
}
