/*
 * Adds value widgets and shortcuts to Grasshopper parameters on the canvas. DocumentHooks follows
 * the canvas's current document and each object added to it, swapping stock floating-parameter and
 * number-slider attributes for custom ones, and adjusting new path mappers and integer sliders.
 * Each custom attribute owns a ParamExpressionBinding that rebuilds its ParamWidget only when the
 * parameter's description string changes; mouse events reach the shown widget first and go to the
 * base attributes when it returns Ignore. Backspace over an object calls
 * IQuickParamAttributes.ResetAt at the cursor. QuickParamMouse turns a Ctrl+right-click without
 * drag on an editable integer input into a component placed from that input's stored values.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Geometry.Params;
using App.Strings;
using Grasshopper;
using Grasshopper.GUI;
using Grasshopper.GUI.Base;
using Grasshopper.GUI.Canvas;
using Grasshopper.GUI.Canvas.Interaction;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Data;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Special;
using Grasshopper.Kernel.Types;
using QuickParam;

namespace CanvasControls;

/// <summary>
/// Ctrl+right-click shortcut that starts a QuickParamInteraction when an editable integer input
/// lies under the mouse.
/// </summary>
internal static class QuickParamMouse
{
    /// <summary>
    /// The hotkey predicate repeats the MouseDown test, so the hint matches when the click would
    /// act. Removing the handler before adding it keeps a single subscription if this is called
    /// again for the same canvas.
    /// </summary>
    public static void AttachMouseHandler(GH_Canvas canvas)
    {
        App.Dialogs.CanvasHotkeys.RegisterHandler(StringTable.GetString316(), (target, location) => Control.ModifierKeys == Keys.Control && FindIntegerParam(target, location) != null);
        canvas.MouseDown -= OnCanvasMouseDown;
        canvas.MouseDown += OnCanvasMouseDown;
    }

    private static void OnCanvasMouseDown(object sender, MouseEventArgs e)
    {
        // ModifierKeys must equal Keys.Control exactly, so Ctrl+Shift+right-click does nothing
        // here.
        if (e.Button != MouseButtons.Right || Control.ModifierKeys != Keys.Control || !(sender is GH_Canvas canvas))
        {
            return;
        }
        try
        {
            // Converts the control-space mouse position through the viewport into canvas space,
            // which FindAttribute needs for hit-testing.
            GH_CanvasMouseEvent mouseEvent = new GH_CanvasMouseEvent(canvas.Viewport, e);
            Param_Integer param = FindIntegerParam(canvas, mouseEvent.CanvasLocation);
            if (param != null)
            {
                // Once set as ActiveInteraction, this object receives the following mouse move and
                // up events until it returns Release.
                canvas.ActiveInteraction = new QuickParamInteraction(canvas, mouseEvent, param);
            }
        }
        catch (Exception ex)
        {
            App.Dialogs.Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Returns null when the feature is inactive, hints are off, the canvas shows no document, or
    /// zoom is below 0.5 (0.4 fails, 0.5 passes). A directly hit editable integer is used first;
    /// otherwise the first editable integer input of the owning or hit component, in input order,
    /// is returned.
    /// </summary>
    private static Param_Integer FindIntegerParam(GH_Canvas canvas, PointF location)
    {
        if (!QuickParamPriority.Active || !DataEditorSettings.ShowHints() || !canvas.IsDocument || canvas.Viewport.Zoom < 0.5f)
        {
            return null;
        }
        IGH_DocumentObject target = canvas.Document?.FindAttribute(location, false)?.DocObject;
        if (target is Param_Integer param && IsEditable(param))
        {
            return param;
        }
        // For a component input, GetTopLevel reaches the owning component. A floating param's top
        // level is the param itself, so the cast yields null and the fallback is also null because
        // the target is not a component.
        IGH_Component component = (target as IGH_Param)?.Attributes?.GetTopLevel?.DocObject as IGH_Component ?? target as IGH_Component;
        if (component == null)
        {
            return null;
        }
        return component.Params.Input.OfType<Param_Integer>().FirstOrDefault(IsEditable);
    }

    private static bool IsEditable(Param_Integer param)
    {
        // Editable means ParamWidget treats it as an index or pattern input, no wires feed it, and
        // it is not locked.
        return ParamWidget.IsIndexOrPatternInput(param) && param.SourceCount == 0 && !param.Locked;
    }

    /// <summary>
    /// Flattens the persistent data of all branches (AllData(true) skips null items) into strings
    /// and drops null or empty ones, so three stored values give three lines. A param with no
    /// usable data yields one fallback line instead of an empty list.
    /// </summary>
    private static IList<string> GetValueLines(Param_Integer param)
    {
        List<string> lines = param.PersistentData.AllData(true)
            .Select(goo => goo?.ToString())
            .Where(text => !string.IsNullOrEmpty(text))
            .ToList();
        if (lines.Count != 0)
        {
            return lines;
        }
        return new List<string> { StringTable.GetString317() };
    }

    private sealed class QuickParamInteraction : GH_AbstractInteraction
    {
        /// <summary>
        /// Measured against ControlLocation, so the tolerance is in screen pixels and does not
        /// change with zoom.
        /// </summary>
        private const float ClickTolerance = 6f;
        private readonly Param_Integer param;
        private readonly PointF startLocation;

        public QuickParamInteraction(GH_Canvas canvas, GH_CanvasMouseEvent mouseEvent, Param_Integer param) : base(canvas, mouseEvent, false)
        {
            this.param = param;
            startLocation = mouseEvent.ControlLocation;
        }

        /// <summary>
        /// Swallowing moves keeps the canvas from panning or dragging objects while the right
        /// button is down.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            return GH_ObjectResponse.Handled;
        }

        /// <summary>
        /// Other buttons leave the interaction running; only a right release ends it. The release
        /// counts as a click when both axes moved at most 6 px: from (100,100), a release at
        /// (104,95) places a component, one at (107,100) only releases. Values are read lazily
        /// through the lambda.
        /// </summary>
        public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Right)
            {
                return GH_ObjectResponse.Handled;
            }
            if (Math.Abs(e.ControlLocation.X - startLocation.X) <= ClickTolerance && Math.Abs(e.ControlLocation.Y - startLocation.Y) <= ClickTolerance)
            {
                ComponentPlacer.PlaceComponent(param, ComponentTemplate.ForLines(() => GetValueLines(param)));
            }
            return GH_ObjectResponse.Release;
        }
    }
}

/// <summary>
/// Holds one attached document at a time in a static field shared by every hooked canvas.
/// </summary>
internal static class DocumentHooks
{
    private static GH_Document currentDocument;

    /// <summary>
    /// Resubscribes without duplicating handlers and attaches whatever document the canvas shows
    /// right now.
    /// </summary>
    public static void HookCanvas(GH_Canvas canvas)
    {
        canvas.DocumentChanged -= OnDocumentChanged;
        canvas.DocumentChanged += OnDocumentChanged;
        canvas.KeyDown -= OnCanvasKeyDown;
        canvas.KeyDown += OnCanvasKeyDown;
        AttachDocument(canvas.Document);
    }

    private static void OnDocumentChanged(GH_Canvas sender, GH_CanvasDocumentChangedEventArgs e)
    {
        AttachDocument(e.NewDocument);
    }

    /// <summary>
    /// Acts only on plain Backspace. Key events carry no position, so the cursor is mapped into
    /// canvas space. The key is marked handled and suppressed only when ResetAt reports true;
    /// otherwise Backspace continues to the canvas's normal handling.
    /// </summary>
    private static void OnCanvasKeyDown(object sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Back || e.Modifiers != Keys.None || !(sender is GH_Canvas canvas))
        {
            return;
        }
        if (!canvas.IsDocument || !canvas.ModifiersEnabled || canvas.Viewport.Zoom < 0.5f)
        {
            return;
        }
        try
        {
            PointF location = canvas.Viewport.UnprojectPoint(canvas.PointToClient(Cursor.Position));
            IQuickParamAttributes attributes = canvas.Document.FindAttribute(location, false)?.DocObject?.Attributes as IQuickParamAttributes;
            if (attributes == null || !attributes.ResetAt(location))
            {
                return;
            }
            e.Handled = true;
            e.SuppressKeyPress = true;
            canvas.Invalidate();
        }
        catch (Exception ex)
        {
            App.Dialogs.Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Unsubscribes from the previous document first so it stops upgrading objects after a switch;
    /// a null document leaves nothing attached. Existing objects are upgraded, then the attribute
    /// cache is dropped so hit-testing sees the new attributes.
    /// </summary>
    private static void AttachDocument(GH_Document document)
    {
        if (currentDocument != null)
        {
            currentDocument.ObjectsAdded -= OnObjectsAdded;
        }
        currentDocument = document;
        if (document == null)
        {
            return;
        }
        document.ObjectsAdded += OnObjectsAdded;
        UpgradeAttributes(document.Objects);
        document.DestroyAttributeCache();
    }

    /// <summary>
    /// Upgrades every open document, not only the attached one, without subscribing to their
    /// additions. Expiring each layout makes widget sizes recompute before the active canvas
    /// repaints.
    /// </summary>
    public static void RefreshAllDocuments()
    {
        foreach (GH_Document document in Instances.DocumentServer)
        {
            UpgradeAttributes(document.Objects);
            document.DestroyAttributeCache();
            foreach (IGH_DocumentObject obj in document.Objects)
            {
                obj.Attributes?.ExpireLayout();
            }
        }
        Instances.ActiveCanvas?.Refresh();
    }

    /// <summary>
    /// Per-object try/catch, so one failing object is logged and the rest are still upgraded.
    /// </summary>
    private static void UpgradeAttributes(IEnumerable<IGH_DocumentObject> objects)
    {
        foreach (IGH_DocumentObject obj in objects)
        {
            try
            {
                UpgradeAttributes(obj);
            }
            catch (Exception ex)
            {
                App.Dialogs.Logger.LogException(ex);
            }
        }
    }

    /// <summary>
    /// Exact type comparisons leave subclasses and already-replaced attributes alone, which makes
    /// repeat calls harmless. Sliders return early whether or not they were replaced. Only floating
    /// params are swapped; components just get their layout expired.
    /// </summary>
    private static void UpgradeAttributes(IGH_DocumentObject obj)
    {
        if (obj is GH_NumberSlider slider)
        {
            if (slider.Attributes?.GetType() == typeof(GH_NumberSliderAttributes))
            {
                ReplaceAttributes(slider, new SliderLayoutAttributes(slider));
            }
            return;
        }
        if (obj is IGH_Param param && param.Kind == GH_ParamKind.floating && param.Attributes?.GetType() == typeof(GH_FloatingParamAttributes))
        {
            ReplaceAttributes(param, new QuickParamFloatingAttributes(param));
            return;
        }
        if (obj is IGH_Component component)
        {
            component.Attributes?.ExpireLayout();
        }
    }

    /// <summary>
    /// Keeps position and selection; bounds are copied only from stock slider attributes.
    /// ExpireLayout forces the replacement to compute its own layout before drawing.
    /// </summary>
    private static void ReplaceAttributes(IGH_DocumentObject obj, IGH_Attributes replacement)
    {
        IGH_Attributes old = obj.Attributes;
        replacement.Pivot = old.Pivot;
        replacement.Selected = old.Selected;
        if (old is GH_NumberSliderAttributes)
        {
            replacement.Bounds = old.Bounds;
        }
        obj.Attributes = replacement;
        replacement.ExpireLayout();
    }

    /// <summary>
    /// After upgrading, path mappers get lexers scheduled when ShowNumbers is on, and integer
    /// sliders become Float sliders with zero decimal places when AutoFit is on. Dropping the cache
    /// lets the document rebuild it with any replaced attributes.
    /// </summary>
    private static void OnObjectsAdded(object sender, GH_DocObjectEventArgs e)
    {
        UpgradeAttributes(e.Objects);
        foreach (IGH_DocumentObject obj in e.Objects)
        {
            if (obj is GH_PathMapper mapper && DataEditorSettings.ShowNumbers())
            {
                SchedulePathMapperLexers(e.Document, mapper);
            }
            else if (obj is GH_NumberSlider slider && DataEditorSettings.AutoFit() && slider.Slider.Type == GH_SliderAccuracy.Integer)
            {
                slider.Slider.DecimalPlaces = 0;
                slider.Slider.Type = GH_SliderAccuracy.Float;
            }
        }
        e.Document?.DestroyAttributeCache();
    }

    /// <summary>
    /// Does nothing if the reflected method was not found or no document is known; otherwise runs
    /// ApplyPathMapperLexers through a solution scheduled 50 ms later.
    /// </summary>
    private static void SchedulePathMapperLexers(GH_Document document, GH_PathMapper mapper)
    {
        if (lexerMethod == null || document == null)
        {
            return;
        }
        document.ScheduleSolution(50, doc => ApplyPathMapperLexers(mapper));
    }

    /// <summary>
    /// Skips mappers that already have lexers or have left their document. Each string returned by
    /// the reflected call with argument true becomes a lexer combo paired with the same second
    /// string; ExpireSolution(false) marks the mapper for recompute without starting a solution
    /// itself.
    /// </summary>
    private static void ApplyPathMapperLexers(GH_PathMapper mapper)
    {
        try
        {
            if (mapper.Lexers.Count > 0 || mapper.OnPingDocument() == null)
            {
                return;
            }
            List<string> lexers = lexerMethod.Invoke(mapper, new object[] { true }) as List<string>;
            if (lexers == null || lexers.Count == 0)
            {
                return;
            }
            foreach (string lexer in lexers)
            {
                mapper.Lexers.Add(new GH_LexerCombo(lexer, StringTable.GetString354()));
            }
            mapper.ExpireSolution(false);
        }
        catch (Exception ex)
        {
            App.Dialogs.Logger.LogException(ex);
        }
    }

    /// <summary>
    /// Resolved once when the class initialises; a null result turns path-mapper lexer scheduling
    /// off.
    /// </summary>
    private static readonly MethodInfo lexerMethod = ReflectionHelper.FindMethod(typeof(GH_PathMapper), StringTable.GetString318(), Array.Empty<Type>());
}

/// <summary>
/// Caches one widget per parameter, keyed by the parameter's current description string.
/// </summary>
internal sealed class ParamExpressionBinding
{
    private readonly IGH_Param param;
    private string lastDescription;
    private ParamWidget widget;

    public ParamExpressionBinding(IGH_Param param)
    {
        this.param = param;
    }

    /// <summary>
    /// Describes the param on every read and builds a new widget only when the description differs
    /// from the last one; a null description gives a null widget. Repeated reads with an unchanged
    /// description return the same instance.
    /// </summary>
    public ParamWidget Widget
    {
        get
        {
            string description = ParamControlFactory.DescribeParam(param);
            if (description != lastDescription)
            {
                lastDescription = description;
                widget = description == null ? null : ParamControlFactory.CreateParamWidget(param);
            }
            return widget;
        }
    }

    /// <summary>
    /// Narrows Widget to widgets that can set a value, otherwise null.
    /// </summary>
    public ParamWidget ActiveWidget
    {
        get
        {
            ParamWidget current = Widget;
            if (current == null || !current.CanSetValue)
            {
                return null;
            }
            return current;
        }
    }

    /// <summary>
    /// The widget the last Layout placed; it can lag behind ActiveWidget until layout runs again.
    /// </summary>
    public ParamWidget ShownWidget { get; private set; }

    public void SetShownWidget(ParamWidget widget)
    {
        ShownWidget = widget;
    }

    /// <summary>
    /// Reports no change while the shown widget is capturing, so layout is not expired mid-gesture.
    /// The comparison is by reference, so a rebuilt widget always counts as changed.
    /// </summary>
    public bool HasWidgetChanged
    {
        get
        {
            if (ShownWidget != null && ShownWidget.IsCapturing)
            {
                return false;
            }
            return ActiveWidget != ShownWidget;
        }
    }

    /// <summary>
    /// Needs the header setting on and a GH_ExpressionParam&lt;T&gt; base; it finds T, looks up the
    /// named method on the closed type, and calls it with the document editor and EventArgs.Empty.
    /// True means the call did not throw; failures are unwrapped, logged and reported as false.
    /// </summary>
    public static bool OpenExpressionEditor(IGH_Param param)
    {
        if (!DataEditorSettings.ShowHeader())
        {
            return false;
        }
        Type argument = ReflectionHelper.FindGenericArgument(param.GetType(), typeof(GH_ExpressionParam<>));
        if (argument == null)
        {
            return false;
        }
        MethodInfo method = ReflectionHelper.FindMethod(typeof(GH_ExpressionParam<>).MakeGenericType(argument), StringTable.GetString319(), Array.Empty<Type>());
        if (method == null)
        {
            return false;
        }
        try
        {
            method.Invoke(param, new object[] { Instances.DocumentEditor, EventArgs.Empty });
            return true;
        }
        catch (TargetInvocationException ex)
        {
            App.Dialogs.Logger.LogException(ex.InnerException ?? ex);
            return false;
        }
    }
}

/// <summary>
/// Floating-parameter attributes that place the widget to the left of the capsule and enlarge
/// Bounds to include it.
/// </summary>
internal sealed class QuickParamFloatingAttributes : GH_FloatingParamAttributes, IQuickParamAttributes
{
    private const float WidgetMargin = 3f;
    private Rectangle iconBox;
    private readonly ParamExpressionBinding binding;

    public QuickParamFloatingAttributes(IGH_Param param) : base(param)
    {
        binding = new ParamExpressionBinding(param);
    }

    public ParamExpressionBinding Binding => binding;

    protected override void Layout()
    {
        base.Layout();
        // Reads the base class's private icon rectangle by reflection once base.Layout has set it,
        // falling back to the whole bounds when the field is missing.
        iconBox = iconBoxField != null ? (Rectangle)iconBoxField.GetValue(this) : GH_Convert.ToRectangle(Bounds);
        ParamWidget widget = Binding?.ActiveWidget;
        // Stores the widget even when it is null, so HasWidgetChanged compares against what this
        // layout used.
        Binding?.SetShownWidget(widget);
        if (widget == null)
        {
            return;
        }
        SizeF size = widget.GetSize();
        RectangleF bounds = Bounds;
        // The widget's right edge sits Rows() units left of the capsule and it is centred on the
        // pivot. With Left 100, Rows() 4, a 60x20 widget and pivot Y 50, it lands at
        // (36,40,60,20); Bounds then runs from 33 on the left, with top at most 37 and bottom at
        // least 63.
        RectangleF widgetBounds = new RectangleF(bounds.Left - DataEditorSettings.Rows() - size.Width, Pivot.Y - size.Height / 2f, size.Width, size.Height);
        widget.SetBounds(widgetBounds);
        Bounds = GH_Convert.ToRectangle(RectangleF.FromLTRB(
            widgetBounds.Left - WidgetMargin,
            Math.Min(bounds.Top, widgetBounds.Top - WidgetMargin),
            bounds.Right,
            Math.Max(bounds.Bottom, widgetBounds.Bottom + WidgetMargin)));
    }

    /// <summary>
    /// Non-object channels, and the no-widget-and-no-change case, use base drawing. On a change the
    /// layout is expired and a repaint is queued for idle time, while this frame still draws the
    /// current shown widget unless it is null. The capsule is drawn over the enlarged Bounds, then
    /// the widget text in the palette's text colour, then the state tags.
    /// </summary>
    protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
    {
        ParamWidget widget = Binding.ShownWidget;
        if (channel != GH_CanvasChannel.Objects || widget == null && !Binding.HasWidgetChanged)
        {
            base.Render(canvas, graphics, channel);
            return;
        }
        if (Binding.HasWidgetChanged)
        {
            ExpireLayout();
            App.Dialogs.IdleDispatcher.EnqueueOnIdle(() => Instances.ActiveCanvas?.Invalidate());
            if (widget == null)
            {
                base.Render(canvas, graphics, channel);
                return;
            }
        }
        RectangleF visibleBounds = Bounds;
        if (!canvas.Viewport.IsVisible(ref visibleBounds, 10f))
        {
            return;
        }
        IGH_PreviewObject preview = Owner as IGH_PreviewObject;
        bool hidden = preview == null || preview.Hidden;
        GH_Palette palette = GH_CapsuleRenderEngine.GetImpliedPalette(Owner);
        // Application mode follows the global icon setting; otherwise the icon shows only in icon
        // mode, else the nickname is drawn as text.
        bool showIcon = Owner.IconDisplayMode == GH_IconDisplayMode.application
            ? CentralSettings.CanvasObjectIcons
            : Owner.IconDisplayMode == GH_IconDisplayMode.icon;
        using (GH_Capsule capsule = showIcon
            ? GH_Capsule.CreateCapsule(Bounds, palette)
            : GH_Capsule.CreateTextCapsule(Bounds, iconBox, palette, Owner.NickName))
        {
            if (HasInputGrip)
            {
                capsule.AddInputGrip(InputGrip.Y);
            }
            if (HasOutputGrip)
            {
                capsule.AddOutputGrip(OutputGrip.Y);
            }
            capsule.Render(graphics, Selected, Owner.Locked, hidden);
            if (showIcon)
            {
                capsule.RenderEngine.RenderIcon(graphics, Owner.Locked ? Owner.Icon_24x24_Locked : Owner.Icon_24x24, iconBox, 0, 1);
                if (Owner.Obsolete && CentralSettings.CanvasObsoleteTags)
                {
                    GH_GraphicsUtil.RenderObjectOverlay(graphics, Owner, iconBox);
                }
            }
        }
        GH_PaletteStyle style = GH_CapsuleRenderEngine.GetImpliedStyle(palette, Selected, Owner.Locked, hidden);
        widget?.Render(graphics, style.Text, false);
        (stateTagsField?.GetValue(this) as GH_StateTagList)?.RenderStateTags(graphics);
    }

    /// <summary>
    /// False when no widget is shown, which lets Backspace pass through.
    /// </summary>
    public bool ResetAt(PointF point)
    {
        return Binding.ShownWidget?.ResetAt(point) ?? false;
    }

    /// <summary>
    /// The shown widget handles the press first; Ignore, or no widget, hands it to the base
    /// attributes. The move and up handlers follow the same pattern.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        GH_ObjectResponse response = Binding.ShownWidget?.OnMouseDown(sender, e) ?? GH_ObjectResponse.Ignore;
        if (response == GH_ObjectResponse.Ignore)
        {
            return base.RespondToMouseDown(sender, e);
        }
        return response;
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        GH_ObjectResponse response = Binding.ShownWidget?.OnMouseMove(sender, e) ?? GH_ObjectResponse.Ignore;
        if (response == GH_ObjectResponse.Ignore)
        {
            return base.RespondToMouseMove(sender, e);
        }
        return response;
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        GH_ObjectResponse response = Binding.ShownWidget?.OnMouseUp(sender, e) ?? GH_ObjectResponse.Ignore;
        if (response == GH_ObjectResponse.Ignore)
        {
            return base.RespondToMouseUp(sender, e);
        }
        return response;
    }

    /// <summary>
    /// A double-click inside the widget is swallowed so the base editor does not open; a left
    /// double-click elsewhere tries the expression editor and falls back to base when that returns
    /// false.
    /// </summary>
    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        ParamWidget widget = Binding.ShownWidget;
        if (widget != null && widget.Bounds.Contains(e.CanvasLocation))
        {
            return GH_ObjectResponse.Handled;
        }
        if (e.Button == MouseButtons.Left && ParamExpressionBinding.OpenExpressionEditor(Owner))
        {
            return GH_ObjectResponse.Handled;
        }
        return base.RespondToMouseDoubleClick(sender, e);
    }

    /// <summary>
    /// Both fields are looked up by name once; if absent, state tags are skipped and Layout uses
    /// the bounds fallback for the icon box.
    /// </summary>
    private static readonly FieldInfo stateTagsField = ReflectionHelper.FindField(typeof(GH_FloatingParamAttributes), StringTable.GetString355());
    private static readonly FieldInfo iconBoxField = ReflectionHelper.FindField(typeof(GH_FloatingParamAttributes), StringTable.GetString356());
}

/// <summary>
/// Attributes for parameters attached to a component, routing mouse input to the shown widget; it
/// has no Layout or Render override and keeps widget bounds given through SetWidgetBounds.
/// </summary>
internal sealed class QuickParamLinkedAttributes : GH_LinkedParamAttributes, IQuickParamAttributes
{
    private readonly ParamExpressionBinding binding;
    private RectangleF widgetBounds;

    public QuickParamLinkedAttributes(IGH_Param param, IGH_Attributes parent) : base(param, parent)
    {
        binding = new ParamExpressionBinding(param);
    }

    public ParamExpressionBinding Binding => binding;

    /// <summary>
    /// Plain storage; nothing in this class reads it during hit-testing, which relies on the
    /// widget's own Bounds.
    /// </summary>
    public RectangleF WidgetBounds => widgetBounds;

    public void SetWidgetBounds(RectangleF value)
    {
        widgetBounds = value;
    }

    public bool ResetAt(PointF point)
    {
        return Binding.ShownWidget?.ResetAt(point) ?? false;
    }

    public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        GH_ObjectResponse response = Binding.ShownWidget?.OnMouseDown(sender, e) ?? GH_ObjectResponse.Ignore;
        if (response == GH_ObjectResponse.Ignore)
        {
            return base.RespondToMouseDown(sender, e);
        }
        return response;
    }

    public override GH_ObjectResponse RespondToMouseMove(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        GH_ObjectResponse response = Binding.ShownWidget?.OnMouseMove(sender, e) ?? GH_ObjectResponse.Ignore;
        if (response == GH_ObjectResponse.Ignore)
        {
            return base.RespondToMouseMove(sender, e);
        }
        return response;
    }

    public override GH_ObjectResponse RespondToMouseUp(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        GH_ObjectResponse response = Binding.ShownWidget?.OnMouseUp(sender, e) ?? GH_ObjectResponse.Ignore;
        if (response == GH_ObjectResponse.Ignore)
        {
            return base.RespondToMouseUp(sender, e);
        }
        return response;
    }

    public override GH_ObjectResponse RespondToMouseDoubleClick(GH_Canvas sender, GH_CanvasMouseEvent e)
    {
        ParamWidget widget = Binding.ShownWidget;
        if (widget != null && widget.Bounds.Contains(e.CanvasLocation))
        {
            return GH_ObjectResponse.Handled;
        }
        // Only input parameters open the expression editor here; outputs fall through to the base
        // double-click handling.
        if (e.Button == MouseButtons.Left && Owner.Kind == GH_ParamKind.input && ParamExpressionBinding.OpenExpressionEditor(Owner))
        {
            return GH_ObjectResponse.Handled;
        }
        return base.RespondToMouseDoubleClick(sender, e);
    }
}
