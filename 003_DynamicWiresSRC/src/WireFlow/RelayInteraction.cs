/*
 * Lets the user drag a right-button curve, with Shift held, across visible Grasshopper wires and
 * then inserts relays into the wires it crossed. TryActivate starts it on a Shift+right press. The
 * constructor snapshots every visible wire once and flattens it for hit testing. Each mouse move
 * that travels far enough adds a drag point, tests the new segment against the wires not yet hit,
 * and regroups the hits by source parameter with an averaged, de-overlapped pivot per group.
 * Releasing the right button commits one relay per group inside a single undo record. Escape
 * discards everything, and Destroy unhooks painting and disposes the wire snapshot.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Grasshopper.Kernel.Special;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using App.Data;
using Resources;

namespace WireFlow
{
    /// <summary>
    /// Interactive relay placement by dragging a curve across visible wires.
    /// One long drag cuts every wire crossed by the curve. Wires sharing the same
    /// source are grouped so each group has one relay with one input and one
    /// output, then every intersected wire is rerouted through its group's relay.
    /// </summary>
    public class RelayInteraction : GH_AbstractInteraction
    {
        /// <summary>
        /// Per-wire state for one drag. CrossPoint is meaningful only once HasCrossing is set, and
        /// a set flag keeps the wire from being hit a second time.
        /// </summary>
        private sealed class WireCandidate
        {
            public RGH_Wire Wire;
            public HitTest.FlattenedPath FlatPath;
            public PointF CrossPoint;
            public bool HasCrossing;
        }

        /// <summary>
        /// One relay to be created: every member wire shares SourceParam, and Pivot is where the
        /// relay will sit on the canvas.
        /// </summary>
        private sealed class RelayGroup
        {
            public IGH_Param SourceParam;
            public List<WireCandidate> Members = new List<WireCandidate>();
            public PointF Pivot;
        }

        /// <summary>
        /// CutRadius, RelayWidth and RelayHeight are canvas units. MinDragLength is compared
        /// against DragLength, which converts the drag to screen pixels.
        /// </summary>
        private const float CutRadius = 5f;      // hit tolerance around the drag curve (canvas px)
        private const float RelayWidth = 40f;    // relay chip width
        private const float RelayHeight = 16f;   // relay stadium height
        private const float MinDragLength = 4f;  // min drag length (screen px) to commit

        protected bool dragging = false;
        protected bool relayDone = false;
        protected List<PointF> canvasPts;   // drag curve overlay

        /// <summary>
        /// Snapshot taken at construction, so wires that appear later in the drag are never
        /// considered.
        /// </summary>
        private List<WireCandidate> visibleWires;  // all visible wires with their flattened geometry
        private List<WireCandidate> hitWires;      // wires actually hit by the drawn curve, staged for commit
        private List<RelayGroup> relayGroups;      // wires sharing the same output source

        public RelayInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent) : base(canvas, mouseEvent, true)
        {
            // The curve starts at the mouse-down location.
            canvasPts = new List<PointF> { mouseEvent.CanvasLocation };

            hitWires = new List<WireCandidate>();
            relayGroups = new List<RelayGroup>();
            visibleWires = new List<WireCandidate>();
            // Each wire is flattened once up front, so every later mouse move only runs polyline
            // tests.
            foreach (var entry in RGH_Wire.FindAllVisibleWires(canvas))
            {
                visibleWires.Add(new WireCandidate { Wire = entry, FlatPath = HitTest.FlattenWire(entry) });
            }

            dragging = true;
            relayDone = false;
            canvas.Cursor = Cursors.Cross;

            canvas.CanvasPostPaintObjects += OnPostPaint;
            canvas.Invalidate();
        }

        /// <summary>
        /// Returns null unless the right button is pressed with Shift and without Alt. It also
        /// returns null while a RelayInteraction is already active, so a second one never stacks.
        /// </summary>
        public static RelayInteraction TryActivate(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Right &&
                (Control.ModifierKeys & Keys.Shift) != 0 &&
                (Control.ModifierKeys & Keys.Alt) == 0 &&
                !(canvas.ActiveInteraction is RelayInteraction))
            {
                return new RelayInteraction(canvas, e);
            }
            return null;
        }

        // Tests the newest drag segment against every visible wire that has not been hit yet.
        private void TraceSegment(PointF from, PointF to)
        {
            // Segments with squared length at most 0.0001 are ignored, matching the
            // degenerate-segment rule in HitTest.
            if (HitTest.SquaredDistance(from, to) <= 0.0001f) return;

            var segment = new HitTest.Segment(from, to, CutRadius);
            var changed = false;
            foreach (var wire in visibleWires)
            {
                // Wires already hit keep their first crossing point, so a curve that recrosses a
                // wire changes nothing for it.
                if (wire.HasCrossing) continue;
                if (!HitTest.PathHitsSegment(wire.FlatPath, segment, CutRadius, out PointF hitPoint)) continue;
                wire.CrossPoint = SnapToWire(wire.Wire, hitPoint);
                wire.HasCrossing = true;
                hitWires.Add(wire);
                changed = true;
            }

            // Groups and pivots are rebuilt only when a new wire was hit, not on every mouse move.
            if (changed) RebuildGroups();
        }

        // Snap a point to the wire's true Bezier curve.
        private static PointF SnapToWire(RGH_Wire wire, PointF p)
        {
            // ClosestPoint gives a curve parameter t, which PointAt turns back into a canvas
            // point. Any exception, or a null or failed curve lookup, falls back to the
            // flattened-path hit point.
            try
            {
                var curve = wire.Bezier;
                if (curve != null && curve.ClosestPoint(RGH_Wire.ToPoint3d(p), out double t))
                    return wire.PointAt((float)t);
            }
            catch (Exception) { }
            return p;
        }

        private void RebuildGroups()
        {
            // The groups are recomputed from scratch from hitWires. Group order follows the order
            // in which each source was first hit, and SpreadPivots depends on that order.
            relayGroups.Clear();
            var groups = new Dictionary<Guid, RelayGroup>();
            foreach (var hit in hitWires)
            {
                // Grouping uses the source parameter's InstanceGuid, so wires from the same output
                // share one relay.
                var guid = hit.Wire.Source.InstanceGuid;
                if (!groups.TryGetValue(guid, out var group))
                {
                    group = new RelayGroup { SourceParam = hit.Wire.Source };
                    groups.Add(guid, group);
                    relayGroups.Add(group);
                }
                group.Members.Add(hit);
            }

            // One hit per wire already guarantees each resulting Relay has one input and one output.
            PointF[] pivots = new PointF[relayGroups.Count];
            for (int i = 0; i < relayGroups.Count; i++)
            {
                PointF sum = new PointF(0f, 0f);
                RelayGroup g = relayGroups[i];
                foreach (WireCandidate wire in g.Members)
                {
                    sum.X += wire.CrossPoint.X; sum.Y += wire.CrossPoint.Y;
                }
                // The pivot is the mean of the members' crossing points. Example: hits at (100,50)
                // and (120,70) give (110,60). Every group has at least one member, so the division
                // is never by zero.
                pivots[i] = new PointF(sum.X / g.Members.Count, sum.Y / g.Members.Count);
            }
            SpreadPivots(pivots);
            for (int i = 0; i < relayGroups.Count; i++) relayGroups[i].Pivot = pivots[i];
        }

        // Overlapping relays are pushed down so they stack vertically.
        private void SpreadPivots(PointF[] pivots)
        {
            // Earlier pivots never move. Each later pivot is checked against all earlier ones for
            // up to 32 passes.
            for (int i = 1; i < pivots.Length; i++)
            {
                for (int iter = 0; iter < 32; iter++)
                {
                    bool moved = false;
                    for (int j = 0; j < i; j++)
                    {
                        // Two relays overlap when they are closer than RelayWidth horizontally and
                        // 20 vertically. The later one keeps its X and is placed 20 below the one
                        // it hit. Example: (100,50) and (110,55) overlap (dx 10, dy 5), so the
                        // second moves to (110,70). Another pass then checks that new spot.
                        if (Math.Abs(pivots[i].X - pivots[j].X) < RelayWidth && Math.Abs(pivots[i].Y - pivots[j].Y) < 20f)
                        {
                            pivots[i] = new PointF(pivots[i].X, pivots[j].Y + 20f);
                            moved = true;
                        }
                    }
                    if (!moved) break;
                }
            }
        }

        // Length of the drag curve in screen pixels.
        private float DragLength()
        {
            float length = 0f;
            for (int i = 1; i < canvasPts.Count; i++)
                length += GH_GraphicsUtil.Distance(canvasPts[i - 1], canvasPts[i]);
            // The point list is in canvas units. Multiplying by Zoom converts it to screen pixels,
            // so the MinDragLength threshold feels the same at every zoom level.
            return length * Canvas.Viewport.Zoom;
        }

        // Realize every [source,target] pairing. Wires sharing a source become one relay; different
        // sources remain in separate groups. Each grouped wire still has only one pair.
        private void CommitRelays()
        {
            // Nothing is committed without at least one group or outside a document canvas.
            if (relayGroups.Count == 0 || !Canvas.IsDocument) return;
            var doc = Canvas.Document;
            if (doc == null) return;

            try
            {
                // AutoSave runs before any change, so the autosave captures the pre-relay state.
                doc.AutoSave(GH_AutoSaveTrigger.wire_event);

                var actions = new List<IGH_UndoAction>();
                var recorded = new HashSet<Guid>();

                // The wire state of each affected target is recorded before any rewiring, so undo
                // restores the original sources. The HashSet records a target only once even when
                // several of its hit wires were crossed.
                foreach (var group in relayGroups)
                    foreach (var hit in group.Members)
                        if (recorded.Add(hit.Wire.Target.InstanceGuid))
                            actions.Add(new GH_WireAction(hit.Wire.Target));

                foreach (var group in relayGroups)
                {
                    // For each group, the relay is created, placed at the pivot and given the
                    // first member target's wire display style. It is then added to the document,
                    // and its add and wire undo actions are recorded before it gets its source.
                    var relay = new GH_Relay();
                    relay.CreateAttributes();
                    relay.Attributes.Pivot = group.Pivot;
                    relay.WireDisplay = group.Members[0].Wire.Target.WireDisplay;
                    relay.ExpirePreview(false);

                    doc.AddObject(relay, false);
                    actions.Add(new GH_AddObjectAction(relay));
                    actions.Add(new GH_WireAction(relay));

                    relay.AddSource(group.SourceParam);
                    relay.ResolveDisplayName();

                    // Each member target swaps the group's source for the relay. Together with
                    // AddSource, this routes source → relay → targets.
                    foreach (var hit in group.Members)
                        hit.Wire.Target.ReplaceSource(group.SourceParam, relay);
                }

                // All actions become one undo record, and NewSolution(false) then recomputes the
                // document. Any exception is written to the Rhino command line with its message.
                doc.UndoUtil.RecordEvent(StringTable.Text120(), actions);
                doc.NewSolution(false);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(StringTable.Text121() + ex.Message);
            }
        }

        // Draws the pending relays with their preview wires, plus the drag curve.
        private void OnPostPaint(GH_Canvas c)
        {
            // After a commit the preview is no longer drawn, even if the interaction lingers until
            // the next mouse move.
            if (relayDone) return;

            // Saving and restoring the Graphics state keeps the antialias setting from leaking
            // into the rest of the canvas painting.
            var gs = c.Graphics.Save();
            try
            {
                var g = c.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Widths are multiplied by ZoomInverse so pens keep a constant on-screen thickness
                // at any zoom.
                float s = c.Viewport.ZoomInverse;

                foreach (RelayGroup relay in relayGroups)
                {
                    using (var wirePen = new Pen(Color.FromArgb(220, Palette.Accent), 2f * s))
                    {
                        PointF relayInputGrip  = new PointF(relay.Pivot.X - RelayWidth / 2f, relay.Pivot.Y); // the relay's input grip is on its left
                        PointF relayOutputGrip = new PointF(relay.Pivot.X + RelayWidth / 2f, relay.Pivot.Y);
                        // The preview runs from the source's output grip into the relay's left
                        // grip, then from its right grip to each target's input grip. The chip is
                        // drawn after the wires so it sits on top of them.
                        using (var outgoing = Grasshopper.GUI.Canvas.GH_Painter.ConnectionPath(relay.SourceParam.Attributes.OutputGrip, relayInputGrip,
                                   GH_WireDirection.right, GH_WireDirection.left))
                            g.DrawPath(wirePen, outgoing);
                        foreach (WireCandidate wire in relay.Members)
                        {
                            using (var incoming = Grasshopper.GUI.Canvas.GH_Painter.ConnectionPath(relayOutputGrip, wire.Wire.Target.Attributes.InputGrip,
                                       GH_WireDirection.right, GH_WireDirection.left))
                                g.DrawPath(wirePen, incoming);
                        }
                    }
                    DrawRelayChip(g, relay.Pivot, s);
                }

                if (canvasPts.Count > 1)
                {
                    var pts = canvasPts.ToArray();
                    // The drag curve is drawn twice: a wide translucent stroke underneath and a
                    // thin dashed accent line on top.
                    using (var glow = new Pen(Color.FromArgb(200, Palette.Ink), 5f * s) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
                        g.DrawLines(glow, pts);
                    using (var core = new Pen(Color.FromArgb(235, Palette.Accent), 2f * s) { DashStyle = DashStyle.Dash, LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
                        g.DrawLines(core, pts);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(StringTable.Text122() + ex.Message);
            }
            finally
            {
                c.Graphics.Restore(gs);
            }
        }

        // Relay chip: filled stadium (capsule) with an outline.
        private static void DrawRelayChip(Graphics g, PointF center, float zoomInverse)
        {
            RectangleF bounds = new RectangleF(center.X - RelayWidth / 2f, center.Y - RelayHeight / 2f, RelayWidth, RelayHeight);
            using (var path = new GraphicsPath())
            {
                // Two half circles with a diameter of RelayHeight form the rounded ends: the left
                // one sweeps from the bottom through the left to the top, and the right one from
                // the top through the right to the bottom. The path joins consecutive arcs with a
                // straight top edge, and CloseFigure adds the bottom edge.
                path.AddArc(bounds.Left, bounds.Top, RelayHeight, RelayHeight, 90f, 180f);
                path.AddArc(bounds.Right - RelayHeight, bounds.Top, RelayHeight, RelayHeight, -90f, 180f);
                path.CloseFigure();

                using (var fill = new SolidBrush(Color.FromArgb(200, Palette.Paper)))
                    g.FillPath(fill, path);
                using (var border = new Pen(Color.FromArgb(240, Palette.Accent), 1.5f * zoomInverse))
                    g.DrawPath(border, path);
            }
        }

        // --- mouse / key handling ---

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Once a commit has happened, the next mouse move releases the interaction.
            if (relayDone)
            {
                return GH_ObjectResponse.Release;
            }

            if (dragging)
            {
                if (canvasPts.Count == 0)
                {
                    canvasPts.Add(e.CanvasLocation);
                }
                else
                {
                    PointF last = canvasPts[canvasPts.Count - 1];
                    // A point is added only after more than 2 canvas units of travel, which limits
                    // how many segments are traced.
                    if (GH_GraphicsUtil.Distance(last, e.CanvasLocation) > 2f)
                    {
                        canvasPts.Add(e.CanvasLocation);
                        TraceSegment(last, e.CanvasLocation);
                    }
                }
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }

            sender.Invalidate();
            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the right button ends the drag; other buttons go to the base behavior.
            if (e.Button != MouseButtons.Right) return base.RespondToMouseUp(sender, e);

            dragging = false;
            if (canvasPts.Count == 0)
            {
                canvasPts.Add(e.CanvasLocation);
            }
            else
            {
                PointF last = canvasPts[canvasPts.Count - 1];
                // The release point is added and traced if it differs from the last point, so a
                // quick flick still tests its final stretch.
                if (HitTest.SquaredDistance(last, e.CanvasLocation) > 0.0001f)
                {
                    canvasPts.Add(e.CanvasLocation);
                    TraceSegment(last, e.CanvasLocation);
                }
            }

            // Tiny/no interaction: release without changing the document.
            if (relayGroups.Count == 0 && DragLength() < MinDragLength)
            {
                canvasPts.Clear();
                sender.Invalidate();
                return GH_ObjectResponse.Release;
            }

            CommitRelays();

            // State is cleared after the commit, and relayDone makes the next mouse move return
            // Release.
            canvasPts.Clear();
            hitWires.Clear();
            relayGroups.Clear();
            Plugin.Priority.ContextMenuSwallower.SwallowNextContextMenu();
            relayDone = true;
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Right double clicks are consumed while the interaction is active.
            return e.Button == MouseButtons.Right
                ? GH_ObjectResponse.Handled
                : base.RespondToMouseDoubleClick(sender, e);
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            // Escape discards the curve and the staged groups without touching the document. Every
            // other key is consumed while the interaction is active.
            if (e.KeyCode == Keys.Escape)
            {
                dragging = false;
                canvasPts.Clear();
                hitWires.Clear();
                relayGroups.Clear();
                sender.Invalidate();
                return GH_ObjectResponse.Release;
            }
            return GH_ObjectResponse.Handled;
        }

        public override bool DeactivateOnFocusLoss
        {
            get { return true; }
        }

        public override void Destroy()
        {
            // The cursor is restored and the paint handler removed so the canvas stops drawing the
            // preview.
            Canvas.Cursor = Cursors.Default;
            Canvas.CanvasPostPaintObjects -= OnPostPaint;

            hitWires?.Clear();
            relayGroups?.Clear();
            if (visibleWires != null)
            {
                // hitWires and relayGroups reference the same WireCandidate objects, so they are
                // cleared before the snapshot wires are disposed.
                foreach (var wire in visibleWires) wire.Wire.Dispose();
                visibleWires.Clear();
            }
            Canvas.Invalidate();

            base.Destroy();
        }
    }
}
