/*
 * Runs one open pie menu over a Grasshopper canvas. The constructor takes a snapshot of the
 * selection, creates an overlay window, lays the menu out around the cursor and attaches the mouse
 * handlers. Mouse moves and the release of the hold key update the hovered cell through
 * UpdateHover and redraw through Render. Interaction ends either in Activate, which closes the
 * session and queues a button command or a drop of the selection onto the canvas, or in Close.
 * Right-click deletes a button and Ctrl+left-drag moves one; both edit the definition in place
 * through ApplyEdit, which records an undo entry that GoBack restores. Every edit and every change
 * of drag state calls Rebuild, which recomputes the enabled flags, icons, placeholders and layout.
 */
using System;
using System.Linq;
using App.Core;
using Grasshopper.Kernel;

namespace Overlay
{
    internal sealed class PieMenuSession
    {
        /// <summary>
        /// Invoked once, at the end of Close, so the owner can release this session.
        /// </summary>
        private readonly System.Action<PieMenuSession> onClosed;

        private readonly OverlayWindow window;

        private readonly IconLoader iconLoader;

        private readonly Grasshopper.GUI.Canvas.GH_Canvas canvas;

        /// <summary>
        /// Cursor position at open, in overlay-window coordinates; the layout is built around this
        /// point.
        /// </summary>
        private readonly System.Drawing.PointF anchor;

        /// <summary>
        /// Working area of the cursor's screen, or the canvas rectangle when that area is empty,
        /// shifted into overlay coordinates so the layout can be kept inside it.
        /// </summary>
        private readonly System.Drawing.RectangleF screenArea;

        private readonly float dpiScale;

        private readonly string baseTitle;

        /// <summary>
        /// Filled by Rebuild: a button is enabled when it has an action and every one of its
        /// components resolves to a proxy.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<PieMenu.Model.PieButton, bool> buttonEnabled;

        private readonly System.Collections.Generic.Dictionary<PieMenu.Model.PieButton, System.Collections.Generic.IList<System.Drawing.Bitmap>> buttonIcons;

        /// <summary>
        /// Maps each generated placeholder button to the empty direction it stands for.
        /// BuildDisplayDefinition fills it and Rebuild clears it first. Placeholders count as
        /// disabled unless drop mode is active.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<PieMenu.Model.PieButton, PieMenu.Model.PieDirection> placeholderSlots;

        /// <summary>
        /// Selection captured at open. Drops use it, and HasSelection decides whether placeholders
        /// are added.
        /// </summary>
        private readonly System.Collections.Generic.List<IGH_DocumentObject> selectedObjects;

        private readonly int ownerId;

        /// <summary>
        /// When true, any selection puts the menu in drop mode without Ctrl, and the title gets the
        /// drop prefix.
        /// </summary>
        private readonly bool alwaysDrop;

        /// <summary>
        /// Set only by UpdateHover. IsButtonEnabled and Activate read it to decide between running
        /// a button and dropping the selection.
        /// </summary>
        private bool dropActive;

        /// <summary>
        /// Each entry is a deep copy of the definition's groups, taken just before an edit; GoBack
        /// pops them.
        /// </summary>
        private readonly System.Collections.Generic.Stack<System.Collections.Generic.List<PieMenu.Model.PieGroup>> undoStack;

        /// <summary>
        /// Temporary title set after an edit or undo; while it is non-null it replaces baseTitle.
        /// </summary>
        private string statusTitle;

        /// <summary>
        /// Set on a Ctrl+left press over a draggable target. A value here means a press is pending
        /// even before movement crosses the drag threshold.
        /// </summary>
        private System.Nullable<System.Drawing.Point> dragStart;

        private PieMenu.Model.PieGroup dragGroup;

        private PieMenu.Model.PieButton dragButton;

        private string dragLabel;

        /// <summary>
        /// Becomes true only once the pointer has moved the system drag distance away from
        /// dragStart.
        /// </summary>
        private bool isDragging;

        private System.Drawing.Point dragPosition;

        private PieSlot dropSlot;

        private System.Drawing.RectangleF dropHighlight;

        private bool dropHighlightActive;

        /// <summary>
        /// Key that opened the menu; releasing it activates the hovered cell. Zero means nothing is
        /// pending. It is cleared when a drag starts, after an edit and once the release has been
        /// handled.
        /// </summary>
        private int holdKey;

        private bool closed;

        private readonly PieMenu.Model.PieDefinition definition;

        private PieLayout layout;

        /// <summary>
        /// Cursor at open, projected into canvas model space; button commands receive it as their
        /// placement point.
        /// </summary>
        private readonly System.Drawing.PointF canvasLocation;

        private PieLayout.PieCell hoveredCell;

        private System.Nullable<PieMenu.Model.PieDirection> hoveredDirection;

        /// <summary>
        /// Angle in radians from the layout centre to the pointer, computed with Atan2; null when
        /// the pointer is over no direction.
        /// </summary>
        private System.Nullable<double> hoveredAngle;

        /// <summary>
        /// One degree. Smaller turns of the pointer angle do not count as a hover change, so they
        /// cause no redraw.
        /// </summary>
        private const double AngleThreshold = Math.PI / 180.0;

        public PieMenuSession(
            Grasshopper.GUI.Canvas.GH_Canvas canvas,
            PieMenu.Model.PieDefinition definition,
            int ownerId,
            System.Drawing.Point cursor,
            int holdKey,
            bool alwaysDrop,
            System.Action<PieMenuSession> onClosed)
        {
            buttonEnabled = new System.Collections.Generic.Dictionary<PieMenu.Model.PieButton, bool>();
            buttonIcons = new System.Collections.Generic.Dictionary<PieMenu.Model.PieButton, System.Collections.Generic.IList<System.Drawing.Bitmap>>();
            placeholderSlots = new System.Collections.Generic.Dictionary<PieMenu.Model.PieButton, PieMenu.Model.PieDirection>();
            undoStack = new System.Collections.Generic.Stack<System.Collections.Generic.List<PieMenu.Model.PieGroup>>();
            this.canvas = canvas;
            this.definition = definition;
            this.ownerId = ownerId;
            this.holdKey = holdKey;
            this.alwaysDrop = alwaysDrop;
            this.onClosed = onClosed;
            // A null document gives an empty selection, so no placeholders are added and drop mode
            // never starts.
            selectedObjects = canvas.Document?.SelectedObjects()
                ?? new System.Collections.Generic.List<IGH_DocumentObject>();
            baseTitle = alwaysDrop
                ? ResourceStrings.Strings.DropTitlePrefix() + definition.Name
                : definition.Name;
            // Screen cursor, converted to canvas client coordinates, then unprojected into the
            // canvas viewport's model space.
            canvasLocation = canvas.Viewport.UnprojectPoint(canvas.PointToClient(cursor));
            dpiScale = ScreenUtil.GetDpiScale(canvas.Handle);
            System.Drawing.Rectangle canvasRect = canvas.RectangleToScreen(canvas.ClientRectangle);
            System.Windows.Forms.Form form = canvas.FindForm();
            // The top-level form's handle is preferred as the overlay owner; the canvas handle is
            // used when there is no form.
            System.IntPtr ownerHandle = (form != null)
                ? form.Handle
                : canvas.Handle;
            System.Drawing.Rectangle windowRect = ScreenUtil.GetWindowBounds(ownerHandle);
            System.Drawing.Rectangle screenRect = ScreenUtil.GetScreenBounds(cursor, out System.Drawing.Rectangle workingArea);
            // The overlay covers the union of the owner window, the canvas and the cursor's
            // screen. All later layout and hit-test coordinates are relative to
            // overlayRect.Location.
            System.Drawing.Rectangle overlayRect = System.Drawing.Rectangle.Union(
                System.Drawing.Rectangle.Union(windowRect, canvasRect),
                screenRect);
            window = new OverlayWindow(ownerHandle, overlayRect);
            // Runs on the overlay graphics before Rebuild, which measures label text on that same
            // graphics through MeasureText.
            IconLoader.PrepareGraphics(window.GetCanvas());
            iconLoader = new IconLoader(dpiScale);
            System.Drawing.Rectangle targetArea = workingArea.IsEmpty
                ? canvasRect
                : workingArea;
            // Example: overlay origin (-1920,0) and working area (0,0,1920,1040) give screenArea
            // (1920,0,1920,1040).
            screenArea = new System.Drawing.RectangleF(
                targetArea.X - overlayRect.X,
                targetArea.Y - overlayRect.Y,
                targetArea.Width,
                targetArea.Height);
            anchor = new System.Drawing.PointF(
                cursor.X - overlayRect.X,
                cursor.Y - overlayRect.Y);
            // The layout is null until this first Rebuild, so it must run before GetLayout below.
            Rebuild();
            // The layout centre can differ from the anchor when the menu is shifted to fit
            // screenArea. Adding the overlay origin turns it back into screen coordinates, and the
            // cursor is moved there so the menu opens centred under it.
            System.Drawing.Point point = System.Drawing.Point.Round(GetLayout().Center());
            point.Offset(overlayRect.Location);
            if (point != ScreenUtil.GetCursorPosition())
            {
                ScreenUtil.SetCursorPosition(point);
            }
            // Close detaches these same three handlers.
            window.AddMouseMove(this.OnMouseMove);
            window.AddMouseDown(this.OnMouseDown);
            window.AddLeftButtonUp(this.OnLeftButtonUp);
        }

        public PieMenu.Model.PieDefinition GetDefinition()
        {
            return definition;
        }

        public string GetTitle()
        {
            return statusTitle ?? baseTitle;
        }

        public bool HasSelection()
        {
            return selectedObjects.Count > 0;
        }

        public PieLayout GetLayout()
        {
            return layout;
        }

        private void SetLayout(PieLayout value)
        {
            layout = value;
        }

        public System.Drawing.PointF GetCenter()
        {
            return canvasLocation;
        }

        public PieLayout.PieCell GetHoveredCell()
        {
            return hoveredCell;
        }

        private void SetHoveredCell(PieLayout.PieCell value)
        {
            hoveredCell = value;
        }

        public System.Nullable<PieMenu.Model.PieDirection> GetHoveredDirection()
        {
            return hoveredDirection;
        }

        private void SetHoveredDirection(
            System.Nullable<PieMenu.Model.PieDirection> value)
        {
            hoveredDirection = value;
        }

        public System.Nullable<double> GetHoveredAngle()
        {
            return hoveredAngle;
        }

        private void SetHoveredAngle(System.Nullable<double> value)
        {
            hoveredAngle = value;
        }

        public bool IsOpen()
        {
            return !closed;
        }

        /// <summary>
        /// Nonzero while the opening key's release has not yet been handled.
        /// </summary>
        public bool IsHoldKeyPending()
        {
            return holdKey != 0;
        }

        /// <summary>
        /// Unlike RefreshHover, this skips the closed and hold-key checks and always redraws.
        /// </summary>
        public void UpdateFromCursor()
        {
            UpdateHover(GetCursorInWindow());
            Render();
        }

        /// <summary>
        /// In drop mode every button counts as enabled, placeholders included. Otherwise
        /// placeholders are never enabled, and a button missing from buttonEnabled is disabled.
        /// </summary>
        public bool IsButtonEnabled(PieMenu.Model.PieButton button)
        {
            bool enabled;
            return dropActive
                || (!placeholderSlots.ContainsKey(button)
                    && buttonEnabled.TryGetValue(button, out enabled)
                    && enabled);
        }

        /// <summary>
        /// Redraws only when UpdateHover reports a change, then checks whether the hold key has
        /// been released.
        /// </summary>
        public void RefreshHover()
        {
            if (closed)
            {
                return;
            }
            if (UpdateHover(GetCursorInWindow()))
            {
                Render();
            }
            CheckHoldKey();
        }

        /// <summary>
        /// Succeeds only when the slice in that direction has exactly one enabled cell. It returns
        /// false when there is no slice or when the slice has zero or several enabled cells.
        /// </summary>
        public bool SelectDirection(PieMenu.Model.PieDirection direction)
        {
            PieLayout.PieSlice slice = GetLayout().SliceFor(direction);
            PieLayout.PieCell cell = (slice == null)
                ? null
                : GetSingleEnabledCell(slice);
            if (cell == null)
            {
                return false;
            }
            Activate(cell);
            return true;
        }

        public void ActivateHovered()
        {
            if (GetHoveredCell() != null)
            {
                Activate(GetHoveredCell());
            }
        }

        /// <summary>
        /// Ignored after Close, during a pending press or drag, and when there is nothing to undo.
        /// The whole group list is restored, and the title says whether further undo steps remain.
        /// </summary>
        public void GoBack()
        {
            if (closed || dragStart.HasValue || undoStack.Count == 0)
            {
                return;
            }
            GetDefinition().Groups = undoStack.Pop();
            statusTitle = (undoStack.Count > 0)
                ? ResourceStrings.Strings.UndoTitle()
                : ResourceStrings.Strings.UndoCompleteTitle();
            RefreshAfterEdit();
        }

        /// <summary>
        /// The closed flag makes repeated calls do nothing. Mouse capture is released if a press
        /// was pending.
        /// </summary>
        public void Close()
        {
            if (closed)
            {
                return;
            }
            closed = true;
            if (dragStart.HasValue)
            {
                window.SetMouseCapture(false);
            }
            window.RemoveMouseMove(this.OnMouseMove);
            window.RemoveMouseDown(this.OnMouseDown);
            window.RemoveLeftButtonUp(this.OnLeftButtonUp);
            window.Dispose();
            iconLoader.Dispose();
            // onClosed runs last, after the window and icon loader have been disposed.
            onClosed(this);
        }

        /// <summary>
        /// Everything derived from the definition is recomputed here. It must follow any change to
        /// Groups or isDragging, because placeholders depend on both.
        /// </summary>
        private void Rebuild()
        {
            buttonEnabled.Clear();
            buttonIcons.Clear();
            foreach (
                PieMenu.Model.PieButton pieButton in
                    GetDefinition()
                        .Groups
                        .SelectMany(group => group.Buttons))
            {
                // All returns true for an empty component list, so a button with an action and no
                // components is enabled.
                buttonEnabled[pieButton] = pieButton.HasAction
                    && pieButton
                        .Components
                        .All(component => ButtonIconLoader.FindProxy(component) != null);
                buttonIcons[pieButton] = ButtonIconLoader.LoadIcons(pieButton);
            }
            // Cleared here because the BuildDisplayDefinition call below refills it for the new
            // layout.
            placeholderSlots.Clear();
            SetLayout(
                PieLayout.Create(
                    BuildDisplayDefinition(),
                    anchor,
                    screenArea,
                    dpiScale,
                    MeasureText,
                    GetDefinition().ResolvedLayout));
        }

        /// <summary>
        /// With no selection and no drag, the definition's own group list is used as it is.
        /// Otherwise a copy of the list gets one placeholder group for each FillOrder direction
        /// that has no group, so the stored Groups list never receives placeholders.
        /// </summary>
        private PieMenu.Model.PieDefinition BuildDisplayDefinition()
        {
            if (!HasSelection() && !isDragging)
            {
                return new PieMenu.Model.PieDefinition
                {
                    Name = this.GetTitle(),
                    Layout = this.GetDefinition().Layout,
                    Groups = this.GetDefinition().Groups
                };
            }
            PieMenu.Model.PieDefinition pieDefinition =
                new PieMenu.Model.PieDefinition
                {
                    Name = this.GetTitle(),
                    Layout = this.GetDefinition().Layout,
                    Groups = new System.Collections.Generic.List<PieMenu.Model.PieGroup>(this.GetDefinition().Groups)
                };
            for (
                int index = 0
                ; index < PieMenu.Model.PieDirections.FillOrder.Length
                ; index++
            )
            {
                PieMenu.Model.PieDirection direction =
                    PieMenu.Model.PieDirections.FillOrder[index];
                // The stored definition is checked, not the copy, so placeholders added earlier in
                // this loop do not affect the check.
                if (this.GetDefinition().GroupAt(direction) == null)
                {
                    // Placeholder label depends on mode: drop-here while dragging, add-here when
                    // alwaysDrop is set, and add-selection otherwise.
                    PieMenu.Model.PieButton pieButton =
                        new PieMenu.Model.PieButton
                        {
                            Label = (
                                isDragging
                                    ? ResourceStrings.Strings.DropHereLabel()
                                    : (
                                        alwaysDrop
                                            ? ResourceStrings.Strings.AddHereLabel()
                                            : ResourceStrings.Strings.AddSelectionLabel()
                                    )
                            )
                        };
                    placeholderSlots[pieButton] = direction;
                    pieDefinition.Groups.Add(
                        new PieMenu.Model.PieGroup
                        {
                            Slot = direction,
                            Rows =
                            {
                            new System.Collections.Generic.List<PieMenu.Model.PieButton>
                            {
                                pieButton
                            }
                                }
                        }
                    );
                }
            }
            return pieDefinition;
        }

        /// <summary>
        /// While a press is pending, moves only feed the drag, and hover and hold-key handling
        /// pause.
        /// </summary>
        private void OnMouseMove(System.Drawing.Point location)
        {
            if (closed)
            {
                return;
            }
            if (dragStart.HasValue)
            {
                UpdateDrag(location);
                return;
            }
            if (UpdateHover(location))
            {
                Render();
            }
            CheckHoldKey();
        }

        private void OnMouseDown(
            System.Drawing.Point location,
            System.Windows.Forms.MouseButtons button)
        {
            if (closed)
            {
                return;
            }
            System.Drawing.PointF point =
                new System.Drawing.PointF(location.X, location.Y);
            switch (button)
            {
                // Right-click on a real button deletes it. A right-click on a placeholder, on
                // empty space or outside the menu closes the menu.
                case System.Windows.Forms.MouseButtons.Right:
                    {
                        PieLayout.PieCell cell = GetLayout().CellAt(point);
                        if (cell != null
                            && !placeholderSlots.ContainsKey(cell.Button()))
                        {
                            DeleteButton(cell.Button());
                            return;
                        }
                        Close();
                        return;
                    }
                case System.Windows.Forms.MouseButtons.Left:
                    break;
                // Any other mouse button closes the menu.
                default:
                    Close();
                    return;
            }

            // start drag
            if ((System.Windows.Forms.Control.ModifierKeys
                & System.Windows.Forms.Keys.Control) != 0
                    && PieMenuPainter.TryGetTarget(
                        GetLayout(),
                        point,
                        placeholderSlots,
                        out dragGroup,
                        out dragButton,
                        out dragLabel))
            {
                // Only the press is recorded here. UpdateDrag turns it into a drag once the
                // pointer moves far enough. Capture keeps the move and release events coming when
                // the pointer leaves the window.
                dragStart = location;
                dragPosition = location;
                window.SetMouseCapture(true);
                return;
            }
            // selection
            UpdateHover(location);
            // UpdateHover drops disabled cells, so a click on a disabled button falls through to
            // Close. A click inside a slice whose only enabled cell is elsewhere still activates
            // that cell.
            if (GetHoveredCell() != null)
            {
                Activate(GetHoveredCell());
                return;
            }
            Close(); // closes pie menu when clicking outside
        }

        /// <summary>
        /// Handles the release after a Ctrl press. If the drag threshold was never crossed, it acts
        /// as a click and activates the hovered cell under the pointer; otherwise the menu stays
        /// open.
        /// </summary>
        private void OnLeftButtonUp(System.Drawing.Point location)
        {
            if (closed || !dragStart.HasValue)
            {
                return;
            }
            // These values are read before EndDrag clears them.
            bool wasDragging = isDragging;
            PieSlot target = dropSlot;
            EndDrag();
            if (wasDragging)
            {
                // EndDrag does not clear dragLabel, so the label of the moved button is still
                // available here.
                string label = dragLabel;
                if (target != null)
                {
                    ApplyEdit(
                        pieDefinition => PieLayoutEditor.PlaceButton(pieDefinition, target),
                        ResourceStrings.Strings.MovedPrefix() +
                            label +
                            ResourceStrings.Strings.TitleSuffix());
                    return;
                }
                // A drop outside any slot rebuilds the layout, which removes the drop-here
                // placeholders because isDragging is now false, and then redraws.
                Rebuild();
                UpdateHover(location);
                Render();
                return;
            }
            UpdateHover(location);
            if (GetHoveredCell() != null)
            {
                Activate(GetHoveredCell());
            }
        }

        /// <summary>
        /// Moves within SystemInformation.DragSize of the press are ignored. Example: with a size
        /// of 4x4, moving 3 px right and 2 px down keeps the press pending, while moving 4 px along
        /// either axis starts the drag.
        /// </summary>
        private void UpdateDrag(System.Drawing.Point location)
        {
            dragPosition = location;
            if (!isDragging)
            {
                System.Drawing.Size dragSize =
                    System.Windows.Forms.SystemInformation.DragSize;
                if (System.Math.Abs(location.X - dragStart.Value.X)
                    < dragSize.Width
                        && System.Math.Abs(location.Y - dragStart.Value.Y)
                            < dragSize.Height)
                {
                    return;
                }
                // A drag cancels the pending hold key and the hover, and rebuilds the layout so
                // empty directions show drop-here placeholders.
                isDragging = true;
                holdKey = 0;
                SetHoveredCell(null);
                Rebuild();
            }
            // HitTest returns the slot under the pointer, or null, and outputs the highlight
            // rectangle and flag that Render draws.
            dropSlot =
                PieMenuPainter.HitTest(
                    GetLayout(),
                    new System.Drawing.PointF(location.X, location.Y),
                    dragGroup,
                    dragButton,
                    placeholderSlots,
                    out dropHighlight,
                    out dropHighlightActive);
            Render();
        }

        /// <summary>
        /// dragLabel and the highlight fields keep their values, but Render ignores them once
        /// isDragging is false.
        /// </summary>
        private void EndDrag()
        {
            window.SetMouseCapture(false);
            dragStart = null;
            isDragging = false;
            dropSlot = null;
            dragGroup = null;
            dragButton = null;
        }

        /// <summary>
        /// Acts only when the hold key has just been released. holdKey is cleared before Activate
        /// so the release is handled once; a release over no cell leaves the menu open.
        /// </summary>
        private void CheckHoldKey()
        {
            if (closed)
            {
                return;
            }
            if (dragStart.HasValue)
            {
                return;
            }
            if (holdKey == 0)
            {
                return;
            }
            if (ScreenUtil.IsKeyDown(holdKey))
            {
                return;
            }
            holdKey = 0;
            if (GetHoveredCell() != null)
            {
                Activate(GetHoveredCell());
            }
        }

        /// <summary>
        /// Converts the screen cursor to overlay-window coordinates using the window's current
        /// bounds.
        /// </summary>
        private System.Drawing.Point GetCursorInWindow()
        {
            System.Drawing.Point point = ScreenUtil.GetCursorPosition();
            return new System.Drawing.Point(
                point.X - window.GetBounds().X,
                point.Y - window.GetBounds().Y);
        }

        /// <summary>
        /// Returns true when a redraw is needed because the target cell, direction, drop mode or
        /// angle changed; the angle counts only beyond AngleThreshold. A direct hit on a disabled
        /// cell gives no target. A point inside a slice but outside its cells targets the slice's
        /// single enabled cell, if it has one.
        /// </summary>
        private bool UpdateHover(System.Drawing.Point location)
        {
            // Drop mode is recomputed on every pass, so pressing or releasing Ctrl switches it. It
            // needs a selection plus either alwaysDrop or Ctrl.
            bool dropping = HasSelection()
                && (alwaysDrop || (
                    System.Windows.Forms.Control.ModifierKeys
                        & System.Windows.Forms.Keys.Control) != 0);
            bool dropChanged = dropping != dropActive;
            dropActive = dropping;
            System.Drawing.PointF point
                = new System.Drawing.PointF(location.X, location.Y);
            System.Nullable<
                PieMenu.Model.PieDirection > direction =
                    GetLayout().DirectionAt(point);
            PieLayout.PieCell cell = GetLayout().CellAt(point);
            PieLayout.PieSlice slice = GetLayout().SliceAt(point);
            PieLayout.PieCell target = (cell != null)
                ? ((!IsButtonEnabled(cell.Button())) ? null : cell)
                : ((slice != null) ? GetSingleEnabledCell(slice) : null);
            System.Nullable<double> angle
                = direction.HasValue
                    ? new System.Nullable<double>(
                        System.Math.Atan2(
                            point.Y - GetLayout().Center().Y,
                            point.X - GetLayout().Center().X))
                    : null;
            System.Nullable<double> previousAngle = GetHoveredAngle();
            // A change in whether an angle exists always counts. When both angles exist,
            // IEEERemainder with 2π wraps their difference into [-π, π]. Example: going from 3.14
            // to -3.14 gives a raw difference of -6.28, which wraps to about 0.0032. That is below
            // the 0.01745 threshold, so it is no change.
            bool angleChanged = (angle.HasValue == previousAngle.HasValue)
                ? angle.HasValue
                    && (
                        System.Math.Abs(
                            System.Math.IEEERemainder(
                                angle.Value - previousAngle.Value,
                                6.283185307179586
                            )
                        ) > AngleThreshold
                    )
                : true;

            if (target == GetHoveredCell())
            {
                if (direction == GetHoveredDirection() && !angleChanged && !dropChanged)
                {
                    return false;
                }
            }
            SetHoveredCell(target);
            SetHoveredDirection(direction);
            // The stored angle moves only when the change passes the threshold, so slow drift is
            // measured against the last stored value, not against the previous step.
            if (angleChanged)
            {
                SetHoveredAngle(angle);
            }
            return true;
        }

        /// <summary>
        /// Redraws the whole overlay. During a drag, hover and angle are suppressed, and the drop
        /// highlight and a floating label at the pointer are drawn instead.
        /// </summary>
        private void Render()
        {
            window.ClearCanvas();
            System.Drawing.Graphics graphics = window.GetCanvas();
            PieInteraction interaction = new PieInteraction(
                GetLayout(),
                GetTitle(),
                IsButtonEnabled,
                GetIcons
            );
            interaction.SetHoveredCell(isDragging
                ? null
                : GetHoveredCell());
            interaction.SetLastAngle(
                !isDragging
                    ? GetHoveredAngle()
                    : default(System.Nullable<double>)
            );
            iconLoader.Draw(graphics, interaction);
            if (isDragging)
            {
                if (dropSlot != null)
                {
                    PieMenuPainter.DrawHighlight(graphics, dropHighlight, dropHighlightActive, dpiScale);
                }
                PieMenuPainter.DrawLabel(graphics, dragLabel, iconLoader.GetFont(), dragPosition, dpiScale);
            }
            System.Drawing.RectangleF bounds =
                GetLayout().Bounds();
            // The layout bounds are grown by 4 px on each side before being passed to
            // SetMinimumAlpha.
            bounds.Inflate(4f, 4f);
            window.SetMinimumAlpha(System.Drawing.Rectangle.Round(bounds));
            window.PresentLayeredBitmap();
        }

        /// <summary>
        /// Take(2) stops after the second enabled cell. Only a result of exactly one returns a
        /// cell.
        /// </summary>
        private PieLayout.PieCell GetSingleEnabledCell(PieLayout.PieSlice slice)
        {
            System.Collections.Generic.List<PieLayout.PieCell> enabledCells =
                slice.Cells().Where(IsCellEnabled).Take(2).ToList();
            if (enabledCells.Count != 1)
            {
                return null;
            }
            return enabledCells[0];
        }

        private void DeleteButton(PieMenu.Model.PieButton button)
        {
            ApplyEdit(
                pieDefinition => PieLayoutEditor.RemoveButton(pieDefinition, button),
                ResourceStrings.Strings.RemovedPrefix() + PieLayout.GetLabel(button) + ResourceStrings.Strings.TitleSuffix()
            );
        }

        /// <summary>
        /// The snapshot is taken before the edit mutates the definition in place, so GoBack can
        /// restore it. holdKey is cleared so releasing the key after an edit does not fire a
        /// button.
        /// </summary>
        private void ApplyEdit(
            System.Action<PieMenu.Model.PieDefinition> edit,
            string title)
        {
            undoStack.Push(
                PieMenuStore.DeepCopy<PieMenu.Model.PieDefinition>(GetDefinition()).Groups);
            edit(GetDefinition());
            statusTitle = title;
            holdKey = 0;
            RefreshAfterEdit();
        }

        /// <summary>
        /// The edited definition drives a new layout, and hover is recomputed at the current cursor
        /// before the redraw.
        /// </summary>
        private void RefreshAfterEdit()
        {
            ViewRefresher.Refresh();
            Rebuild();
            UpdateHover(GetCursorInWindow());
            Render();
        }

        /// <summary>
        /// Disabled buttons are ignored. Otherwise the session closes first, and the work is queued
        /// on the canvas through BeginInvoke using values copied into locals.
        /// </summary>
        private void Activate(PieLayout.PieCell cell)
        {
            PieMenu.Model.PieButton button = cell.Button();
            if (!IsButtonEnabled(button))
            {
                return;
            }
            bool dropping = dropActive;
            Close();
            Grasshopper.GUI.Canvas.GH_Canvas targetCanvas = canvas;
            System.Drawing.PointF location = GetCenter();
            System.Action action;
            if (dropping)
            {
                PieMenu.Model.PieDirection slot;
                // A placeholder yields a source for its empty direction; a real button yields its
                // slice direction and row.
                SourceFactory source = placeholderSlots.TryGetValue(button, out slot)
                    ? SourceFactory.Create(slot)
                    : SourceFactory.Create(cell.Slice().Direction(), cell.Row());
                System.Collections.Generic.List<IGH_DocumentObject> objects = selectedObjects;
                int owner = ownerId;
                string definitionName = GetDefinition().Name;
                action = () => DropHandler.Handle(
                    targetCanvas.FindForm(),
                    owner,
                    definitionName,
                    source,
                    targetCanvas.Document,
                    objects);
            }
            else
            {
                action = () => ButtonCommandRunner.Execute(targetCanvas, button, location);
            }
            // A failure to queue the action is logged; the session is already closed at this
            // point.
            try
            {
                targetCanvas.BeginInvoke(action);
            }
            catch (System.Exception e)
            {
                App.Dialogs.Logger.LogException(e);
            }
        }

        private System.Drawing.SizeF MeasureText(string text)
        {
            return iconLoader.MeasureText(window.GetCanvas(), text);
        }

        /// <summary>
        /// Returns null for a button that the latest Rebuild did not see.
        /// </summary>
        private System.Collections.Generic.IList<System.Drawing.Bitmap> GetIcons(
            PieMenu.Model.PieButton button)
        {
            System.Collections.Generic.IList<System.Drawing.Bitmap> result;
            if (!buttonIcons.TryGetValue(button, out result))
            {
                return null;
            }
            return result;
        }

        private bool IsCellEnabled(PieLayout.PieCell cell)
        {
            return IsButtonEnabled(cell.Button());
        }
    }
}
