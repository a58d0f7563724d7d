using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using App.Data;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Resources;
using Rhino;

namespace WireFlow
{
    // Canvas interaction that collects every component or parameter a dragged stroke crosses and
    // wires their outputs into one new multi-input "Merge" component.
    //
    // State machine: dragging (collecting a polyline) -> merged (synthesise on release, block repaint) -> idle.
    public class MergeInteraction : GH_AbstractInteraction
    {
        // The component this interaction spawns.
        static readonly Guid MERGE_GUID = new Guid(StringTable.Text119());

        // Space between the rightmost hit's capsule edge and the merge component's left edge.
        private const float PLACEMENT_MARGIN = 40f;

        // Minimum length of a stroke (scaled by the viewport zoom) that hit nothing before it is
        // still treated as a merge gesture.
        private const float MinDragLength = 4f;

        protected bool dragging;
        protected bool mergeDone;
        protected List<PointF> canvasPts;

        // Every object with an output param, paired with its capsule bounds, for fast hit-testing
        // during the drag. Captured once when the interaction starts.
        private List<MergeCandidate> allSources;
        // The objects the current stroke crosses, sorted by output-grip position.
        private List<MergeCandidate> hitSources;
        /// <summary>
        /// Null while fewer than two objects are hit, or when creation failed. It is never part of
        /// the document before CommitMerge.
        /// </summary>
        private IGH_Component mergeComponent;

        public MergeInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent)
            : base(canvas, mouseEvent, true)
        {
            canvasPts = new List<PointF>
            {
                mouseEvent.CanvasLocation
            };

            allSources = new List<MergeCandidate>();
            hitSources = new List<MergeCandidate>();
            // Document must be non-null here. TryActivate is the only shown caller and it checks
            // for that.
            foreach (IGH_DocumentObject obj in canvas.Document.Objects)
            {
                IGH_Param source = SourceOf(obj);
                // Bounds are captured once, so objects moved during the drag are still tested at
                // their starting position.
                if (source == null || obj.Attributes == null) continue;
                allSources.Add(new MergeCandidate
                {
                    SourceObject = obj,
                    SourceParam = source,
                    Bounds = obj.Attributes.Bounds
                });
            }

            dragging = true;
            mergeDone = false;
            canvas.Cursor = Cursors.Cross;
            canvas.CanvasPostPaintObjects += Canvas_CanvasPostPaintObjects;

            canvas.Invalidate();
        }

        /// <summary>
        /// A component contributes only its first output, and one with no outputs gives null. A
        /// param is its own source, and any other object gives null.
        /// </summary>
        static IGH_Param SourceOf(IGH_DocumentObject obj)
        {
            if (obj is IGH_Component comp)
                return comp.Params.Output.Count > 0 ? comp.Params.Output[0] : null;
            return obj as IGH_Param;
        }

        // The modifier+button combo is the only entry point.
        public static MergeInteraction TryActivate(GH_Canvas canvas, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Right &&
                Control.ModifierKeys.HasFlag(Keys.Control) &&    // Ctrl + Right-drag
                Control.ModifierKeys.HasFlag(Keys.Shift) &&      // Shift + Right-drag
                canvas.Document != null &&
                !(canvas.ActiveInteraction is MergeInteraction))
            {
                return new MergeInteraction(canvas, e);
            }
            return null;
        }

        // The stroke segment just added is tested against every capsule (segment-vs-rectangle, not
        // point-vs-rectangle) so a fast flick still registers what it passed between two events.
        private void CollectHits(PointF from, PointF to)
        {
            bool any = false;
            foreach (MergeCandidate candidate in allSources)
            {
                // Candidates are classes, so setting IsCrossed through the loop variable sticks.
                // Each object joins hitSources at most once per drag.
                if (candidate.IsCrossed) continue; // already collected this drag
                if (HitTest.SegmentCrossesRect(from, to, candidate.Bounds))
                {
                    candidate.IsCrossed = true;
                    hitSources.Add(candidate);
                    any = true;
                }
            }
            // When nothing new is crossed, the order and the existing Merge component are kept.
            if (!any) return;

            // Sort top to bottom, then left to right, by output grip.
            hitSources.Sort(CompareByOutputGrip);

            // Rebuilt on every new hit so the input count and placement follow the current set;
            // the previous unadded instance is simply dropped. With a single hit this stays null
            // and nothing is committed.
            mergeComponent = hitSources.Count >= 2 ? CreateMergeComponent() : null;
        }

        /// <summary>
        /// Orders by grip Y, with ties broken by X. For example, grips (10,50) and (5,50) sort as
        /// (5,50) first.
        /// </summary>
        private static int CompareByOutputGrip(MergeCandidate a, MergeCandidate b)
        {
            PointF gripA = a.SourceParam.Attributes.OutputGrip;
            PointF gripB = b.SourceParam.Attributes.OutputGrip;
            int byY = gripA.Y.CompareTo(gripB.Y);
            if (byY == 0)
                return gripA.X.CompareTo(gripB.X);
            return byY;
        }

        // Spawn a Merge component (not yet added to the document) with one input per hit, placed just
        // right of everything the stroke touched.
        private IGH_Component CreateMergeComponent()
        {
            try
            {
                IGH_Component merge = Grasshopper.Instances.ComponentServer.EmitObject(MERGE_GUID) as IGH_Component;
                // Returns null if the GUID does not emit a variable-parameter component.
                if (!(merge is IGH_VariableParameterComponent varHost)) 
                    return null;

                // Attributes must exist before the pivot and layout below can be used.
                merge.CreateAttributes();

                // Grow the input list to the number of hits, as far as the component allows.
                while (merge.Params.Input.Count < hitSources.Count)
                {
                    int index = merge.Params.Input.Count;
                    if (!varHost.CanInsertParameter(GH_ParameterSide.Input, index))
                        break;
                    merge.Params.RegisterInputParam(varHost.CreateParameter(GH_ParameterSide.Input, index), index);
                }
                // Maintenance and the change notification come after all inputs are registered.
                varHost.VariableParameterMaintenance();
                merge.Params.OnParametersChanged();

                // Horizontal target is the right-most hit capsule edge; vertical target is the mean
                // of the hits' output-grip Y.
                float xRightmost = float.MinValue;
                float ySum = 0f;
                foreach (MergeCandidate h in hitSources)
                {
                    xRightmost = Math.Max(xRightmost, h.Bounds.Right);
                    ySum += h.SourceParam.Attributes.OutputGrip.Y;
                }
                float targetGripYMean = ySum / hitSources.Count;

                // Measure the bounds at a zero pivot, then shift so the left edge clears the
                // rightmost hit by PLACEMENT_MARGIN and the vertical centre sits on the mean grip Y.
                merge.Attributes.Pivot = PointF.Empty;
                merge.Attributes.ExpireLayout();
                merge.Attributes.PerformLayout();
                var mergeBounds = merge.Attributes.Bounds;
                merge.Attributes.Pivot = new PointF
                {
                    X = (float)Math.Round(xRightmost + PLACEMENT_MARGIN - mergeBounds.Left),
                    Y = (float)Math.Round(targetGripYMean - (mergeBounds.Top + mergeBounds.Height * 0.5f)),
                };
                // A second layout refreshes the bounds and grips at the new pivot; the ghost and
                // preview wires read them.
                merge.Attributes.ExpireLayout();
                merge.Attributes.PerformLayout();

                return merge;
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(StringTable.Text115() + ex.Message);
                return null;
            }
        }

        // The polyline's length in canvas coordinates, scaled by the viewport zoom.
        private float DragLength()
        {
            float len = 0f;
            for (int i = 1; i < canvasPts.Count; i++)
                len += GH_GraphicsUtil.Distance(canvasPts[i - 1], canvasPts[i]);
            return len * Canvas.Viewport.Zoom;
        }

        // Adds the Merge component to the document, wires each hit into its inputs, records the
        // whole step as one undo event and solves.
        private void CommitMerge()
        {
            // Also covers a drag that hit only one object, so that case changes nothing.
            if (mergeComponent == null || !Canvas.IsDocument) return;

            GH_Document doc = Canvas.Document;
            if (doc == null) return;

            try
            {
                doc.AutoSave(GH_AutoSaveTrigger.wire_event);

                doc.AddObject(mergeComponent, false, int.MaxValue);

                int adopted = Math.Min(hitSources.Count, mergeComponent.Params.Input.Count);

                // The add action comes first in the event, so undo removes the component along
                // with its wiring.
                List<IGH_UndoAction> undoActions = new List<IGH_UndoAction>
                {
                    new GH_AddObjectAction(mergeComponent)
                };

                for (int i = 0; i < adopted; i++)
                {
                    IGH_Param input = mergeComponent.Params.Input[i];
                    // Each wire action is created before AddSource, so it records the input's
                    // sources from before the wiring.
                    undoActions.Add(new GH_WireAction(input));
                    // Hits are adopted in grip order, so the topmost hit feeds input 0.
                    input.AddSource(hitSources[i].SourceParam);
                }

                doc.UndoUtil.RecordEvent(StringTable.Text116(), undoActions);

                doc.NewSolution(false);
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(StringTable.Text115() + ex.Message);
            }
        }

        // Paints the hit outlines, the preview wires and Merge ghost, and the stroke itself.
        private void Canvas_CanvasPostPaintObjects(GH_Canvas sender)
        {
            // Blocks painting between the commit and the interaction's release.
            if (mergeDone) return;

            Graphics gr = sender.Graphics;
            GraphicsState state = gr.Save();

            try
            {
                gr.SmoothingMode = SmoothingMode.AntiAlias;
                float zInv = sender.Viewport.ZoomInverse;

                using (Pen strokeOutline = new Pen(
                    Color.FromArgb(230, Palette.Accent), 2f * zInv))
                {
                    foreach (MergeCandidate hit in hitSources)
                    {
                        RectangleF currBounds = hit.Bounds;
                        // Inflated 3 units so the outline sits outside the capsule instead of over
                        // its edge.
                        currBounds.Inflate(3, 3);

                        using (GraphicsPath path = GH_CapsuleRenderEngine.CreateRoundedRectangle(currBounds, 4))
                            gr.DrawPath(strokeOutline, path);
                    }
                }

                if (mergeComponent != null)
                {
                    using (Pen wireOutline = new Pen(Color.FromArgb(220, Palette.Accent), 2f * zInv))
                    {
                        // Limited to the inputs that actually exist, because the component may
                        // have refused some.
                        int mergedInputs = Math.Min(hitSources.Count, mergeComponent.Params.Input.Count);
                        for (int i = 0; i < mergedInputs; i++)
                        {
                            using (GraphicsPath path = GH_Painter.ConnectionPath(
                                hitSources[i].SourceParam.Attributes.OutputGrip,
                                mergeComponent.Params.Input[i].Attributes.InputGrip,
                                GH_WireDirection.right, GH_WireDirection.left))
                            {
                                gr.DrawPath(wireOutline, path);
                            }
                        }
                    }

                    // Uses the bounds laid out in CreateMergeComponent, so the ghost shows the
                    // exact placement.
                    DrawMergeGhost(gr,
                        mergeComponent.Attributes.Bounds, hitSources.Count, zInv);
                }

                if (canvasPts.Count > 1)
                {
                    PointF[] pts = canvasPts.ToArray();

                    // Wide dark underline first so the dashed trace stays readable on bright capsules,
                    // then the dashed accent stroke on top.
                    using (Pen underline = new Pen(Color.FromArgb(200, Palette.Ink), 5f * zInv)
                    {
                        LineJoin = LineJoin.Round,
                        StartCap = LineCap.Round,
                        EndCap = LineCap.Round,
                    })
                    gr.DrawLines(underline, pts);

                    using (Pen stroke = new Pen(Color.FromArgb(235, Palette.Accent), 2f * zInv)
                    {
                        DashStyle = DashStyle.Dash,
                        LineJoin = LineJoin.Round,
                        StartCap = LineCap.Round,
                        EndCap = LineCap.Round,
                    })
                    gr.DrawLines(stroke, pts);
                }
            }
            catch (Exception ex)
            {
                RhinoApp.WriteLine(StringTable.Text117() + ex.Message);
            }
            finally
            {
                sender.Graphics.Restore(state);
            }
        }

        // Preview of the Merge component where it is about to be placed, labelled with the number
        // of hits.
        private static void DrawMergeGhost(
            Graphics gr,
            RectangleF bounds,
            int hitCount,
            float zInv)
        {
            using (GraphicsPath path = GH_CapsuleRenderEngine.CreateRoundedRectangle(bounds, 3f))
            {
                using (SolidBrush fill = new SolidBrush(Color.FromArgb(200, Palette.Paper)))
                    gr.FillPath(fill, path);
                using (Pen outline = new Pen(Color.FromArgb(240, Palette.Accent), 1.5f * zInv))
                    gr.DrawPath(outline, path);
            }
            using (StringFormat centred = new StringFormat
            {
                Alignment = StringAlignment.Center,
                LineAlignment = StringAlignment.Center,
            })
            using (SolidBrush ink = new SolidBrush(Palette.Ink))
                gr.DrawString(StringTable.Text118() + hitCount, GH_FontServer.StandardBold, ink, bounds, centred);
        }

        // While dragging, extend the stroke and collect hits; otherwise defer to base.
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            // Once the merge is done, the next move ends the interaction.
            if (mergeDone) return GH_ObjectResponse.Release;

            if (dragging)
            {
                PointF lastPos = canvasPts[canvasPts.Count - 1];
                // Moves of 2 canvas units or less add no point and test nothing.
                if (GH_GraphicsUtil.Distance(lastPos, e.CanvasLocation) > 2.0f)
                {
                    canvasPts.Add(e.CanvasLocation);
                    CollectHits(lastPos, e.CanvasLocation);
                }

                sender.Invalidate();
                return GH_ObjectResponse.Handled;
            }

            // Repaints even when not dragging, so the overlay clears after Escape.
            sender.Invalidate();
            return base.RespondToMouseMove(sender, e);
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Right)
                return base.RespondToMouseUp(sender, e);

            dragging = false;

            PointF lastPos = canvasPts[canvasPts.Count - 1];
            // Any non-zero final move is appended, so the last stretch before release is still
            // tested.
            bool movedEnough = HitTest.SquaredDistance(lastPos, e.CanvasLocation) > 0.0001f;
            if (movedEnough)
            {
                canvasPts.Add(e.CanvasLocation);
                CollectHits(lastPos, e.CanvasLocation);
            }

            // No hits on a tiny drag: release quietly. Any longer drag reaches CommitMerge, even
            // one that hit only a single object.
            if (hitSources.Count == 0 && DragLength() < MinDragLength)
            {
                canvasPts.Clear();
                sender.Invalidate();
                return GH_ObjectResponse.Release;
            }

            CommitMerge();

            canvasPts.Clear();
            hitSources.Clear();
            mergeComponent = null;
            // Eats the context menu that the right-button release would otherwise open.
            WireFlow.Plugin.Priority.ContextMenuSwallower.SwallowNextContextMenu();

            mergeDone = true;

            sender.Invalidate();

            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button == MouseButtons.Right)
                return GH_ObjectResponse.Handled;
            return base.RespondToMouseDoubleClick(sender, e);
        }

        /// <summary>
        /// Escape cancels without adding anything. Every other key is swallowed while the merge is
        /// active.
        /// </summary>
        public override GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                dragging = false;
                canvasPts.Clear();
                hitSources.Clear();
                mergeComponent = null;
                sender.Invalidate();
                return GH_ObjectResponse.Release;
            }
            return GH_ObjectResponse.Handled;
        }

        /// <summary>
        /// The interaction ends when the canvas loses focus.
        /// </summary>
        public override bool DeactivateOnFocusLoss => true;

        /// <summary>
        /// Unhooks the paint handler first, so no repaint reads the cleared lists.
        /// </summary>
        public override void Destroy()
        {
            Canvas.Cursor = Cursors.Default;
            Canvas.CanvasPostPaintObjects -= Canvas_CanvasPostPaintObjects;
            hitSources?.Clear();
            allSources?.Clear();
            mergeComponent = null;
            Canvas.Invalidate();
            base.Destroy();
        }

        private sealed class MergeCandidate
        {
            public IGH_DocumentObject SourceObject;
            public IGH_Param SourceParam;
            public RectangleF Bounds;
            public bool IsCrossed;
        }
    }
}
