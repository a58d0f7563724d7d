/*
 * Decides which inline editor, if any, a Grasshopper input or floating parameter gets, and builds
 * that editor together with a component template. DescribeParam is the gate: it returns null when
 * hints are off, the parameter is an output, no kind resolves, or the kind is disabled in
 * settings, and CreateParamWidget calls it first. Only after that does CreateParamWidget wrap the
 * parameter in an adapter and widget. ResolveKind maps script parameters through their type hint
 * or a reflected value type, and other parameters through the generic argument of
 * GH_PersistentParam, onto a ControlKind. CreateElement then builds a Binding whose getter
 * converts the widget's current goo and whose setter writes new goo back through the widget;
 * reflection lookups are cached in static fields shared by every call.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.Geometry;
using Rhino.Display;
using QuickParam;
using App.Strings;
using CanvasControls;

namespace App.Geometry.Params;

static class ParamControlFactory {
    // Проверка, является ли компонент ScriptVariable без жесткой ссылки на dll скриптов
    private const string ScriptVariableParamName = "RhinoCodePluginGH.Parameters.ScriptVariableParam";
    /// <summary>
    /// Filled on first use from whichever parameter reaches GetScriptValueType first, then reused
    /// for every later parameter without checking its type again.
    /// </summary>
    private static MethodInfo scriptHintMethod;
    private static PropertyInfo hintTypeProperty;
    /// <summary>
    /// Looked up once on Param_Integer and shared by every GetNamedValues call.
    /// </summary>
    private static FieldInfo namedValuesField;

    /// <summary>
    /// Returns a descriptor string, or null when the parameter gets no control. The string joins
    /// kind, script marker, named-value count and settings version, so two parameters give equal
    /// strings only when all four match; an integer parameter with 3 named values differs from one
    /// with 4.
    /// </summary>
    public static string DescribeParam(IGH_Param param) {
        if (param == null || !DataEditorSettings.ShowHints()) { return null; }
        // Outputs and any other kind besides input and floating get no control.
        if (param.Kind != GH_ParamKind.input && param.Kind != GH_ParamKind.floating) { return null; }

        ControlKind? kind = ResolveKind(param, out bool isScript);
        if (!kind.HasValue) { return null; }
        // A script parameter needs both the Script kind and its own value kind enabled; either
        // being off returns null.
        if (isScript && !DataEditorSettings.IsKindEnabled(ControlKind.Script)) { return null; }
        if (!DataEditorSettings.IsKindEnabled(kind.Value)) { return null; }

        // Empty unless the parameter is a Param_Integer that has named values.
        string namedSuffix = param is Param_Integer intParam && intParam.HasNamedValues ? StringTable.GetString240() + GetNamedValues(intParam).Count : string.Empty;
        return kind.Value + (isScript ? StringTable.GetString241() : string.Empty) + namedSuffix + StringTable.GetString78() + DataEditorSettings.SettingsVersion();
    }

    public static ParamWidget CreateParamWidget(IGH_Param param) {
        // DescribeParam returns non-null only when ResolveKind produced a kind, which is what the
        // .Value call below relies on.
        if (DescribeParam(param) == null) { return null; }

        ParamAdapter adapter = ParamAdapter.Wrap(param);
        if (adapter == null) { return null; }

        ControlKind kind = ResolveKind(param, out bool isScript).Value;
        ParamWidget widget = new ParamWidget(param, adapter, isScript);

        // CreateElement fills the template through its out argument, so SetTemplate must follow
        // it. Any exception while building is logged and yields null, so the caller never receives
        // a half-built widget.
        try { widget.SetElement(CreateElement(kind, widget, out ComponentTemplate template)); widget.SetTemplate(template); }
        catch (Exception ex) { App.Dialogs.Logger.LogException(ex); return null; }

        return widget.Element != null ? widget : null;
    }

    /// <summary>
    /// Tries in order: a typed Param_ScriptVariable by its TypeHint, then a parameter whose full
    /// type name equals a table string, read by reflection, then any GH_PersistentParam&lt;T&gt; by
    /// its T. Parameters matching none of these return null and get no control.
    /// </summary>
    private static ControlKind? ResolveKind(IGH_Param param, out bool isScript) {
        isScript = false;

        if (param is Param_ScriptVariable scriptParam) { isScript = true; return KindFromTypeHint(scriptParam.TypeHint); }
        if (param.GetType().FullName == StringTable.GetString242()) { isScript = true; return KindFromValueType(GetScriptValueType(param)); }

        Type persistentType = ReflectionHelper.FindGenericArgument(param.GetType(), typeof(GH_PersistentParam<>));
        return persistentType != null ? KindFromGooType(persistentType) : null;
    }

    /// <summary>
    /// Matches are exact, so a type derived from GH_Integer does not count as Integer and falls
    /// through to the later checks. Any concrete goo type that is not excluded below becomes
    /// General, which CreateElement edits as text.
    /// </summary>
    private static ControlKind? KindFromGooType(Type type) {
        if (type == typeof(GH_Boolean)) { return ControlKind.Boolean; }
        if (type == typeof(GH_Integer)) { return ControlKind.Integer; }
        if (type == typeof(GH_Number)) { return ControlKind.Number; }
        if (type == typeof(GH_String)) { return ControlKind.String; }
        if (type == typeof(GH_Colour)) { return ControlKind.Colour; }
        if (type == typeof(GH_Material)) { return ControlKind.Material; }
        if (type == typeof(GH_Time)) { return ControlKind.Time; }
        if (type == typeof(GH_Interval)) { return ControlKind.Domain; }
        if (type == typeof(GH_Point)) { return ControlKind.Point; }
        if (type == typeof(GH_Vector)) { return ControlKind.Vector; }
        if (type == typeof(GH_ComplexNumber)) { return ControlKind.Complex; }
        if (type == typeof(GH_Interval2D)) { return ControlKind.Domain2; }
        if (type == typeof(GH_Line)) { return ControlKind.Line; }
        if (type == typeof(GH_Plane)) { return ControlKind.Plane; }
        if (type == typeof(GH_Circle)) { return ControlKind.Circle; }
        if (type == typeof(GH_Arc)) { return ControlKind.Arc; }
        if (type == typeof(GH_Rectangle)) { return ControlKind.Rectangle; }
        if (type == typeof(GH_Box)) { return ControlKind.Box; }
        // Runs after the specific geometry checks above, so GH_Point, GH_Line and the rest keep
        // their kinds and only other geometric goo is excluded; interfaces and abstract types also
        // return null.
        if (typeof(IGH_GeometricGoo).IsAssignableFrom(type) || type.IsInterface || type.IsAbstract) { return null; }
        if (type == typeof(GH_Transform) || type == typeof(GH_Matrix) || type.Name == StringTable.GetString243()) { return null; }
        return ControlKind.General;
    }

    /// <summary>
    /// Mirrors KindFromGooType for plain values. A null or object type becomes General. Every
    /// integer width maps to Integer, and float, double and decimal map to Number. GeometryBase and
    /// its subclasses get no control, and all other types fall back to General.
    /// </summary>
    private static ControlKind? KindFromValueType(Type type) {
        if (type == null || type == typeof(object)) { return ControlKind.General; }
        if (type == typeof(bool)) { return ControlKind.Boolean; }
        if (type == typeof(int) || type == typeof(long) || type == typeof(short)) { return ControlKind.Integer; }
        if (type == typeof(double) || type == typeof(float) || type == typeof(decimal)) { return ControlKind.Number; }
        if (type == typeof(string)) { return ControlKind.String; }
        if (type == typeof(Color)) { return ControlKind.Colour; }
        if (type == typeof(DateTime)) { return ControlKind.Time; }
        if (type == typeof(Interval)) { return ControlKind.Domain; }
        if (type == typeof(Point3d)) { return ControlKind.Point; }
        if (type == typeof(Vector3d)) { return ControlKind.Vector; }
        if (type == typeof(Complex)) { return ControlKind.Complex; }
        if (type == typeof(UVInterval)) { return ControlKind.Domain2; }
        if (type == typeof(Line)) { return ControlKind.Line; }
        if (type == typeof(Plane)) { return ControlKind.Plane; }
        if (type == typeof(Circle)) { return ControlKind.Circle; }
        if (type == typeof(Arc)) { return ControlKind.Arc; }
        if (type == typeof(Rectangle3d)) { return ControlKind.Rectangle; }
        if (type == typeof(Box)) { return ControlKind.Box; }
        if (typeof(GeometryBase).IsAssignableFrom(type)) { return null; }
        return ControlKind.General;
    }

    /// <summary>
    /// Matches by substring of the hint's class name, so the first branch that matches wins and the
    /// order of tests decides the result. The Domain2 test precedes the Domain test, and the Line
    /// test excludes names containing a second substring. A null hint is General, while an
    /// unmatched name returns null and gets no control.
    /// </summary>
    private static ControlKind? KindFromTypeHint(IGH_TypeHint hint) {
        if (hint == null) { return ControlKind.General; }
        string typeName = hint.GetType().Name;

        if (typeName.Contains(StringTable.GetString244())) { return ControlKind.Boolean; }
        if (typeName.Contains(StringTable.GetString245())) { return ControlKind.Integer; }
        if (typeName.Contains(StringTable.GetString246())) { return ControlKind.Number; }
        if (typeName.Contains(StringTable.GetString247())) { return ControlKind.String; }
        if (typeName.Contains(StringTable.GetString248()) || typeName.Contains(StringTable.GetString249())) { return ControlKind.Colour; }
        if (typeName.Contains(StringTable.GetString250())) { return ControlKind.Domain2; }
        if (typeName.Contains(StringTable.GetString251())) { return ControlKind.Domain; }
        if (typeName.Contains(StringTable.GetString252())) { return ControlKind.Point; }
        if (typeName.Contains(StringTable.GetString253())) { return ControlKind.Vector; }
        if (typeName.Contains(StringTable.GetString254())) { return ControlKind.Complex; }
        if (typeName.Contains(StringTable.GetString255()) && !typeName.Contains(StringTable.GetString256())) { return ControlKind.Line; }
        if (typeName.Contains(StringTable.GetString257())) { return ControlKind.Plane; }
        if (typeName.Contains(StringTable.GetString258())) { return ControlKind.Circle; }
        if (typeName.Contains(StringTable.GetString259())) { return ControlKind.Arc; }
        if (typeName.Contains(StringTable.GetString260())) { return ControlKind.Rectangle; }
        if (typeName.Contains(StringTable.GetString261())) { return ControlKind.Box; }
        if (typeName.Contains(StringTable.GetString262()) || typeName.Contains(StringTable.GetString263()) || typeName == StringTable.GetString264()) { return ControlKind.General; }

        return null;
    }

    /// <summary>
    /// Invokes a parameterless method found on the parameter's type by name, then reads a property
    /// of the returned object as a Type. A missing member, a null result or any exception yields
    /// null, which KindFromValueType turns into General.
    /// </summary>
    private static Type GetScriptValueType(IGH_Param param) {
        try {
            scriptHintMethod ??= ReflectionHelper.FindMethod(param.GetType(), StringTable.GetString265(), Array.Empty<Type>());
            object hintInstance = scriptHintMethod?.Invoke(param, null);
            if (hintInstance == null) { return null; }

            // Cached from the first hint instance's type, like the method above.
            hintTypeProperty ??= hintInstance.GetType().GetProperty(StringTable.GetString266());
            return hintTypeProperty?.GetValue(hintInstance) as Type;
        }
        catch (Exception) { return null; }
    }

    /// <summary>
    /// Reads a list field of Param_Integer by reflection. For each item, name and value come from a
    /// field or, failing that, a property of the same name. Null items and non-int values are
    /// skipped, a missing name falls back to the number's text, and a repeated value overwrites, so
    /// the last one wins. Items (A,2),(B,1) give {1:A, 2:B}, and a missing field gives an empty
    /// list.
    /// </summary>
    public static SortedList<int, string> GetNamedValues(Param_Integer param) {
        SortedList<int, string> result = [];

        namedValuesField ??= ReflectionHelper.FindField(typeof(Param_Integer), StringTable.GetString267());
        if (namedValuesField?.GetValue(param) is not System.Collections.IList items) { return result; }

        foreach (object item in items) {
            if (item == null) { continue; }
            Type itemType = item.GetType();

            object name = itemType.GetField(StringTable.GetString268())?.GetValue(item) ?? itemType.GetProperty(StringTable.GetString268())?.GetValue(item);
            object value = itemType.GetField(StringTable.GetString269())?.GetValue(item) ?? itemType.GetProperty(StringTable.GetString269())?.GetValue(item);

            if (value is int number) { result[number] = name as string ?? number.ToString(); }
        }
        return result;
    }

    /// <summary>
    /// Builds the editor element for the kind and sets the matching template. Each binding's
    /// fallback is what the getter shows when the parameter has no value or its value cannot be
    /// converted.
    /// </summary>
    private static Element CreateElement(ControlKind kind, ParamWidget widget, out ComponentTemplate template) {
        template = null;
        switch (kind) {
            case ControlKind.Boolean: { Binding<bool> toggle = CreateAccessor(widget, false, value => new GH_Boolean(value)); template = ComponentTemplate.ForBoolean(toggle); return new CheckboxWidget(toggle); }
            case ControlKind.Integer: {
                    Binding<int> integer = CreateAccessor(widget, 0, value => new GH_Integer(value));
                    // Integer parameters with named values get a value list instead of a number
                    // field, and the template uses the same sorted names.
                    if (widget.Param is Param_Integer intParam && intParam.HasNamedValues) {
                        SortedList<int, string> namedValues = GetNamedValues(intParam);
                        template = ComponentTemplate.ForValueList(integer, namedValues);
                        return new ValueListWidget(integer, namedValues);
                    }
                    // The template edits the integer as a double and rounds on write with
                    // Math.Round's default to-even rule, so 2.6 becomes 3 and -2.5 becomes -2.
                    template = ComponentTemplate.ForNumber(integer.Map(value => (double)value, (value, number) => (int)Math.Round(number)), true);
                    return ParamFactory.CreateInteger(integer, null);
                }
            case ControlKind.Number: { Binding<double> number = CreateAccessor(widget, 0d, value => new GH_Number(value)); template = ComponentTemplate.ForNumber(number, false); return ParamFactory.CreateNumber(number, null, double.NegativeInfinity); }
            // Empty text is written as null rather than an empty GH_String, which clears the
            // parameter.
            case ControlKind.String: { Binding<string> text = CreateAccessor(widget, string.Empty, value => string.IsNullOrEmpty(value) ? null : new GH_String(value)); template = ComponentTemplate.ForText(text); return new EditableText(text, false, null); }
            case ControlKind.Colour: { Binding<Color> colour = CreateAccessor(widget, Color.Black, value => new GH_Colour(value)); template = ComponentTemplate.ForColour(colour); return new ColourWidget(colour); }
            // Only the diffuse colour is editable. The setter copies the current material so its
            // other properties survive, or starts from a new DisplayMaterial when there is none;
            // the getter falls back to white.
            case ControlKind.Material: { Binding<Color> material = new(() => (widget.Value as GH_Material)?.Value?.Diffuse ?? Color.White, value => { DisplayMaterial current = (widget.Value as GH_Material)?.Value; DisplayMaterial updated = current != null ? new DisplayMaterial(current) : new DisplayMaterial(); updated.Diffuse = value; widget.SetValue(new GH_Material(updated)); }, widget); template = ComponentTemplate.ForColour(material); return new ColourWidget(material); }
            case ControlKind.Time: { Binding<DateTime> time = CreateAccessor(widget, DateTime.Today, value => new GH_Time(value)); template = ComponentTemplate.ForDate(time); return new DateTimeWidget(time); }
            case ControlKind.Domain: {
                    Binding<Interval> domain = CreateAccessor(widget, new Interval(0, 1), value => new GH_Interval(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.ConstructDomainId, () => { Interval current = domain.Getter(); return [new GH_Number(current.T0), new GH_Number(current.T1)]; });
                    // Any domain mode other than Text uses interval editors, and Text falls back
                    // to the generic text control.
                    return DataEditorSettings.DomainModeSetting() != QuickParam.DomainMode.Text ? ParamFactory.CreateIntervals(domain) : CreateTextControl(widget); }
            case ControlKind.Point: {
                    Binding<Point3d> point = CreateAccessor(widget, Point3d.Origin, value => new GH_Point(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.ConstructPointId, () => { Point3d current = point.Getter(); return [new GH_Number(current.X), new GH_Number(current.Y), new GH_Number(current.Z)]; });
                    return DataEditorSettings.VectorModeSetting() != QuickParam.VectorMode.Text ? ParamFactory.CreatePoints(point) : CreateTextControl(widget); }
            case ControlKind.Vector: {
                    Binding<Vector3d> vector = CreateAccessor(widget, Vector3d.Zero, value => new GH_Vector(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.VectorXyzId, () => { Vector3d current = vector.Getter(); return [new GH_Number(current.X), new GH_Number(current.Y), new GH_Number(current.Z)]; });
                    // Vectors follow SecondaryVectorMode, not the VectorModeSetting used for
                    // points.
                    return DataEditorSettings.SecondaryVectorMode() != QuickParam.VectorMode.Text ? ParamFactory.CreateVectors(vector) : CreateTextControl(widget); }
            case ControlKind.Complex: {
                    Binding<Complex> complex = CreateAccessor(widget, new Complex(0, 0), value => new GH_ComplexNumber(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.CreateComplexId, () => { Complex current = complex.Getter(); return [new GH_Number(current.Real), new GH_Number(current.Imaginary)]; });
                    // Each number field maps one component and keeps the other, so editing the
                    // real part of (1,2) to 3 gives (3,2).
                    return DataEditorSettings.ComplexModeSetting() != QuickParam.ComplexMode.Text ? new RowLayout(new Element[] { ParamFactory.CreateNumber(complex.Map(value => value.Real, (value, real) => new Complex(real, value.Imaginary)), StringTable.GetString229(), double.NegativeInfinity), ParamFactory.CreateNumber(complex.Map(value => value.Imaginary, (value, imaginary) => new Complex(value.Real, imaginary)), StringTable.GetString270(), double.NegativeInfinity) }) : CreateTextControl(widget); }
            case ControlKind.Domain2: {
                    Binding<UVInterval> uvDomain = CreateAccessor(widget, new UVInterval(new Interval(0, 1), new Interval(0, 1)), value => new GH_Interval2D(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.ConstructDomain2Id, () => { UVInterval current = uvDomain.Getter(); return [new GH_Interval(current.U), new GH_Interval(current.V)]; });
                    return ParamFactory.CreateDomain2(uvDomain, widget); }
            case ControlKind.Line: {
                    Binding<Line> line = CreateAccessor(widget, new Line(Point3d.Origin, new Point3d(1, 0, 0)), value => new GH_Line(value));
                    // The template receives start point, unit direction and length; a line from
                    // (0,0,0) to (0,0,5) gives direction (0,0,1) and length 5.
                    template = ComponentTemplate.ForItems(ComponentTemplate.LineSdlId, () => { Line current = line.Getter(); Vector3d direction = current.Direction; direction.Unitize(); return [new GH_Point(current.From), new GH_Vector(direction), new GH_Number(current.Length)]; });
                    return ParamFactory.CreateLine(line, widget); }
            case ControlKind.Plane: {
                    Binding<Plane> plane = CreateAccessor(widget, Plane.WorldXY, value => new GH_Plane(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.ConstructPlaneId, () => { Plane current = plane.Getter(); return [new GH_Point(current.Origin), new GH_Vector(current.XAxis), new GH_Vector(current.YAxis)]; });
                    // ReadOnly mode shows read-only text, and every other plane mode is passed on
                    // to CreatePlane.
                    return DataEditorSettings.PlaneModeSetting() != QuickParam.PlaneMode.ReadOnly ? ParamFactory.CreatePlane(plane, DataEditorSettings.PlaneModeSetting()) : CreateTextControl(widget, true); }
            case ControlKind.Circle: {
                    Binding<Circle> circle = CreateAccessor(widget, new Circle(Plane.WorldXY, 1), value => new GH_Circle(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.CircleId, () => { Circle current = circle.Getter(); return [new GH_Plane(current.Plane), new GH_Number(current.Radius)]; });
                    return ParamFactory.CreateCircle(circle, widget); }
            case ControlKind.Arc: {
                    Binding<Arc> arc = CreateAccessor(widget, new Arc(Plane.WorldXY, 1, Math.PI / 2), value => new GH_Arc(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.ArcId, () => { Arc current = arc.Getter(); return [new GH_Plane(current.Plane), new GH_Number(current.Radius), new GH_Interval(current.AngleDomain)]; });
                    return ParamFactory.CreateArc(arc, widget); }
            case ControlKind.Rectangle: {
                    Binding<Rectangle3d> rectangle = CreateAccessor(widget, new Rectangle3d(Plane.WorldXY, 1, 1), value => new GH_Rectangle(value));
                    // The fourth template item is always the number 0.
                    template = ComponentTemplate.ForItems(ComponentTemplate.RectangleId, () => { Rectangle3d current = rectangle.Getter(); return [new GH_Plane(current.Plane), new GH_Interval(current.X), new GH_Interval(current.Y), new GH_Number(0)]; });
                    return DataEditorSettings.RectangleModeSetting() != QuickParam.RectangleMode.ReadOnly ? ParamFactory.CreateRectangle(rectangle, DataEditorSettings.RectangleModeSetting()) : CreateTextControl(widget, true); }
            case ControlKind.Box: {
                    Binding<Box> box = CreateAccessor(widget, new Box(Plane.WorldXY, new Interval(0, 1), new Interval(0, 1), new Interval(0, 1)), value => new GH_Box(value));
                    template = ComponentTemplate.ForItems(ComponentTemplate.DomainBoxId, () => { Box current = box.Getter(); return [new GH_Plane(current.Plane), new GH_Interval(current.X), new GH_Interval(current.Y), new GH_Interval(current.Z)]; });
                    return DataEditorSettings.BoxModeSetting() != QuickParam.BoxMode.ReadOnly ? ParamFactory.CreateBox(box, DataEditorSettings.BoxModeSetting()) : CreateTextControl(widget, true); }
            // General and any unlisted kind edit as text. It is read-only only when TextMode is
            // ReadOnly and the parameter is not a script parameter, so script parameters stay
            // editable.
            default: return CreateTextControl(widget, DataEditorSettings.TextModeSetting() == QuickParam.TextMode.ReadOnly && !widget.IsScript);
        }
    }

    /// <summary>
    /// The getter converts the widget's current goo to T or returns fallback. The setter wraps the
    /// new value with toGoo and writes it through the widget.
    /// </summary>
    internal static Binding<T> CreateAccessor<T>(ParamWidget widget, T fallback, Func<T, IGH_Goo> toGoo) {
        return new(() => ConvertValue(widget.Value, fallback), value => widget.SetValue(toGoo(value)), widget);
    }

    /// <summary>
    /// Tries the goo's ScriptVariable result first and then CastTo. If ScriptVariable yields an int
    /// but T is double, the is-check fails and CastTo is tried. A null goo, a failed cast or any
    /// exception returns fallback.
    /// </summary>
    private static T ConvertValue<T>(IGH_Goo goo, T fallback) {
        if (goo == null) { return fallback; }
        try {
            object scriptValue = goo.ScriptVariable();
            if (scriptValue is T direct) { return direct; }
            if (goo.CastTo(out T cast)) { return cast; }
        }
        catch (Exception) { }
        return fallback;
    }

    /// <summary>
    /// Shows the current goo's ToString, or empty text. On commit, empty text clears the value, and
    /// other text is parsed by a fresh goo of the adapter's element type. Interface and abstract
    /// element types cannot be created, so their text is stored as GH_String. When CastFrom fails,
    /// a message goes to the Rhino command line and the value is left unchanged.
    /// </summary>
    internal static Element CreateTextControl(ParamWidget widget, bool readOnly = false) {
        return new EditableText(new Binding<string>(() => widget.Value?.ToString() ?? string.Empty, text => {
            if (string.IsNullOrEmpty(text)) { widget.SetValue(null); return; }
            Type elementType = widget.Adapter.ElementType;
            if (elementType.IsInterface || elementType.IsAbstract) { widget.SetValue(new GH_String(text)); return; }
            // Relies on the element type having a public parameterless constructor.
            IGH_Goo goo = (IGH_Goo)Activator.CreateInstance(elementType);
            if (goo.CastFrom(text)) { widget.SetValue(goo); return; }
            RhinoApp.WriteLine(StringTable.GetString343() + text + StringTable.GetString344() + goo.TypeName + StringTable.GetString36());
        }, widget), readOnly, null);
    }
}
