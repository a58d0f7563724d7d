/*
 * A canvas interaction for cutting wires. TryActivate starts it on a right-button press with Alt
 * held. The constructor takes a snapshot of the visible wires with their flattened paths and hooks
 * the overlay painter. Each mouse move that travels far enough adds a point and tests the new
 * segment, collecting crossed wires in cutWires. Mouse-up either drops a short drag that crossed
 * nothing or commits the cuts as one undo step. After that, the next mouse move releases the
 * interaction and Destroy unhooks the painter and disposes the snapshot.
 */
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Rhino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Data;
using Resources;

namespace WireFlow
{
    /// <summary>
    /// Cuts wires by dragging a curve across them with the right button and Alt held: on release every
    /// crossed wire is disconnected, as one undo step.
    /// </summary>
    public class KnifeInteraction : GH_AbstractInteraction
    {
        private const float CutRadius = 5f;      // hit tolerance around the drag curve (canvas px), as the relay's
        private const float MinDragLength = 4f;  // min drag length (screen px) to commit

        /// <summary>
        /// dragging is true from construction until mouse-up or Escape. knifeDone is true only
        /// after a commit.
        /// </summary>
        protected bool dragging = false;
        protected bool knifeDone = false;
        protected List<PointF> canvasPts;   // drag curve overlay

        /// <summary>
        /// Built once at start, so wires that appear later during the drag can never be cut. Each
        /// wire is flattened once and reused for every segment test.
        /// </summary>
        private readonly List<KeyValuePair<RGH_Wire, HitTest.FlattenedPath>> visibleWires = new List<KeyValuePair<RGH_Wire, HitTest.FlattenedPath>>();
        private readonly List<RGH_Wire> cutWires = new List<RGH_Wire>();   // wires crossed so far, in the order they were crossed

        public KnifeInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent) : base(canvas, mouseEvent, true)
        {
            // The drag curve starts at the point where the button was pressed.
            canvasPts = new List<PointF> { mouseEvent.CanvasLocation };
            foreach (var wire in RGH_Wire.FindAllVisibleWires(canvas))
                visibleWires.Add(new KeyValuePair<RGH_Wire, HitTest.FlattenedPath>(wire, HitTest.FlattenWire(wire)));

            dragging = true;
            canvas.Cursor = Cursors.Cross;
            // This handler must be removed again in Destroy, or the canvas would keep painting for
            // a finished knife.
            canvas.CanvasPostPaintObjects += OnPostPaint;
            canvas.Invalidate();
        }

        public static KnifeInteraction TryActivate(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            // The check on the active interaction stops a second knife from starting while one is
            // running.
            if (e.Button == MouseButtons.Right &&
                (Control.ModifierKeys & Keys.Alt) != 0 &&
                !(canvas.ActiveInteraction is KnifeInteraction))
            {
                return new KnifeInteraction(canvas, e);
            }
            return null;
        }

        // Tests the newest drag segment against every visible wire that is not cut yet.
        private void TraceSegment(PointF from, PointF to)
        {
            var segments = HitTest.BuildSegments(new[] { from, to }, CutRadius);
            // If no segments are built for this pair of points, there is nothing to test.
            if (segments.Count == 0) return;
            foreach (var wire in visibleWires)
            {
                // Wires already in the list are skipped, so each wire is cut once even when the
                // curve crosses it again.
                if (!cutWires.Contains(wire.Key) && HitTest.PathHitsSegments(wire.Value, segments, CutRadius))
                    cutWires.Add(wire.Key);
            }
        }

        // Length of the drag curve in screen pixels.
        private float DragLength()
        {
            float length = 0f;
            for (int i = 1; i < canvasPts.Count; i++)
                length += GH_GraphicsUtil.Distance(canvasPts[i - 1], canvasPts[i]);
            // Canvas length times zoom gives screen pixels: 20 canvas units at zoom 0.5 is 10 px.
            return length * Canvas.Viewport.Zoom;
        }

        private void CommitCuts()
        {
            // With no crossed wires or no document, nothing is changed and no undo step is
            // recorded.
            if (cutWires.Count == 0 || !Canvas.IsDocument) return;
            var doc = Canvas.Document;

            try
            {
                doc.AutoSave(GH_AutoSaveTrigger.wire_event);

                var actions = new List<IGH_UndoAction>();
                // One GH_WireAction per target input, created before RemoveSource so that undo
                // restores the wiring as it was before the cut. A target with two cut sources gets
                // one action.
                var recorded = new HashSet<Guid>();
                foreach (var wire in cutWires)
                    if (recorded.Add(wire.Target.InstanceGuid))
                        actions.Add(new GH_WireAction(wire.Target));

                foreach (var wire in cutWires)
                    wire.Target.RemoveSource(wire.Source);

                // All removals are recorded as a single undo event, then the document is
                // recomputed.
                doc.UndoUtil.RecordEvent(StringTable.Text123(), actions);
                doc.NewSolution(false);
            }
            catch (Exception ex)
            {
                // A failure is only written to the Rhino command line. Removals done before the
                // exception stay in place.
                RhinoApp.WriteLine(StringTable.Text124() + ex.Message);
            }
        }

        // Draws the wires about to be cut, plus the drag curve.
        private void OnPostPaint(GH_Canvas c)
        {
            // After a commit, the overlay stops drawing while the interaction waits for its
            // release.
            if (knifeDone) return;

            var gs = c.Graphics.Save();
            try
            {
                var g = c.Graphics;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Scaling by ZoomInverse keeps pen widths fixed on screen: 3 × 0.5 at zoom 2 is
                // 1.5 canvas units, which is 3 px.
                float s = c.Viewport.ZoomInverse;

                using (var cut = new Pen(Color.FromArgb(220, Palette.Accent), 3f * s) { DashStyle = DashStyle.Dot })
                {
                    foreach (var wire in cutWires)
                        using (var path = wire.GetPath())
                            g.DrawPath(cut, path);
                }

                // DrawLines needs at least two points.
                if (canvasPts.Count > 1)
                {
                    var pts = canvasPts.ToArray();
                    using (var glow = new Pen(Color.FromArgb(200, Palette.Ink), 5f * s) { LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
                        g.DrawLines(glow, pts);
                    using (var core = new Pen(Color.FromArgb(235, Palette.Accent), 2f * s) { DashStyle = DashStyle.Dash, LineJoin = LineJoin.Round, StartCap = LineCap.Round, EndCap = LineCap.Round })
                        g.DrawLines(core, pts);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(StringTable.Text125() + ex.Message);
            }
            finally
            {
                c.Graphics.Restore(gs);
            }
        }

        // --- mouse / key handling ---

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Handled was returned on the committing mouse-up, so the first move after it releases
            // the interaction.
            if (knifeDone) return GH_ObjectResponse.Release;

            if (dragging)
            {
                PointF last = canvasPts[canvasPts.Count - 1];
                // Moves of 2 canvas units or less add no point, which keeps the curve short. The
                // overlay still repaints.
                if (GH_GraphicsUtil.Distance(last, e.CanvasLocation) > 2f)
                {
                    canvasPts.Add(e.CanvasLocation);
                    TraceSegment(last, e.CanvasLocation);
                }
                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }

            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Only the right-button release ends the knife. Other buttons go to the base
            // behaviour.
            if (e.Button != MouseButtons.Right) return base.RespondToMouseUp(sender, e);

            dragging = false;
            PointF last = canvasPts[canvasPts.Count - 1];
            // The release point is added only if it differs from the last point, which avoids a
            // zero-length segment.
            if (HitTest.SquaredDistance(last, e.CanvasLocation) > 0.0001f)
            {
                canvasPts.Add(e.CanvasLocation);
                TraceSegment(last, e.CanvasLocation);
            }

            // Tiny/no interaction: release without changing the document.
            if (cutWires.Count == 0 && DragLength() < MinDragLength)
            {
                canvasPts.Clear();
                sender.Invalidate();
                return GH_ObjectResponse.Release;
            }

            CommitCuts();

            canvasPts.Clear();
            cutWires.Clear();
            // Stops the right-button release from also opening the canvas context menu.
            Plugin.Priority.ContextMenuSwallower.SwallowNextContextMenu();
            // The interaction stays active, returning Handled, until the next mouse move releases
            // it.
            knifeDone = true;
            sender.Invalidate();
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Right double-clicks are swallowed so they cannot start anything else while the knife
            // is active.
            return e.Button == MouseButtons.Right
                ? GH_ObjectResponse.Handled
                : base.RespondToMouseDoubleClick(sender, e);
        }

        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                dragging = false;
                canvasPts.Clear();
                cutWires.Clear();
                sender.Invalidate();
                return GH_ObjectResponse.Release;
            }
            // Keys other than Escape are consumed while the knife is active.
            return GH_ObjectResponse.Handled;
        }

        public override bool DeactivateOnFocusLoss
        {
            get { return true; }
        }

        public override void Destroy()
        {
            Canvas.Cursor = Cursors.Default;
            Canvas.CanvasPostPaintObjects -= OnPostPaint;

            cutWires.Clear();
            // Each snapshot wire owns its cached path and curve, so all of them are disposed here.
            foreach (var wire in visibleWires) wire.Key.Dispose();
            visibleWires.Clear();
            Canvas.Invalidate();

            base.Destroy();
        }
    }
}
