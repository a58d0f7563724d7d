// Stand-in for the Grasshopper host: the canvas (viewport, painting channels, mouse and keys), interactions and wire paths.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Undo;
using Grasshopper.Kernel.Undo.Actions;
using Rhino;

namespace Grasshopper.GUI
{
    /// <summary>
    /// Mouse events become canvas points through the viewport's zoom-then-pan mapping. The canvas
    /// then hands each event to the active interaction if there is one; otherwise it offers the
    /// event to the captured attributes or the ones under the pointer, walking up through their
    /// parents until one answers something other than Ignore. The drag, wire and pan interactions
    /// keep receiving events until they answer Release, and then the canvas drops and destroys
    /// them. Painting lays out every object's attributes, then renders the Groups, Wires, Objects
    /// and Overlay channels in that order, raising the pre-wire and post-object events between
    /// them. Placing, removing, moving and rewiring objects each push an undo record when they
    /// change something.
    /// </summary>
    public class GH_CanvasMouseEvent
    {
        public GH_CanvasMouseEvent(GH_Viewport viewport, MouseEventArgs e)
        {
            ControlLocation = e.Location;
            CanvasLocation = viewport.UnprojectPoint(e.Location);
            Button = e.Button;
        }

        public Point ControlLocation { get; }
        public PointF CanvasLocation { get; }
        public MouseButtons Button { get; }
    }
}

namespace Grasshopper.GUI.Canvas
{
    public enum GH_ObjectResponse { Ignore, Capture, Handled, Release }

    public enum GH_CanvasChannel { Groups, Wires, Objects, Overlay }

    public enum GH_WireDirection { left, right }

    /// <summary>Maps canvas coordinates to control pixels: a zoom about the canvas origin, then a pan.</summary>
    public class GH_Viewport
    {
        public enum GH_DisplayMatrix { CanvasToControl, ControlToCanvas }

        private readonly Control control;

        internal GH_Viewport(Control control) { this.control = control; }

        public float Zoom { get; set; } = 1f;
        public float ZoomInverse => 1f / Zoom;
        public PointF Tx { get; set; }

        public Matrix XFormMatrix(GH_DisplayMatrix kind)
        {
            var matrix = new Matrix(Zoom, 0, 0, Zoom, Tx.X, Tx.Y);
            if (kind == GH_DisplayMatrix.ControlToCanvas) matrix.Invert();
            return matrix;
        }

        public PointF UnprojectPoint(PointF controlPoint) => new PointF((controlPoint.X - Tx.X) / Zoom, (controlPoint.Y - Tx.Y) / Zoom);

        public RectangleF VisibleRegion
        {
            get
            {
                var min = UnprojectPoint(PointF.Empty);
                return new RectangleF(min, new SizeF(control.ClientSize.Width / Zoom, control.ClientSize.Height / Zoom));
            }
        }

        /// <summary>True when the rectangle, grown by <paramref name="padding"/> canvas units, touches the visible region.</summary>
        public bool IsVisible(ref RectangleF rec, float padding)
        {
            var grown = RectangleF.Inflate(rec, padding, padding);
            return VisibleRegion.IntersectsWith(grown);
        }

        /// <summary>Zooms by <paramref name="factor"/> keeping the canvas point under <paramref name="controlPoint"/> in place.</summary>
        internal void ZoomAt(PointF controlPoint, float factor)
        {
            var anchor = UnprojectPoint(controlPoint);
            Zoom = Math.Max(0.1f, Math.Min(10f, Zoom * factor));
            Tx = new PointF(controlPoint.X - anchor.X * Zoom, controlPoint.Y - anchor.Y * Zoom);
        }
    }

    public static class GH_Painter
    {
        /// <summary>A wire from <paramref name="a"/> to <paramref name="b"/>: a cubic bezier leaving and entering horizontally in the given directions.</summary>
        public static GraphicsPath ConnectionPath(PointF a, PointF b, GH_WireDirection directionA, GH_WireDirection directionB)
        {
            float reach = Math.Max(Math.Abs(b.X - a.X) * 0.5f, 20f);
            float signA = directionA == GH_WireDirection.right ? 1 : -1, signB = directionB == GH_WireDirection.right ? 1 : -1;
            var path = new GraphicsPath();
            path.AddBezier(a, new PointF(a.X + signA * reach, a.Y), new PointF(b.X + signB * reach, b.Y), b);
            return path;
        }
    }

    public delegate void GH_CanvasPaintEventHandler(GH_Canvas sender);

    /// <summary>The editor's colours.</summary>
    public static class GH_Skin
    {
        public static Color canvas_back = Color.FromArgb(212, 208, 200);
    }

    public class GH_CanvasDocumentChangedEventArgs : EventArgs
    {
        internal GH_CanvasDocumentChangedEventArgs(GH_Document newDocument) { NewDocument = newDocument; }
        public GH_Document NewDocument { get; }
    }

    public delegate void GH_CanvasDocumentChangedEventHandler(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e);

    /// <summary>The document on screen: paints it through its objects' attributes, and turns mouse and keys into document changes.</summary>
    public class GH_Canvas : Control
    {
        private const float GripRadius = 6f;
        private GH_Document document;
        private IGH_Attributes captured;
        private IGH_DocumentObject menuTarget, tipTarget;
        private readonly ToolTip messageTip = new ToolTip();
        internal IGH_ObjectProxy PendingPlacement;

        public GH_Canvas()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.UserPaint | ControlStyles.Selectable, true);
            Viewport = new GH_Viewport(this);
            BackColor = GH_Skin.canvas_back;
        }

        public event GH_CanvasDocumentChangedEventHandler DocumentChanged;
        public event GH_CanvasPaintEventHandler CanvasPrePaintWires;
        public event GH_CanvasPaintEventHandler CanvasPostPaintObjects;

        public GH_Viewport Viewport { get; }
        public Graphics Graphics { get; private set; }

        /// <summary>Text and label opacity for the active canvas's zoom: none below 0.5, full from 0.75.</summary>
        public static int ZoomFadeLow => (int)(255 * Math.Max(0, Math.Min(1, ((Instances.ActiveCanvas?.Viewport.Zoom ?? 1f) - 0.5f) / 0.25f)));

        public void SetSmartTextRenderingHint() => Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
        public IGH_MouseInteraction ActiveInteraction { get; set; }
        public bool IsDocument => document != null;
        /// <summary>Keys and modifiers reach the canvas: always, in this stand-in.</summary>
        public bool ModifiersEnabled => true;
        /// <summary>A control on the canvas (a text box being typed in) has the focus.</summary>
        public bool HasControlWithFocus => ContainsFocus && !Focused;

        public GH_Document Document
        {
            get => document;
            set { document = value; captured = null; DocumentChanged?.Invoke(this, new GH_CanvasDocumentChangedEventArgs(value)); Invalidate(); }
        }

        // === Painting ===

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (document == null) return;
            Graphics = e.Graphics;
            try
            {
                Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                Graphics.Transform = Viewport.XFormMatrix(GH_Viewport.GH_DisplayMatrix.CanvasToControl);
                var attributes = document.Objects.Select(obj => obj.Attributes).ToList();
                foreach (var a in attributes) a.PerformLayout();
                PaintChannel(attributes, GH_CanvasChannel.Groups);
                CanvasPrePaintWires?.Invoke(this);
                PaintChannel(attributes, GH_CanvasChannel.Wires);
                PaintChannel(attributes, GH_CanvasChannel.Objects);
                CanvasPostPaintObjects?.Invoke(this);
                PaintChannel(attributes, GH_CanvasChannel.Overlay);
            }
            finally
            {
                Graphics = null;
            }
        }

        private void PaintChannel(List<IGH_Attributes> attributes, GH_CanvasChannel channel)
        {
            foreach (var a in attributes) a.RenderToCanvas(this, channel);
        }

        // === Picking ===

        /// <summary>The topmost object whose bounds hold the canvas point, or the component parameter there.</summary>
        internal IGH_Attributes PickObject(PointF point) => document.FindAttribute(point, false);

        /// <summary>The parameter whose input (or output) grip lies within reach of the canvas point.</summary>
        internal IGH_Param PickGrip(PointF point, bool input) => document.FindAttributeByGrip(point, true, input, !input, (int)GripRadius)?.DocObject as IGH_Param;

        // === Mouse ===

        protected override void OnMouseDown(MouseEventArgs e)
        {
            Focus();
            base.OnMouseDown(e);
            if (document == null || ActiveInteraction != null) return;
            var canvasEvent = new GH_CanvasMouseEvent(Viewport, e);
            if (PendingPlacement != null && e.Button == MouseButtons.Left)
            {
                Place(PendingPlacement, canvasEvent.CanvasLocation);
                return;
            }
            var picked = PickObject(canvasEvent.CanvasLocation);
            if (RespondAt(picked, a => a.RespondToMouseDown(this, canvasEvent))) return;
            if (e.Button == MouseButtons.Left)
            {
                var output = PickGrip(canvasEvent.CanvasLocation, false);
                var input = output == null ? PickGrip(canvasEvent.CanvasLocation, true) : null;
                if ((output ?? input) != null)
                {
                    ActiveInteraction = new GH_WireInteraction(this, canvasEvent, output ?? input, output != null);
                    return;
                }
            }
            if (picked != null && e.Button != MouseButtons.Middle)
            {
                Select(picked.GetTopLevel, ModifierKeys);
                if (e.Button == MouseButtons.Left) ActiveInteraction = new GH_DragInteraction(this, canvasEvent);
                else menuTarget = picked.DocObject;
            }
            else if (e.Button == MouseButtons.Left)
            {
                if ((ModifierKeys & (Keys.Control | Keys.Shift)) == 0) ClearSelection();
            }
            else
            {
                ActiveInteraction = new GH_PanInteraction(this, canvasEvent);
            }
            Invalidate();
        }

        /// <summary>Click: select only this; Ctrl: add it; Shift: toggle it.</summary>
        private void Select(IGH_Attributes picked, Keys modifiers)
        {
            if ((modifiers & Keys.Shift) != 0) picked.Selected = !picked.Selected;
            else if ((modifiers & Keys.Control) != 0) picked.Selected = true;
            else if (!picked.Selected)
            {
                ClearSelection();
                picked.Selected = true;
            }
        }

        private void ClearSelection()
        {
            foreach (var obj in document.Objects) obj.Attributes.Selected = false;
        }

        /// <summary>Applies an object's answer to a mouse event; true when the object took the event.</summary>
        private bool Respond(IGH_Attributes target, GH_ObjectResponse response)
        {
            if (response == GH_ObjectResponse.Ignore) return false;
            if (response != GH_ObjectResponse.Handled) captured = response == GH_ObjectResponse.Capture ? target : null;
            Invalidate();
            return true;
        }

        private void RespondInteraction(GH_ObjectResponse response)
        {
            if (response == GH_ObjectResponse.Release)
            {
                var interaction = ActiveInteraction;
                ActiveInteraction = null;
                interaction.Destroy();
            }
            Invalidate();
        }

        /// <summary>Offers an event to a parameter, then to its component, until one takes it.</summary>
        private bool RespondAt(IGH_Attributes picked, Func<IGH_Attributes, GH_ObjectResponse> respond)
        {
            for (var target = picked; target != null; target = target.Parent)
                if (Respond(target, respond(target))) return true;
            return false;
        }

        private IGH_Attributes Target(GH_CanvasMouseEvent e) => captured ?? PickObject(e.CanvasLocation);

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (document == null) return;
            var canvasEvent = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction != null) RespondInteraction(ActiveInteraction.RespondToMouseMove(this, canvasEvent));
            else if (!RespondAt(Target(canvasEvent), a => a.RespondToMouseMove(this, canvasEvent)) && e.Button == MouseButtons.None)
                ShowMessages(PickObject(canvasEvent.CanvasLocation)?.GetTopLevel.DocObject, e.Location);
        }

        /// <summary>A tooltip with the runtime messages of the object under the pointer, if it has any.</summary>
        private void ShowMessages(IGH_DocumentObject target, Point location)
        {
            if (target == tipTarget) return;
            tipTarget = target;
            if (target is IGH_ActiveObject active && active.RuntimeMessageLevel != GH_RuntimeMessageLevel.Blank)
                messageTip.Show(MessageText(active), this, location.X + 16, location.Y + 16);
            else messageTip.Hide(this);
        }

        /// <summary>The object's messages, then its input parameters' ones after the parameter's nickname, errors first.</summary>
        private static string MessageText(IGH_ActiveObject obj)
        {
            var sources = ((obj as IGH_Component)?.Params.Input.Cast<IGH_ActiveObject>() ?? Enumerable.Empty<IGH_ActiveObject>()).Prepend(obj).ToList();
            return string.Join("\n", from level in new[] { GH_RuntimeMessageLevel.Error, GH_RuntimeMessageLevel.Warning, GH_RuntimeMessageLevel.Remark }
                                     from source in sources
                                     from message in source.RuntimeMessages(level)
                                     select (source == obj ? "" : source.NickName + ": ") + message);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (document == null) return;
            var canvasEvent = new GH_CanvasMouseEvent(Viewport, e);
            if (ActiveInteraction != null) { RespondInteraction(ActiveInteraction.RespondToMouseUp(this, canvasEvent)); return; }
            if (RespondAt(Target(canvasEvent), a => a.RespondToMouseUp(this, canvasEvent))) return;
            if (e.Button == MouseButtons.Right && menuTarget != null) ShowObjectMenu(menuTarget, e.Location);
            menuTarget = null;
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            if (document == null) return;
            var canvasEvent = new GH_CanvasMouseEvent(Viewport, e);
            var response = ActiveInteraction?.RespondToMouseDoubleClick(this, canvasEvent) ?? GH_ObjectResponse.Ignore;
            if (response != GH_ObjectResponse.Ignore) { RespondInteraction(response); return; }
            if (RespondAt(PickObject(canvasEvent.CanvasLocation), a => a.RespondToMouseDoubleClick(this, canvasEvent))) return;
            DoubleClick_InactiveObject(canvasEvent);
        }

        /// <summary>A double-click that no object took.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool DoubleClick_InactiveObject(GH_CanvasMouseEvent e) => false;

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Viewport.ZoomAt(e.Location, (float)Math.Pow(1.1, e.Delta / 120.0));
            Invalidate();
        }

        private void ShowObjectMenu(IGH_DocumentObject obj, Point location)
        {
            var menu = new ContextMenuStrip();
            obj.AppendMenuItems(menu);
            if (menu.Items.Count == 0) return;
            menu.Closed += (s, e) => BeginInvoke((Action)Invalidate);
            menu.Show(this, location);
        }

        // === Keys ===

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape) GH_Document.EscapeKeyDown = true;
            if (e.Handled || document == null) return;
            if (ActiveInteraction != null) { RespondInteraction(ActiveInteraction.RespondToKeyDown(this, e)); return; }
            if (e.KeyCode == Keys.Delete) RemoveSelection("Delete");
            else if (e.KeyData == (Keys.Control | Keys.X) && IsHandleCreated) BeginInvoke((Action)(() => RemoveSelection("Cut"))); // After the canvas's hooks.
            else if (e.KeyCode == Keys.Escape)
            {
                PendingPlacement = null;
                Cursor = Cursors.Default;
                document.AbortRequested = true;
                RhinoApp.RaiseEscapeKeyPressed();
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.KeyCode == Keys.Escape) GH_Document.EscapeKeyDown = false;
        }

        protected override bool IsInputKey(Keys keyData) => (keyData & Keys.KeyCode) == Keys.Escape || base.IsInputKey(keyData);

        // === Document changes, each one undo record ===

        /// <summary>Places a new object of the registered type with its pivot at the canvas point; false when no such type is registered.</summary>
        public bool InstantiateNewObject(Guid id, PointF pivot, bool update)
        {
            var proxy = Instances.ComponentServer.EmitObjectProxy(id);
            if (proxy == null || document == null) return false;
            Place(proxy, pivot);
            return true;
        }

        /// <summary>Places a new instance of the proxy's object with its pivot at the canvas point.</summary>
        internal void Place(IGH_ObjectProxy proxy, PointF location)
        {
            PendingPlacement = null;
            Cursor = Cursors.Default;
            var obj = proxy.CreateInstance();
            obj.Attributes.Pivot = location;
            ClearSelection();
            obj.Attributes.Selected = true;
            document.AddObject(obj, false);
            document.UndoServer.PushUndoRecord(new GH_UndoRecord("Add " + obj.Name, new GH_AddObjectAction(obj)));
            document.NewSolution(false);
            Invalidate();
        }

        /// <summary>
        /// Removes the selected objects; undo brings them back with the wires that led out of them. The selection is read
        /// again after the record is made, so that whoever hears of the record can add objects to it (and select them).
        /// </summary>
        internal void RemoveSelection(string undoName)
        {
            var selection = document.SelectedObjects();
            if (selection.Count == 0) return;
            var record = new GH_UndoRecord(undoName);
            foreach (var obj in selection) record.AddAction(new GH_RemoveObjectAction(obj));
            document.UndoServer.PushUndoRecord(record);
            selection = document.SelectedObjects();
            record.InsertActions(GH_UndoUtil.WiresInto(selection));
            document.RemoveObjects(selection, false);
            document.NewSolution(false);
            Invalidate();
        }
    }
}

namespace Grasshopper.GUI.Canvas.Interaction
{
    public interface IGH_MouseInteraction
    {
        GH_Canvas Canvas { get; }
        bool DeactivateOnFocusLoss { get; }
        GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e);
        GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e);
        void Destroy();
    }

    /// <summary>A gesture in progress: gets the canvas's mouse and key events until it answers Release.</summary>
    public abstract class GH_AbstractInteraction : IGH_MouseInteraction
    {
        protected GH_AbstractInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, bool activeOnMotion = true)
        {
            Canvas = canvas;
            StartEvent = mouseEvent;
        }

        public GH_Canvas Canvas { get; }
        protected GH_CanvasMouseEvent StartEvent { get; }
        public virtual bool DeactivateOnFocusLoss => false;
        public virtual GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Release;
        public virtual GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e) => GH_ObjectResponse.Ignore;
        public virtual GH_ObjectResponse RespondToKeyDown(GH_Canvas sender, KeyEventArgs e) => e.KeyCode == Keys.Escape ? GH_ObjectResponse.Release : GH_ObjectResponse.Ignore;
        public virtual void Destroy() { }
    }

    /// <summary>Moves the selection with the mouse; one undo record for the whole drag.</summary>
    internal sealed class GH_DragInteraction : GH_AbstractInteraction
    {
        private readonly List<(IGH_DocumentObject Object, PointF Pivot)> start;
        private bool moved;

        public GH_DragInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e)
        {
            start = canvas.Document.SelectedObjects().Select(obj => (obj, obj.Attributes.Pivot)).ToList();
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            float dx = e.CanvasLocation.X - StartEvent.CanvasLocation.X, dy = e.CanvasLocation.Y - StartEvent.CanvasLocation.Y;
            moved |= dx != 0 || dy != 0;
            foreach (var (obj, pivot) in start) obj.Attributes.Pivot = new PointF(pivot.X + dx, pivot.Y + dy);
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (!moved) return GH_ObjectResponse.Release;
            var record = new GH_UndoRecord("Move");
            foreach (var (obj, pivot) in start) record.AddAction(new GH_PivotAction(obj, pivot));
            Canvas.Document.UndoServer.PushUndoRecord(record);
            return GH_ObjectResponse.Release;
        }
    }

    /// <summary>Drags a wire from a grip; dropped on a grip of the other kind it replaces that input's wires (Shift adds, Ctrl removes).</summary>
    internal sealed class GH_WireInteraction : GH_AbstractInteraction
    {
        private readonly IGH_Param origin;
        private readonly bool fromOutput;
        private PointF end;

        public GH_WireInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e, IGH_Param origin, bool fromOutput) : base(canvas, e)
        {
            this.origin = origin;
            this.fromOutput = fromOutput;
            end = e.CanvasLocation;
            canvas.CanvasPostPaintObjects += PaintWire;
        }

        private void PaintWire(GH_Canvas sender)
        {
            var grip = fromOutput ? origin.Attributes.OutputGrip : origin.Attributes.InputGrip;
            using var pen = new Pen(Color.Black, 1.5f) { DashStyle = DashStyle.Dash };
            using var path = GH_Painter.ConnectionPath(grip, end, fromOutput ? GH_WireDirection.right : GH_WireDirection.left, fromOutput ? GH_WireDirection.left : GH_WireDirection.right);
            sender.Graphics.DrawPath(pen, path);
        }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            end = e.CanvasLocation;
            return GH_ObjectResponse.Handled;
        }

        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            var other = sender.PickGrip(e.CanvasLocation, fromOutput);
            if (other == null || other == origin) return GH_ObjectResponse.Release;
            var (source, target) = fromOutput ? (origin, other) : (other, origin);
            var modifiers = Control.ModifierKeys;
            if ((modifiers & Keys.Control) != 0 && !target.Sources.Contains(source)) return GH_ObjectResponse.Release;
            var document = sender.Document;
            document.UndoServer.PushUndoRecord(new GH_UndoRecord("Wire", new GH_WireAction(target)));
            if ((modifiers & Keys.Control) != 0) target.RemoveSource(source);
            else
            {
                if ((modifiers & Keys.Shift) == 0) target.RemoveAllSources();
                target.AddSource(source);
            }
            document.NewSolution(false);
            return GH_ObjectResponse.Release;
        }

        public override void Destroy() => Canvas.CanvasPostPaintObjects -= PaintWire;
    }

    /// <summary>Pans the view with the mouse.</summary>
    internal sealed class GH_PanInteraction : GH_AbstractInteraction
    {
        private readonly PointF startTx;

        public GH_PanInteraction(GH_Canvas canvas, GH_CanvasMouseEvent e) : base(canvas, e) { startTx = canvas.Viewport.Tx; }

        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            sender.Viewport.Tx = new PointF(startTx.X + e.ControlLocation.X - StartEvent.ControlLocation.X, startTx.Y + e.ControlLocation.Y - StartEvent.ControlLocation.Y);
            return GH_ObjectResponse.Handled;
        }
    }
}
