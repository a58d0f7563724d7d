// Stand-in for the Grasshopper host: the Boolean Toggle, Value List and Colour Swatch, and the components that construct dates, domains, points, vectors, complex numbers, lines, planes, circles, arcs, rectangles and boxes from their parts.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel.Attributes;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Types;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Special
{
    /// <summary>A switch that holds one boolean; a click on its value flips it.</summary>
    public class GH_BooleanToggle : GH_Param<GH_Boolean>
    {
        public GH_BooleanToggle() : base("Boolean Toggle", "Toggle", "Boolean (true/false) toggle", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("9c5030ce-cb74-4c0c-9e3d-6022b0d09323");

        public bool Value { get; set; }

        public override void CreateAttributes() => m_attributes = new GH_BooleanToggleAttributes(this);

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Boolean(Value));

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetBoolean("ToggleValue", Value);
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("ToggleValue")) Value = reader.GetBoolean("ToggleValue");
            return true;
        }
    }

    /// <summary>One entry of a value list: the name shown and the expression that gives its value.</summary>
    public class GH_ValueListItem
    {
        public GH_ValueListItem(string name, string expression) { Name = name; Expression = expression; }

        public string Name { get; set; }
        public string Expression { get; set; }
        public bool Selected { get; set; }

        /// <summary>The value of the expression: a quoted text, true/false, a number, or else the expression as text.</summary>
        public IGH_Goo Value
        {
            get
            {
                string text = (Expression ?? "").Trim();
                if (text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"') return new GH_String(text.Substring(1, text.Length - 2));
                if (bool.TryParse(text, out bool flag)) return new GH_Boolean(flag);
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)) return new GH_Number(number);
                // Any other text, such as an arithmetic expression, is returned as plain text in
                // this stub, while Grasshopper evaluates the expression, so "2*3" gives the number
                // 6.
                return new GH_String(text);
            }
        }
    }

    /// <summary>A list of named values of which one is selected; outputs the selected value. The object menu picks the item.</summary>
    public class GH_ValueList : GH_Param<IGH_Goo>
    {
        public GH_ValueList() : base("Value List", "List", "Provides a list of preset values to choose from", "Params", "Input", GH_ParamAccess.item)
        {
            ListItems.Add(new GH_ValueListItem("One", "1"));
            ListItems.Add(new GH_ValueListItem("Two", "2"));
            ListItems.Add(new GH_ValueListItem("Three", "3"));
            ListItems.Add(new GH_ValueListItem("Four", "4"));
            SelectItem(0);
        }

        public override Guid ComponentGuid => new Guid("544b1ebe-fe04-4c71-b7d6-766d2361afd9");

        public List<GH_ValueListItem> ListItems { get; } = new List<GH_ValueListItem>();

        public GH_ValueListItem FirstSelectedItem => ListItems.FirstOrDefault(item => item.Selected);

        /// <summary>Selects the item at <paramref name="index"/> and no other.</summary>
        public void SelectItem(int index)
        {
            for (int i = 0; i < ListItems.Count; i++) ListItems[i].Selected = i == index;
        }

        protected override IGH_Goo InstantiateT() => new GH_ObjectWrapper();

        public override void CreateAttributes() => m_attributes = new GH_ValueListAttributes(this);

        protected override void CollectVolatileData_Custom()
        {
            var selected = FirstSelectedItem;
            if (selected != null) m_data.Append(selected.Value);
        }

        public override void AppendAdditionalMenuItems(ToolStripDropDown menu)
        {
            for (int i = 0; i < ListItems.Count; i++)
            {
                int index = i;
                Menu_AppendItem(menu, ListItems[i].Name, (s, e) =>
                {
                    RecordUndoEvent("Select");
                    SelectItem(index);
                    ExpireSolution(true);
                }, true, ListItems[i].Selected);
            }
        }

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("ListCount", ListItems.Count);
            for (int i = 0; i < ListItems.Count; i++)
            {
                var chunk = writer.CreateChunk("ListItem", i);
                chunk.SetString("Name", ListItems[i].Name);
                chunk.SetString("Expression", ListItems[i].Expression);
                chunk.SetBoolean("Selected", ListItems[i].Selected);
            }
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (!reader.ItemExists("ListCount")) return true;
            ListItems.Clear();
            for (int i = 0; i < reader.GetInt32("ListCount"); i++)
            {
                var chunk = reader.FindChunk("ListItem", i);
                ListItems.Add(new GH_ValueListItem(chunk.GetString("Name"), chunk.GetString("Expression")) { Selected = chunk.GetBoolean("Selected") });
            }
            return true;
        }
    }

    /// <summary>Holds one colour and outputs it.</summary>
    public class GH_ColourSwatch : GH_Param<GH_Colour>
    {
        public GH_ColourSwatch() : base("Colour Swatch", "Swatch", "Colour (palette) swatch", "Params", "Input", GH_ParamAccess.item) { }

        public override Guid ComponentGuid => new Guid("1fedaa08-5d8c-42ee-84fe-a7449cc18586");

        public Color SwatchColour { get; set; } = Color.Black;

        public override void CreateAttributes() => m_attributes = new GH_ColourSwatchAttributes(this);

        protected override void CollectVolatileData_Custom() => m_data.Append(new GH_Colour(SwatchColour));

        public override bool Write(GH_IWriter writer)
        {
            base.Write(writer);
            writer.SetInt32("SwatchColour", SwatchColour.ToArgb());
            return true;
        }

        public override bool Read(GH_IReader reader)
        {
            base.Read(reader);
            if (reader.ItemExists("SwatchColour")) SwatchColour = Color.FromArgb(reader.GetInt32("SwatchColour"));
            return true;
        }
    }

    /// <summary>The toggle on the canvas: its nickname, then its value in a box; a left click on the box flips the value.</summary>
    public class GH_BooleanToggleAttributes : GH_Attributes<GH_BooleanToggle>
    {
        private RectangleF m_button;

        public GH_BooleanToggleAttributes(GH_BooleanToggle owner) : base(owner) { }

        public override bool HasInputGrip => false;

        protected override void Layout()
        {
            float name = TextWidth(Owner.NickName) + 8;
            Bounds = new RectangleF(Pivot.X, Pivot.Y, name + 50, ParamHeight);
            m_button = RectangleF.FromLTRB(Bounds.Left + name, Bounds.Top + 2, Bounds.Right - 6, Bounds.Bottom - 2);
        }

        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            RenderCapsule(graphics, Bounds, null, Owner);
            DrawText(graphics, Owner.NickName, RectangleF.FromLTRB(Bounds.Left + 2, Bounds.Top, m_button.Left, Bounds.Bottom), StringAlignment.Near);
            graphics.FillRectangle(Owner.Value ? Brushes.White : Brushes.Gainsboro, m_button);
            graphics.DrawRectangle(Pens.DimGray, m_button.X, m_button.Y, m_button.Width, m_button.Height);
            DrawText(graphics, Owner.Value ? "True" : "False", m_button, StringAlignment.Center);
            RenderGrip(graphics, OutputGrip);
        }

        public override GH_ObjectResponse RespondToMouseDown(GH_Canvas sender, GH_CanvasMouseEvent e)
        {
            if (e.Button != MouseButtons.Left || !m_button.Contains(e.CanvasLocation)) return GH_ObjectResponse.Ignore;
            Owner.RecordUndoEvent("Toggle");
            Owner.Value = !Owner.Value;
            Owner.ExpireSolution(true);
            return GH_ObjectResponse.Handled;
        }
    }

    /// <summary>The value list on the canvas: its nickname and the name of the selected item.</summary>
    public class GH_ValueListAttributes : GH_Attributes<GH_ValueList>
    {
        public GH_ValueListAttributes(GH_ValueList owner) : base(owner) { }

        public override bool HasInputGrip => false;

        private float NameWidth => TextWidth(Owner.NickName) + 8;

        protected override void Layout()
        {
            float items = Owner.ListItems.Select(item => TextWidth(item.Name)).DefaultIfEmpty(0).Max() + 12;
            Bounds = new RectangleF(Pivot.X, Pivot.Y, NameWidth + Math.Max(40, items), ParamHeight);
        }

        /// <summary>
        /// This stub draws no drop-down arrow and handles no mouse input, so the item can only be
        /// picked from the object menu; Grasshopper's value list opens its items from an arrow on
        /// the canvas.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            RenderCapsule(graphics, Bounds, null, Owner);
            DrawText(graphics, Owner.NickName, new RectangleF(Bounds.Left + 2, Bounds.Top, NameWidth, Bounds.Height), StringAlignment.Near);
            DrawText(graphics, Owner.FirstSelectedItem?.Name ?? "", RectangleF.FromLTRB(Bounds.Left + NameWidth, Bounds.Top, Bounds.Right - 6, Bounds.Bottom), StringAlignment.Near);
            RenderGrip(graphics, OutputGrip);
        }
    }

    /// <summary>The swatch on the canvas: a box filled with its colour.</summary>
    public class GH_ColourSwatchAttributes : GH_Attributes<GH_ColourSwatch>
    {
        public GH_ColourSwatchAttributes(GH_ColourSwatch owner) : base(owner) { }

        public override bool HasInputGrip => false;

        protected override void Layout() => Bounds = new RectangleF(Pivot.X, Pivot.Y, 60, ParamHeight);

        /// <summary>
        /// The colour is drawn, but this stub handles no mouse input, while in Grasshopper a click
        /// on the swatch opens a colour picker.
        /// </summary>
        protected override void Render(GH_Canvas canvas, Graphics graphics, GH_CanvasChannel channel)
        {
            if (channel != GH_CanvasChannel.Objects) return;
            RenderCapsule(graphics, Bounds, null, Owner, Owner.SwatchColour);
            RenderGrip(graphics, OutputGrip);
        }
    }
}

namespace Grasshopper.Kernel.Components
{
    /// <summary>Inputs with a default value each, as the construct components have them.</summary>
    internal static class ConstructInputs
    {
        internal static P With<P, T>(P param, string name, string nickname, string description, T @default)
            where P : GH_PersistentParam<T> where T : class, IGH_Goo
        {
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            param.PersistentData.Append(@default);
            return param;
        }

        internal static P Output<P>(P param, string name, string nickname, string description) where P : IGH_Param
        {
            param.Name = name;
            param.NickName = nickname;
            param.Description = description;
            return param;
        }
    }

    /// <summary>Construct Date: a time from year, month, day, hour, minute and second.</summary>
    public class Component_ConstructDate : GH_Component
    {
        public Component_ConstructDate() : base("Construct Date", "Date", "Construct a date and time instance", "Maths", "Time") { }

        public override Guid ComponentGuid => new Guid("cfa9ac0b-93a0-4164-99f1-b507873ced13");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Integer(), "Year", "Y", "Year number", new GH_Integer(2000)));
            pManager.AddParameter(ConstructInputs.With(new Param_Integer(), "Month", "M", "Month number (1 to 12)", new GH_Integer(1)));
            pManager.AddParameter(ConstructInputs.With(new Param_Integer(), "Day", "D", "Day of the month (1 to 31)", new GH_Integer(1)));
            pManager.AddParameter(ConstructInputs.With(new Param_Integer(), "Hour", "h", "Hour of the day (0 to 23)", new GH_Integer(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Integer(), "Minute", "m", "Minute of the hour (0 to 59)", new GH_Integer(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Integer(), "Second", "s", "Second of the minute (0 to 59)", new GH_Integer(0)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Time(), "Date", "D", "Date and time"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            int year = 0, month = 0, day = 0, hour = 0, minute = 0, second = 0;
            if (!DA.GetData(0, ref year) || !DA.GetData(1, ref month) || !DA.GetData(2, ref day) || !DA.GetData(3, ref hour) || !DA.GetData(4, ref minute) || !DA.GetData(5, ref second)) return;
            try
            {
                DA.SetData(0, new GH_Time(new DateTime(year, month, day, hour, minute, second)));
            }
            catch (ArgumentOutOfRangeException)
            {
                AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid date or time");
            }
        }
    }

    /// <summary>Construct Domain: the domain from A to B.</summary>
    public class Component_ConstructDomain : GH_Component
    {
        public Component_ConstructDomain() : base("Construct Domain", "Dom", "Create a numeric domain from two numeric extremes", "Maths", "Domain") { }

        public override Guid ComponentGuid => new Guid("6cc63fbb-e52c-4a2f-b17a-14a84733ab44");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Domain start", "A", "Start value of numeric domain", new GH_Number(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Domain end", "B", "End value of numeric domain", new GH_Number(1)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Interval(), "Domain", "I", "Numeric domain between {A} and {B}"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double a = 0, b = 0;
            if (!DA.GetData(0, ref a) || !DA.GetData(1, ref b)) return;
            DA.SetData(0, new GH_Interval(new Interval(a, b)));
        }
    }

    /// <summary>Construct Point: the point {X, Y, Z}.</summary>
    public class Component_ConstructPoint : GH_Component
    {
        public Component_ConstructPoint() : base("Construct Point", "Pt", "Construct a point from {xyz} coordinates", "Vector", "Point") { }

        public override Guid ComponentGuid => new Guid("596af985-7e92-472f-9177-c74619c3c5ee");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "X coordinate", "X", "{x} coordinate", new GH_Number(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Y coordinate", "Y", "{y} coordinate", new GH_Number(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Z coordinate", "Z", "{z} coordinate", new GH_Number(0)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Point(), "Point", "Pt", "Point coordinate"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double x = 0, y = 0, z = 0;
            if (!DA.GetData(0, ref x) || !DA.GetData(1, ref y) || !DA.GetData(2, ref z)) return;
            DA.SetData(0, new GH_Point(new Point3d(x, y, z)));
        }
    }

    /// <summary>Vector XYZ: the vector {X, Y, Z} and its length.</summary>
    public class Component_VectorXYZ : GH_Component
    {
        public Component_VectorXYZ() : base("Vector XYZ", "Vec", "Create a vector from {xyz} components", "Vector", "Vector") { }

        public override Guid ComponentGuid => new Guid("cc550499-560f-45f3-bbff-e0ec7a40522f");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "X component", "X", "Vector {x} component", new GH_Number(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Y component", "Y", "Vector {y} component", new GH_Number(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Z component", "Z", "Vector {z} component", new GH_Number(0)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.Output(new Param_Vector(), "Vector", "V", "Vector construct"));
            pManager.AddParameter(ConstructInputs.Output(new Param_Number(), "Length", "L", "Vector length"));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double x = 0, y = 0, z = 0;
            if (!DA.GetData(0, ref x) || !DA.GetData(1, ref y) || !DA.GetData(2, ref z)) return;
            var vector = new Vector3d(x, y, z);
            DA.SetData(0, new GH_Vector(vector));
            DA.SetData(1, new GH_Number(vector.Length));
        }
    }

    /// <summary>Create Complex: the complex number R + I·i.</summary>
    public class Component_CreateComplex : GH_Component
    {
        public Component_CreateComplex() : base("Create Complex", "Complex", "Create a complex number from a Real and an Imaginary component", "Maths", "Complex") { }

        public override Guid ComponentGuid => new Guid("526f3352-8f0d-43d5-a501-75889a883302");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Real", "R", "Real component", new GH_Number(0)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Imaginary", "I", "Imaginary component", new GH_Number(0)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Complex(), "Complex", "C", "Complex number"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            double real = 0, imaginary = 0;
            if (!DA.GetData(0, ref real) || !DA.GetData(1, ref imaginary)) return;
            DA.SetData(0, new GH_ComplexNumber(new Complex(real, imaginary)));
        }
    }

    /// <summary>Construct Domain²: the two-dimensional domain from a U and a V domain.</summary>
    public class Component_ConstructDomain2 : GH_Component
    {
        public Component_ConstructDomain2() : base("Construct Domain²", "Dom²", "Create a two-dimensional domain from two simple domains", "Maths", "Domain") { }

        public override Guid ComponentGuid => new Guid("11a57667-9161-4855-a812-f174ab590eed");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "Domain U", "U", "Domain in {u} direction", new GH_Interval(new Interval(0, 1))));
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "Domain V", "V", "Domain in {v} direction", new GH_Interval(new Interval(0, 1))));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Interval2D(), "2D Domain", "I²", "Two dimensional numeric domain of {u} and {v}"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Interval u = default, v = default;
            if (!DA.GetData(0, ref u) || !DA.GetData(1, ref v)) return;
            DA.SetData(0, new GH_Interval2D(new UVInterval(u, v)));
        }
    }

    /// <summary>Line SDL: the line from a start point along a direction, of a length.</summary>
    public class Component_LineSDL : GH_Component
    {
        public Component_LineSDL() : base("Line SDL", "Line", "Create a line segment defined by start point, tangent and length", "Curve", "Primitive") { }

        public override Guid ComponentGuid => new Guid("81d40fee-204b-4cbe-835e-051be18b575f");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Point(), "Start", "S", "Line start", new GH_Point(Point3d.Origin)));
            pManager.AddParameter(ConstructInputs.With(new Param_Vector(), "Direction", "D", "Line tangent (direction)", new GH_Vector(new Vector3d(0, 0, 1))));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Length", "L", "Line length", new GH_Number(1)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Line(), "Line", "L", "Line segment"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d start = default;
            Vector3d direction = default;
            double length = 0;
            if (!DA.GetData(0, ref start) || !DA.GetData(1, ref direction) || !DA.GetData(2, ref length)) return;
            if (direction.Length < 1e-12) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Direction is a zero vector"); return; }
            DA.SetData(0, new GH_Line(new Line(start, direction, length)));
        }
    }

    /// <summary>Construct Plane: the plane through an origin with an x axis, its y axis towards a second direction.</summary>
    public class Component_ConstructPlane : GH_Component
    {
        public Component_ConstructPlane() : base("Construct Plane", "Pl", "Construct a plane from an origin point and {x}, {y} axes", "Vector", "Plane") { }

        public override Guid ComponentGuid => new Guid("1faa92c3-a46d-43e2-be3d-6e5dbae68e85");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Point(), "Origin", "O", "Origin of plane", new GH_Point(Point3d.Origin)));
            pManager.AddParameter(ConstructInputs.With(new Param_Vector(), "X-Axis", "X", "X-Axis direction of plane", new GH_Vector(new Vector3d(1, 0, 0))));
            pManager.AddParameter(ConstructInputs.With(new Param_Vector(), "Y-Axis", "Y", "Y-Axis direction of plane", new GH_Vector(new Vector3d(0, 1, 0))));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Plane(), "Plane", "Pl", "Constructed plane"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Point3d origin = default;
            Vector3d x = default, y = default;
            if (!DA.GetData(0, ref origin) || !DA.GetData(1, ref x) || !DA.GetData(2, ref y)) return;
            var plane = new Plane(origin, x, y);
            if (!plane.IsValid) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "The axes do not define a plane"); return; }
            DA.SetData(0, new GH_Plane(plane));
        }
    }

    /// <summary>Circle: the circle in a plane, about its origin, of a radius.</summary>
    public class Component_Circle : GH_Component
    {
        public Component_Circle() : base("Circle", "Cir", "Create a circle defined by base plane and radius", "Curve", "Primitive") { }

        public override Guid ComponentGuid => new Guid("a931750f-9cbd-4df8-a6a2-bea5c56ef260");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Plane(), "Plane", "P", "Base plane of circle", new GH_Plane(Plane.WorldXY)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Radius", "R", "Radius of circle", new GH_Number(1)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Circle(), "Circle", "C", "Resulting circle"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = default;
            double radius = 0;
            if (!DA.GetData(0, ref plane) || !DA.GetData(1, ref radius)) return;
            var circle = new Circle(plane, radius);
            if (!circle.IsValid) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid circle"); return; }
            DA.SetData(0, new GH_Circle(circle));
        }
    }

    /// <summary>Arc: the arc in a plane, about its origin, of a radius, over an angle domain (radians); and its length.</summary>
    public class Component_Arc : GH_Component
    {
        public Component_Arc() : base("Arc", "Arc", "Create an arc defined by base plane, radius and angle domain", "Curve", "Primitive") { }

        public override Guid ComponentGuid => new Guid("ad96e765-145f-4e67-aefe-543472ba0388");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Plane(), "Plane", "P", "Base plane of arc", new GH_Plane(Plane.WorldXY)));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Radius", "R", "Radius of arc", new GH_Number(1)));
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "Angle", "A", "Angle domain in radians", new GH_Interval(new Interval(0, Math.PI / 2))));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.Output(new Param_Arc(), "Arc", "A", "Resulting arc"));
            pManager.AddParameter(ConstructInputs.Output(new Param_Number(), "Length", "L", "Arc length"));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = default;
            double radius = 0;
            Interval angle = default;
            if (!DA.GetData(0, ref plane) || !DA.GetData(1, ref radius) || !DA.GetData(2, ref angle)) return;
            var arc = new Arc(new Circle(plane, radius), angle);
            if (!arc.IsValid) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Invalid arc"); return; }
            DA.SetData(0, new GH_Arc(arc));
            DA.SetData(1, new GH_Number(radius * (angle.T1 - angle.T0)));
        }
    }

    /// <summary>
    /// Rectangle: the rectangle in a plane over an X and a Y domain, and its length. This stand-in does not round the
    /// corners: a radius only shortens the length by what rounding would cut off.
    /// </summary>
    public class Component_Rectangle : GH_Component
    {
        public Component_Rectangle() : base("Rectangle", "Rec", "Create a rectangle on a plane", "Curve", "Primitive") { }

        public override Guid ComponentGuid => new Guid("f1a12f5e-407c-445e-8651-f459a560c4b2");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Plane(), "Plane", "P", "Rectangle base plane", new GH_Plane(Plane.WorldXY)));
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "X Size", "X", "Dimensions of rectangle in plane X direction", new GH_Interval(new Interval(0, 1))));
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "Y Size", "Y", "Dimensions of rectangle in plane Y direction", new GH_Interval(new Interval(0, 1))));
            pManager.AddParameter(ConstructInputs.With(new Param_Number(), "Radius", "R", "Rectangle corner fillet radius", new GH_Number(0)));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.Output(new Param_Rectangle(), "Rectangle", "R", "Rectangle"));
            pManager.AddParameter(ConstructInputs.Output(new Param_Number(), "Length", "L", "Length of rectangle curve"));
        }

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = default;
            Interval x = default, y = default;
            double radius = 0;
            if (!DA.GetData(0, ref plane) || !DA.GetData(1, ref x) || !DA.GetData(2, ref y) || !DA.GetData(3, ref radius)) return;
            var rectangle = new Rectangle3d(plane, x, y);
            double corner = Math.Max(0, Math.Min(radius, Math.Min(rectangle.Width, rectangle.Height) / 2));
            DA.SetData(0, new GH_Rectangle(rectangle));
            DA.SetData(1, new GH_Number(2 * (rectangle.Width + rectangle.Height) - (8 - 2 * Math.PI) * corner));
        }
    }

    /// <summary>Domain Box: the box in a base plane over X, Y and Z domains.</summary>
    public class Component_DomainBox : GH_Component
    {
        public Component_DomainBox() : base("Domain Box", "Box", "Create a box defined by a base plane and size domains", "Surface", "Primitive") { }

        public override Guid ComponentGuid => new Guid("344373d5-6a0e-484b-93d9-ee87a745333e");

        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddParameter(ConstructInputs.With(new Param_Plane(), "Base", "B", "Base plane", new GH_Plane(Plane.WorldXY)));
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "X", "X", "Domain in {x} direction", new GH_Interval(new Interval(0, 1))));
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "Y", "Y", "Domain in {y} direction", new GH_Interval(new Interval(0, 1))));
            pManager.AddParameter(ConstructInputs.With(new Param_Interval(), "Z", "Z", "Domain in {z} direction", new GH_Interval(new Interval(0, 1))));
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager) =>
            pManager.AddParameter(ConstructInputs.Output(new Param_Box(), "Box", "B", "Resulting box"));

        protected override void SolveInstance(IGH_DataAccess DA)
        {
            Plane plane = default;
            Interval x = default, y = default, z = default;
            if (!DA.GetData(0, ref plane) || !DA.GetData(1, ref x) || !DA.GetData(2, ref y) || !DA.GetData(3, ref z)) return;
            DA.SetData(0, new GH_Box(new Box { Plane = plane, X = x, Y = y, Z = z }));
        }
    }
}
