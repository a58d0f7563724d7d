/*
 * A Windows Forms control that previews a pie definition and lets the user select and rearrange
 * its groups and buttons with the mouse. SetDefinition or a resize rebuilds a display copy of the
 * definition, with a placeholder group in each empty direction. It lays that copy out, shrinks the
 * text scale if the result overflows, and centres it. OnPaint draws the layout with the selected
 * slice and cell marked, and mouse down picks what may be dragged and reports the click through
 * the slot-clicked handlers. Mouse move starts a drag past the system drag size and asks
 * PieMenuPainter.HitTest for a drop slot, which mouse up passes to the slot-dropped handlers.
 */
using System.Drawing;
using System.Windows.Forms;
using PieMenu.Model;
using static System.Windows.Forms.ControlStyles;

namespace App.Core;

using System;
using System.Collections.Generic;
using System.Linq;

internal sealed class PieMenuCanvas : Control
{
    /// <summary>
    /// Maps each placeholder button made by BuildDisplayDefinition to the empty direction it fills;
    /// rebuilt on every layout, so clicks and drops on placeholders can be traced back to a
    /// direction.
    /// </summary>
    private readonly Dictionary<PieButton, PieDirection> _placeholders = new();
    private PieDefinition? _definition;
    private PieDirection? _selectedDirection;
    private PieButton? _selectedButton;
    /// <summary>
    /// _layout and _textContext are assigned together at the end of a successful rebuild and are
    /// cleared together at its start; OnPaint draws the menu only when both are set.
    /// </summary>
    private PieLayout? _layout;
    private IconLoader? _textContext;
    /// <summary>
    /// Copied from the definition's ResolvedLayout on each rebuild and passed to every CreateLayout
    /// call.
    /// </summary>
    private PieArrangement _arrangement;
    /// <summary>
    /// Mouse-down location of a press that can start a drag; null means there is nothing to drag,
    /// so OnMouseMove ignores movement.
    /// </summary>
    private Point? _dragStart;
    /// <summary>
    /// At most one of _dragGroup and _dragButton is set per press: the group when the whole group
    /// moves, the button when a single button moves.
    /// </summary>
    private PieGroup? _dragGroup;
    private PieButton? _dragButton;
    private bool _isDragging;
    private Point _dragPoint;
    /// <summary>
    /// Set by FindDropTarget on each drag move, which also writes _dropRect and _dropOnArea for the
    /// highlight.
    /// </summary>
    private PieSlot? _dropTarget;
    private RectangleF _dropRect;
    private bool _dropOnArea;
    private string _dragLabel = string.Empty;
    /// <summary>
    /// Arguments are the direction, the pressed button (null for slice areas and placeholders) and
    /// a flag that is true when the press was on an empty direction.
    /// </summary>
    private Action<PieDirection, PieButton?, bool>? _slotClicked;
    private Action<PieSlot>? _slotDropped;

    public PieMenuCanvas()
    {
        // Double buffering with all painting in WM_PAINT keeps the per-move repaints during a drag
        // from flickering.
        SetStyle(
            AllPaintingInWmPaint | OptimizedDoubleBuffer
            | ControlStyles.ResizeRedraw | UserPaint,
            true
        );
        BackColor = GetBackgroundColor();
    }

    public void AddSlotClickedHandler(Action<PieDirection, PieButton?, bool> handler) =>
        _slotClicked += handler;

    public void RemoveSlotClickedHandler(Action<PieDirection, PieButton?, bool> handler) =>
        _slotClicked -= handler;

    public void AddSlotDroppedHandler(Action<PieSlot> handler) =>
        _slotDropped += handler;

    public void RemoveSlotDroppedHandler(Action<PieSlot> handler) =>
        _slotDropped -= handler;

    /// <summary>
    /// Stores the new state and rebuilds; a null definition leaves no layout, so the paint shows
    /// the no-pie-selected text.
    /// </summary>
    public void SetDefinition(
        PieDefinition? definition,
        PieDirection? selectedDirection,
        PieButton? selectedButton
    )
    {
        _definition = definition;
        _selectedDirection = selectedDirection;
        _selectedButton = selectedButton;
        this.RebuildLayout();
    }

    /// <summary>
    /// The layout is sized from Width and Height, so every size change rebuilds it.
    /// </summary>
    protected override void OnSizeChanged(EventArgs? e)
    {
        base.OnSizeChanged(e);
        this.RebuildLayout();
    }

    /// <summary>
    /// Takes the Grasshopper canvas colour and falls back to a fixed grey if reading it throws.
    /// </summary>
    private static Color GetBackgroundColor()
    {
        try
        {
            return Grasshopper.GUI.Canvas.GH_Skin.canvas_back;
        }
        catch (Exception)
        {
            return Color.FromArgb(212, 208, 200);
        }
    }

    /// <summary>
    /// Returns a copy whose Groups is a new list, so the added placeholder groups never reach the
    /// user's definition; existing groups are shared, not copied. For each direction in FillOrder
    /// that has no group, it adds a group holding one row with one add-group placeholder button.
    /// The caller must ensure _definition is not null.
    /// </summary>
    private PieDefinition BuildDisplayDefinition()
    {
        // Cleared first so placeholders from an earlier rebuild are no longer recognised.
        this._placeholders.Clear();
        var display = new PieDefinition()
        {
            Name = _definition!.Name,
            Groups = new List<PieGroup>(_definition.Groups)
        };
        foreach (var direction in PieDirections.FillOrder)
        {
            if (_definition.GroupAt(direction) is { })
            {
                continue;
            }
            var placeholder = new PieButton()
            {
                Label = ResourceStrings.Strings.AddGroupLabel()
            };
            _placeholders[placeholder] = direction;
            display.Groups.Add(new PieGroup()
            {
                Slot = direction,
                Rows =
                {
                    new List<PieButton>
                    { placeholder }
                }
            });
        }
        return display;
    }

    /// <summary>
    /// Builds the layout up to three times: once at the DPI scale to measure it, again at a smaller
    /// text scale if it does not fit inside the margins, and a last time around a shifted centre so
    /// its bounds sit in the middle of the control. With no definition or a zero size it only
    /// repaints.
    /// </summary>
    private void RebuildLayout()
    {
        _layout = null;
        // The old text context is disposed before any early return, so a failed or skipped rebuild
        // never keeps it.
        _textContext?.Dispose();
        _textContext = null;
        if (_definition is null || Width < 1 || Height < 1)
        {
            Invalidate();
            return;
        }
        try
        {
            _arrangement = _definition.ResolvedLayout;
            var display = BuildDisplayDefinition();
            var bounds = new RectangleF(
                0.0f,
                0.0f,
                Width,
                Height
            );
            var center = new PointF(Width / 2.0f, Height / 2.0f);
            var scale = App.Dialogs.Layout.DpiScale();
            // Measures text for the layout builds and is disposed when the try block ends.
            using var graphics = CreateGraphics();
            IconLoader.PrepareGraphics(graphics);
            var textContext = new IconLoader(scale);
            var layout = CreateLayout(
                display,
                center,
                bounds,
                textContext,
                graphics
            );
            // Example: a 400×300 control at scale 1 has margin 12; a layout 500×200 gives fit =
            // min(376/500, 276/200) = 0.752, so text is rebuilt at 0.752 of the scale. A fit of 1
            // or more is ignored, so the menu is never enlarged.
            var margin = 12.0f * scale;
            var fit = Math.Min(
                (Width - 2.0f * margin) / layout.Bounds().Width,
                (Height - 2.0f * margin)
                / layout.Bounds().Height
            );
            if (fit < 1.0f)
            {
                textContext.Dispose();
                textContext = new IconLoader(scale * fit);
                layout = CreateLayout(
                    display,
                    center,
                    bounds,
                    textContext,
                    graphics
                );
            }
            // Example: with Width 400 and layout bounds Left 80 and Width 200, offsetX = 200 − (80
            // + 100) = 20, so the centre moves 20 right.
            var offsetX = Width / 2.0f
                - (layout.Bounds().Left + layout.Bounds().Width / 2.0f);
            var offsetY = Height / 2.0f
                - (layout.Bounds().Top + layout.Bounds().Height / 2.0f);
            _layout = CreateLayout(
                display,
                new PointF(center.X + offsetX, center.Y + offsetY),
                bounds,
                textContext,
                graphics
            );
            _textContext = textContext;
        }
        catch (Exception e)
        {
            // On failure the layout stays null and OnPaint shows the preview-failed text.
            App.Dialogs.Logger.LogException(e);
        }
        Invalidate();
    }

    /// <summary>
    /// Passes the text context's scale, a text-measuring function bound to the given Graphics, and
    /// _arrangement, so the call sites only vary the centre and the text context.
    /// </summary>
    private PieLayout CreateLayout(
        PieDefinition definition,
        PointF center,
        RectangleF bounds,
        IconLoader textContext,
        Graphics graphics
    ) =>
        PieLayout.Create(
            definition,
            center,
            bounds,
            textContext.Scale(),
            (string text) => textContext.MeasureText(graphics, text),
            _arrangement
        );

    /// <summary>
    /// A button is shown active only if it is not a placeholder, has an action and every referenced
    /// component resolves to a proxy; a button with no components passes the All test.
    /// </summary>
    private bool IsButtonActive(PieButton button) =>
        !this._placeholders.ContainsKey(button) && button.HasAction && button.Components.All(
            (ComponentRef component) =>
                ButtonIconLoader.FindProxy(component) is { }
        );

    protected override void OnPaint(
        PaintEventArgs e
    )
    {
        var graphics = e.Graphics;
        graphics.Clear(BackColor);
        // Without a layout, the no-pie-selected text is shown when no definition is set; otherwise
        // the preview-failed text is shown, which also covers a zero-sized control.
        if (_layout is null || _textContext is null)
        {
            using var brush = new SolidBrush(App.Dialogs.Palette.TextMuted);
            graphics.DrawString(
                _definition is null ? ResourceStrings.Strings.NoPieSelected() : ResourceStrings.Strings.PreviewFailed(),
                App.Dialogs.Layout.BodyFont(),
                brush,
                App.Dialogs.Layout.Scale(12),
                App.Dialogs.Layout.Scale(12)
            );
            return;
        }
        IconLoader.PrepareGraphics(graphics);
        // A new interaction is built on each paint; the selected direction is shown as the hovered
        // slice and the selected cell is the first whose button equals _selectedButton.
        var interaction = new PieInteraction(
            _layout,
            _definition!.Name,
            IsButtonActive,
            ButtonIconLoader.LoadIcons
        );
        interaction.SetHoveredSlice(
            _selectedDirection.HasValue
                ? _layout.SliceFor(_selectedDirection.Value)
                : null
        );
        interaction.SetSelectedCell(
            _selectedButton is null
                ? null
                : _layout.AllCells().FirstOrDefault(IsSelectedCell)
        );
        _textContext.Draw(graphics, interaction);
        // Drag feedback is drawn after the menu so it lies on top, and only once the drag
        // threshold has been passed.
        if (!_isDragging)
        {
            return;
        }
        if (_dropTarget is { })
        {
            PieMenuPainter.DrawHighlight(
                graphics,
                _dropRect,
                _dropOnArea,
                App.Dialogs.Layout.DpiScale()
            );
        }
        PieMenuPainter.DrawLabel(
            graphics,
            _dragLabel,
            App.Dialogs.Layout.BodyFont(),
            _dragPoint,
            App.Dialogs.Layout.DpiScale()
        );
    }

    /// <summary>
    /// Any press clears earlier drag state, but only the left button acts. A placeholder cell
    /// reports (direction, null, true) and starts no drag. A real cell drags its whole group when
    /// the slice is plain with exactly one cell and the button otherwise, then reports (direction,
    /// button, false). A press elsewhere in a slice drags the group unless the slice holds only
    /// placeholders.
    /// </summary>
    protected override void OnMouseDown(
        MouseEventArgs e
    )
    {
        base.OnMouseDown(e);
        Focus();
        ResetDrag();
        var layout = _layout;
        if (layout is null
            || e.Button != MouseButtons.Left)
        {
            return;
        }
        var point = new PointF(
            e.X,
            e.Y
        );
        var cell = layout.CellAt(point);
        if (cell is { })
        {
            if (_placeholders.TryGetValue(
                    cell.Button(),
                    out var direction
                ))
            {
                _slotClicked?.Invoke(
                    direction,
                    null,
                    true
                );
                return;
            }
            if (cell.Slice().IsPlain()
                && cell.Slice().Cells().Count == 1)
            {
                _dragGroup = cell.Slice().Group();
            }
            else
            {
                _dragButton = cell.Button();
            }
            _dragLabel = PieLayout.GetLabel(cell.Button());
            _dragStart = e.Location;
            _slotClicked?.Invoke(
                cell.Slice().Direction(),
                cell.Button(),
                false
            );
            return;
        }
        var slice = layout.Slices()
            .FirstOrDefault(
                (PieLayout.PieSlice candidate) =>
                    candidate.Rect().Contains(point)
            );
        if (slice is null)
        {
            return;
        }
        // All is true for a slice with no cells, so such a slice is treated as empty and cannot be
        // dragged.
        var onlyPlaceholders = slice.Cells().All(
            (PieLayout.PieCell candidate) =>
                _placeholders.ContainsKey(candidate.Button())
        );
        if (!onlyPlaceholders)
        {
            _dragGroup = slice.Group();
            _dragLabel = string.IsNullOrWhiteSpace(
                slice.Group().Title
            )
                ? ResourceStrings.Strings.UntitledGroupLabel()
                : slice.Group().Title;
            _dragStart = e.Location;
        }
        _slotClicked?.Invoke(
            slice.Direction(),
            null,
            onlyPlaceholders
        );
    }

    /// <summary>
    /// A drag begins when the pointer has moved at least the system drag size on either axis; with
    /// a 4×4 drag size, moving 3 right and 3 down stays a click, while 4 right starts the drag.
    /// </summary>
    protected override void OnMouseMove(
        MouseEventArgs e
    )
    {
        base.OnMouseMove(e);
        if (!_dragStart.HasValue
            || e.Button != MouseButtons.Left)
        {
            return;
        }
        _dragPoint = e.Location;
        if (!_isDragging)
        {
            var dragSize = SystemInformation.DragSize;
            if (Math.Abs(e.X - _dragStart.Value.X)
                    < dragSize.Width
                && Math.Abs(e.Y - _dragStart.Value.Y)
                    < dragSize.Height)
            {
                return;
            }
            _isDragging = true;
        }
        // Once dragging, the drop target is recomputed on every move and the control repaints.
        _dropTarget = FindDropTarget(new PointF(e.X, e.Y));
        Invalidate();
    }

    protected override void OnMouseUp(
        MouseEventArgs e
    )
    {
        base.OnMouseUp(e);
        // The target is read before ResetDrag clears it; a press released without dragging reports
        // no drop.
        var target = _isDragging
            ? _dropTarget
            : null;
        ResetDrag();
        Invalidate();
        if (target is { })
        {
            // Handlers run after the reset, so drag state is already clean if a handler rebuilds
            // the control.
            _slotDropped?.Invoke(target);
        }
    }

    /// <summary>
    /// Leaves _dragLabel, _dragPoint and _dropRect as they are; they are read only while
    /// _isDragging is true, which this clears.
    /// </summary>
    private void ResetDrag()
    {
        _dragStart = null;
        _dragGroup = null;
        _dragButton = null;
        _isDragging = false;
        _dropTarget = null;
    }

    /// <summary>
    /// Writes the highlight rectangle and fill flag straight into the fields OnPaint draws from.
    /// </summary>
    private PieSlot? FindDropTarget(PointF point) =>
        PieMenuPainter.HitTest(
            _layout,
            point,
            _dragGroup,
            _dragButton,
            _placeholders,
            out _dropRect,
            out _dropOnArea
        );

    protected override void Dispose(
        bool disposing
    )
    {
        if (disposing)
        {
            _textContext?.Dispose();
        }
        base.Dispose(disposing);
    }

    private bool IsSelectedCell(PieLayout.PieCell cell) =>
        cell.Button() == _selectedButton;
}

/// <summary>
/// Static helpers that turn a pointer position into a drop slot or drag subject and draw drag
/// feedback.
/// </summary>
internal static class PieMenuPainter
{
    private static readonly Color HighlightColor =
        Color.FromArgb(
            59,
            142,
            234
        );

    /// <summary>
    /// A dragged group targets the slice under the point, filling it, unless that slice is the
    /// group's own slot. A dragged button on a placeholder targets that empty direction, filling
    /// its slice, and returns null over its own cell. On another cell it picks a side, top or
    /// bottom insertion bar, and on a slice title it picks a bar across the slice's bottom. Returns
    /// null when nothing is dragged or nothing matches.
    /// </summary>
    public static PieSlot? HitTest(
        PieLayout? layout,
        PointF point,
        PieGroup? draggedGroup,
        PieButton? draggedButton,
        IReadOnlyDictionary<PieButton, PieDirection>? placeholders,
        out RectangleF highlight,
        out bool fillArea
    )
    {
        highlight = RectangleF.Empty;
        fillArea = false;
        if (layout is null)
        {
            return default;
        }
        // Insertion bars are 3 units thick at the layout's scale and centred on the edge they
        // mark.
        var thickness = 3.0f * layout.Scale();
        if (draggedGroup is { })
        {
            var targetSlice = layout.Slices()
                .FirstOrDefault(
                    (PieLayout.PieSlice slice) =>
                        slice.Rect().Contains(point)
                );
            if (targetSlice is null
                || targetSlice.Direction() == draggedGroup.Slot)
            {
                return default;
            }
            highlight = targetSlice.Rect();
            fillArea = true;
            return new PieSlot(
                Marker.First,
                targetSlice.Direction(),
                draggedGroup,
                null,
                null
            );
        }
        if (draggedButton is null)
        {
            return default;
        }
        var cell = layout.CellAt(point);
        if (cell is { })
        {
            if (placeholders is { }
                && placeholders.TryGetValue(
                    cell.Button(),
                    out var emptyDirection
                ))
            {
                highlight = cell.Slice().Rect();
                fillArea = true;
                return new PieSlot(
                    Marker.Second,
                    emptyDirection,
                    null,
                    draggedButton,
                    null
                );
            }
            if (cell.Button() == draggedButton)
            {
                return default;
            }
            var cellRect = cell.AbsoluteRect();
            // Example: a cell at X 100 with Width 80 and a point at X 115 gives relativeX 0.1875,
            // which falls in the left quarter.
            var relativeX = (point.X - cellRect.X)
                / cellRect.Width;
            var relativeY = (point.Y - cellRect.Y)
                / cellRect.Height;
            var sliceRect = cell.Slice().Rect();
            // The side quarters are tested before the halves, so points near a corner count as
            // left or right.
            if (relativeX < 0.25f)
            {
                highlight = new RectangleF(
                    cellRect.Left - thickness / 2.0f,
                    cellRect.Top,
                    thickness,
                    cellRect.Height
                );
                return new PieSlot(
                    Marker.Fifth,
                    cell.Slice().Direction(),
                    null,
                    draggedButton,
                    cell.Button()
                );
            }
            if (relativeX > 0.75f)
            {
                highlight = new RectangleF(
                    cellRect.Right - thickness / 2.0f,
                    cellRect.Top,
                    thickness,
                    cellRect.Height
                );
                return new PieSlot(
                    Marker.Sixth,
                    cell.Slice().Direction(),
                    null,
                    draggedButton,
                    cell.Button()
                );
            }
            if (relativeY < 0.5f)
            {
                highlight = new RectangleF(
                    sliceRect.Left,
                    cellRect.Top - thickness / 2.0f,
                    sliceRect.Width,
                    thickness
                );
                return new PieSlot(
                    Marker.Third,
                    cell.Slice().Direction(),
                    null,
                    draggedButton,
                    cell.Button()
                );
            }
            highlight = new RectangleF(
                sliceRect.Left,
                cellRect.Bottom - thickness / 2.0f,
                sliceRect.Width,
                thickness
            );
            return new PieSlot(
                Marker.Fourth,
                cell.Slice().Direction(),
                null,
                draggedButton,
                cell.Button()
            );
        }
        var titleSlice = layout.Slices()
            .FirstOrDefault(
                (PieLayout.PieSlice slice) =>
                    slice.TitleHeightValue() > 0.0f
                    && slice.TitleRect().Contains(point)
            );
        if (titleSlice is { })
        {
            var titleSliceRect = titleSlice.Rect();
            highlight = new RectangleF(
                titleSliceRect.Left,
                titleSliceRect.Bottom - thickness / 2.0f,
                titleSliceRect.Width,
                thickness
            );
            return new PieSlot(
                Marker.Seventh,
                titleSlice.Direction(),
                null,
                draggedButton,
                null
            );
        }
        return default;
    }

    /// <summary>
    /// Chooses a drag subject the same way OnMouseDown does for cells: false for placeholders, the
    /// group for a plain single-cell slice and the button otherwise, labelled from the button. Away
    /// from cells, only a slice's title area (with non-zero title height) yields its group,
    /// labelled with its title or the untitled text.
    /// </summary>
    public static bool TryGetTarget(
        PieLayout layout,
        PointF point,
        IReadOnlyDictionary<PieButton, PieDirection>? placeholders,
        out PieGroup? group,
        out PieButton? button,
        out string? label
    )
    {
        group = null;
        button = null;
        label = null;
        var cell = layout.CellAt(point);
        if (cell is { })
        {
            if (placeholders is { }
                && placeholders.ContainsKey(cell.Button()))
            {
                return false;
            }
            if (cell.Slice().IsPlain()
                && cell.Slice().Cells().Count == 1)
            {
                group = cell.Slice().Group();
            }
            else
            {
                button = cell.Button();
            }
            label = PieLayout.GetLabel(cell.Button());
            return true;
        }
        var slice = layout.Slices()
            .FirstOrDefault(
                (PieLayout.PieSlice candidate) =>
                    candidate.TitleHeightValue() > 0.0f
                    && candidate.TitleRect().Contains(point)
            );
        if (slice is null)
        {
            return false;
        }
        group = slice.Group();
        label = string.IsNullOrWhiteSpace(
            slice.Group().Title
        )
            ? ResourceStrings.Strings.UntitledGroupLabel()
            : slice.Group().Title;
        return true;
    }

    /// <summary>
    /// Filled highlights get a translucent fill at alpha 64 with a scaled 2-unit outline; otherwise
    /// the rectangle is painted solid as an insertion bar.
    /// </summary>
    public static void DrawHighlight(
        Graphics graphics,
        RectangleF rect,
        bool fillArea,
        float scale
    )
    {
        if (fillArea)
        {
            using var fill = new SolidBrush(
                Color.FromArgb(
                    64,
                    HighlightColor
                )
            );
            graphics.FillRectangle(
                fill,
                rect
            );
            using var outline = new Pen(
                HighlightColor,
                2.0f * scale
            );
            graphics.DrawRectangle(
                outline,
                rect.X,
                rect.Y,
                rect.Width,
                rect.Height
            );
        }
        else
        {
            using var bar = new SolidBrush(HighlightColor);
            graphics.FillRectangle(
                bar,
                rect
            );
        }
    }

    /// <summary>
    /// The label box sits 12 right and 8 below the pointer, scaled, and its 14×6 padding matches
    /// the 7,3 text inset so the margin is even on each side.
    /// </summary>
    public static void DrawLabel(
        Graphics graphics,
        string text,
        Font font,
        PointF location,
        float scale
    )
    {
        var size = graphics.MeasureString(
            text,
            font
        );
        var box = new RectangleF(
            location.X + 12.0f * scale,
            location.Y + 8.0f * scale,
            size.Width + 14.0f * scale,
            size.Height + 6.0f * scale
        );
        // An alpha of 220 keeps the box nearly opaque so the white text stays readable over the
        // menu.
        using var background = new SolidBrush(
            Color.FromArgb(
                220,
                App.Dialogs.Palette.Foreground
            )
        );
        graphics.FillRectangle(
            background,
            box
        );
        using var foreground = new SolidBrush(
            Color.White
        );
        graphics.DrawString(
            text,
            font,
            foreground,
            box.X + 7.0f * scale,
            box.Y + 3.0f * scale
        );
    }
}
