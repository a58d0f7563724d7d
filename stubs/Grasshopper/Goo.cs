// Stand-in for the Grasshopper host: the goo and parameters for times, domains, complex numbers, lines, circles, arcs, rectangles and materials.
using System;
using System.Globalization;
using Grasshopper.Kernel.Types;
using Rhino.Display;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    /// <summary>A complex number: <see cref="Real"/> + <see cref="Imaginary"/>·i.</summary>
    public struct Complex
    {
        public Complex(double real, double imaginary) { Real = real; Imaginary = imaginary; }

        public double Real { get; set; }
        public double Imaginary { get; set; }

        /// <summary>"a+bi" or "a-bi", without spaces, so that the sign stays with the number.</summary>
        public override string ToString() =>
            Real.ToString("R", CultureInfo.InvariantCulture) + (Imaginary < 0 || double.IsNaN(Imaginary) ? "" : "+") + Imaginary.ToString("R", CultureInfo.InvariantCulture) + "i";
    }

    public class GH_Time : GH_Goo<DateTime>
    {
        internal const string TextFormat = "yyyy/MM/dd HH:mm:ss";

        public GH_Time() { }
        public GH_Time(DateTime value) : base(value) { }

        protected override bool Parse(string text) =>
            DateTime.TryParseExact(text.Trim(), TextFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out Value)
            || DateTime.TryParse(text.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out Value);

        public override string ToString() => Value.ToString(TextFormat, CultureInfo.InvariantCulture);
    }

    /// <summary>A domain; a number n is read as the domain 0 To n.</summary>
    public class GH_Interval : GH_Goo<Interval>
    {
        public GH_Interval() { }
        public GH_Interval(Interval value) : base(value) { }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_Number number: Value = new Interval(0, number.Value); return true;
                case GH_Integer integer: Value = new Interval(0, integer.Value); return true;
                case double d: Value = new Interval(0, d); return true;
                case int i: Value = new Interval(0, i); return true;
            }
            return base.CastFrom(source);
        }

        /// <summary>Reads "a To b", or a single number n as 0 To n.</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            if (n.Length == 2) { Value = new Interval(n[0], n[1]); return true; }
            if (n.Length == 1) { Value = new Interval(0, n[0]); return true; }
            return false;
        }

        public override string ToString() => Value.ToString();
    }

    /// <summary>A two-dimensional domain; one domain is read as that domain in both directions.</summary>
    public class GH_Interval2D : GH_Goo<UVInterval>
    {
        public GH_Interval2D() { }
        public GH_Interval2D(UVInterval value) : base(value) { }

        public override bool CastFrom(object source)
        {
            if (source is GH_Interval interval) { Value = new UVInterval(interval.Value, interval.Value); return true; }
            return base.CastFrom(source);
        }

        /// <summary>Reads "U{u0 To u1} V{v0 To v1}".</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            if (n.Length != 4) return false;
            Value = new UVInterval(new Interval(n[0], n[1]), new Interval(n[2], n[3]));
            return true;
        }

        public override string ToString() => Value.ToString();
    }

    /// <summary>A complex number; a plain number is its real part.</summary>
    public class GH_ComplexNumber : GH_Goo<Complex>
    {
        public GH_ComplexNumber() { }
        public GH_ComplexNumber(Complex value) : base(value) { }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_Number number: Value = new Complex(number.Value, 0); return true;
                case GH_Integer integer: Value = new Complex(integer.Value, 0); return true;
                case double d: Value = new Complex(d, 0); return true;
            }
            return base.CastFrom(source);
        }

        /// <summary>Reads "a+bi", "a-bi", "a" or "bi".</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            bool imaginary = text.Trim().EndsWith("i", StringComparison.OrdinalIgnoreCase);
            if (n.Length == 2 && imaginary) { Value = new Complex(n[0], n[1]); return true; }
            if (n.Length == 1) { Value = imaginary ? new Complex(0, n[0]) : new Complex(n[0], 0); return true; }
            return false;
        }

        public override string ToString() => Value.ToString();
    }

    public class GH_Line : GH_Goo<Line>, IGH_GeometricGoo
    {
        public GH_Line() { }
        public GH_Line(Line value) : base(value) { }

        public override bool IsValid => Value.Length > 0;

        /// <summary>Reads "A{x, y, z} B{x, y, z}".</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            if (n.Length != 6) return false;
            Value = new Line(new Point3d(n[0], n[1], n[2]), new Point3d(n[3], n[4], n[5]));
            return true;
        }

        public override string ToString() => Value.ToString();
    }

    public class GH_Circle : GH_Goo<Circle>, IGH_GeometricGoo
    {
        public GH_Circle() { }
        public GH_Circle(Circle value) : base(value) { }

        public override bool IsValid => Value.IsValid;

        /// <summary>Reads a plane and a radius ("O{..} X{..} Y{..} R r"), a centre and a radius (world XY), or a radius alone.</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            var plane = Plane.WorldXY;
            switch (n.Length)
            {
                case 10: Value = new Circle(GooPlanes.Read(n, 0), n[9]); return true;
                case 4: plane.Origin = new Point3d(n[0], n[1], n[2]); Value = new Circle(plane, n[3]); return true;
                case 1: Value = new Circle(plane, n[0]); return true;
            }
            return false;
        }

        public override string ToString() => Value.ToString();
    }

    public class GH_Arc : GH_Goo<Arc>, IGH_GeometricGoo
    {
        public GH_Arc() { }
        public GH_Arc(Arc value) : base(value) { }

        public override bool IsValid => Value.IsValid;

        /// <summary>Reads "O{..} X{..} Y{..} R r A{a0 To a1}".</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            if (n.Length != 12) return false;
            Value = new Arc(new Circle(GooPlanes.Read(n, 0), n[9]), new Interval(n[10], n[11]));
            return true;
        }

        public override string ToString() => Value.ToString();
    }

    public class GH_Rectangle : GH_Goo<Rectangle3d>, IGH_GeometricGoo
    {
        public GH_Rectangle() { }
        public GH_Rectangle(Rectangle3d value) : base(value) { }

        public override bool IsValid => Value.IsValid;

        /// <summary>Reads "O{..} X{..} Y{..} X{x0 To x1} Y{y0 To y1}", or a width and a height (world XY, corner at the origin).</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            switch (n.Length)
            {
                case 13: Value = new Rectangle3d(GooPlanes.Read(n, 0), new Interval(n[9], n[10]), new Interval(n[11], n[12])); return true;
                case 2: Value = new Rectangle3d(Plane.WorldXY, n[0], n[1]); return true;
            }
            return false;
        }

        public override string ToString() => Value.ToString();
    }

    /// <summary>A preview material; a colour is read as a material of that diffuse colour.</summary>
    public class GH_Material : GH_Goo<DisplayMaterial>
    {
        public GH_Material() { }
        public GH_Material(DisplayMaterial value) : base(value) { }

        public override bool IsValid => Value != null;

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_Material material: Value = material.Value == null ? null : new DisplayMaterial(material.Value); return true;
                case DisplayMaterial material: Value = new DisplayMaterial(material); return true;
                case GH_Colour colour: Value = new DisplayMaterial { Diffuse = colour.Value }; return true;
                case System.Drawing.Color colour: Value = new DisplayMaterial { Diffuse = colour }; return true;
            }
            return base.CastFrom(source);
        }

        /// <summary>Reads the diffuse colour in the text forms of <see cref="GH_Colour"/>.</summary>
        protected override bool Parse(string text)
        {
            var colour = new GH_Colour();
            if (!colour.CastFrom(text)) return false;
            Value = new DisplayMaterial { Diffuse = colour.Value };
            return true;
        }

        public override string ToString() => Value?.ToString() ?? "";
    }

    /// <summary>A transformation; this stand-in only tells it apart from other goo.</summary>
    public class GH_Transform : GH_Goo<Transform>
    {
        public GH_Transform() { }
        public GH_Transform(Transform value) : base(value) { }
    }

    /// <summary>A matrix (rows × columns); this stand-in only tells it apart from other goo.</summary>
    public class GH_Matrix : GH_Goo<double[,]>
    {
        /// <summary>
        /// This stub holds a double[,]; Grasshopper's GH_Matrix holds a Rhino.Geometry.Matrix.
        /// </summary>
        public GH_Matrix() { }
        public GH_Matrix(double[,] value) : base(value) { }
    }

    internal static class GooPlanes
    {
        /// <summary>The plane written as origin, x axis and y direction at <paramref name="start"/>.</summary>
        internal static Plane Read(double[] n, int start) =>
            new Plane(new Point3d(n[start], n[start + 1], n[start + 2]), new Vector3d(n[start + 3], n[start + 4], n[start + 5]), new Vector3d(n[start + 6], n[start + 7], n[start + 8]));
    }
}

namespace Grasshopper.Kernel.Parameters
{
    public class Param_Time : GH_PersistentParam<GH_Time>
    {
        public Param_Time() : base("Time", "Time", "Contains a collection of times", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("5697c7b1-925c-47d7-ac34-643be4680b27");
    }

    public class Param_Interval : GH_PersistentParam<GH_Interval>
    {
        public Param_Interval() : base("Domain", "Dom", "Contains a collection of one-dimensional domains", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("d18d6049-0eba-41d1-9c59-065adf1b70b2");
    }

    public class Param_Interval2D : GH_PersistentParam<GH_Interval2D>
    {
        public Param_Interval2D() : base("Domain²", "Dom²", "Contains a collection of two-dimensional domains", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("a69ce0bc-0b60-41da-886f-ccd7bfcf00bd");
    }

    public class Param_Complex : GH_PersistentParam<GH_ComplexNumber>
    {
        public Param_Complex() : base("Complex", "C", "Contains a collection of complex numbers", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("b55e726a-55bd-461f-9993-376e5d6f70c3");
    }

    public class Param_Line : GH_PersistentParam<GH_Line>
    {
        public Param_Line() : base("Line", "Ln", "Contains a collection of line segments", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("4eac4f73-ea30-432f-a985-7f8c5e69f464");
    }

    public class Param_Circle : GH_PersistentParam<GH_Circle>
    {
        public Param_Circle() : base("Circle", "Circle", "Contains a collection of circles", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("1c79e202-8148-4851-9043-37e8d2ad6d33");
    }

    public class Param_Arc : GH_PersistentParam<GH_Arc>
    {
        public Param_Arc() : base("Arc", "Arc", "Contains a collection of circular arcs", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("5061e156-cfc1-4188-97fc-caf3e2449966");
    }

    public class Param_Rectangle : GH_PersistentParam<GH_Rectangle>
    {
        public Param_Rectangle() : base("Rectangle", "Rec", "Contains a collection of rectangles", "Params", "Geometry") { }
        public override Guid ComponentGuid => new Guid("fb46ee75-a24f-4d52-8c04-077924dad815");
    }

    /// <summary>The material parameter.</summary>
    public class Param_OGLShader : GH_PersistentParam<GH_Material>
    {
        public Param_OGLShader() : base("Material", "Mat", "Contains a collection of preview materials", "Params", "Primitive") { }
        public override Guid ComponentGuid => new Guid("638f4693-14f3-4610-b379-fed1c5caa4ee");
    }
}
