// Stand-in for the Grasshopper host: goo (the values that flow along wires) and their conversions.
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Rhino.Geometry;

namespace Grasshopper.Kernel.Types
{
    public interface IGH_Goo
    {
        bool IsValid { get; }
        string TypeName { get; }
        bool CastFrom(object source);
        bool CastTo<Q>(out Q target);
        object ScriptVariable();
        IGH_Goo Duplicate();
    }

    public interface IGH_GeometricGoo : IGH_Goo
    {
        /// <summary>Whether the geometry stands for an object in the Rhino document; there is none in this stand-in.</summary>
        bool IsReferencedGeometry { get; }
    }

    public abstract class GH_Goo<T> : IGH_Goo
    {
        /// <summary>
        /// Value is a public field in this stub, unlike Grasshopper, where it is a virtual property
        /// over the protected field m_value that derived goo types can override.
        /// </summary>
        public T Value;

        protected GH_Goo() { }
        protected GH_Goo(T value) { Value = value; }

        /// <summary>
        /// IsValid is always true in this stub; in Grasshopper it is abstract, so each goo type
        /// decides for itself.
        /// </summary>
        public virtual bool IsValid => true;
        /// <summary>
        /// TypeName is derived here by cutting the first three characters off the class name, so
        /// GH_Number gives "Number". In Grasshopper it is abstract, and each goo type supplies its
        /// own name.
        /// </summary>
        public virtual string TypeName => GetType().Name.Substring(3);

        /// <summary>Takes the value of another goo, a raw value or the text form of one.</summary>
        public virtual bool CastFrom(object source)
        {
            if (source is GH_Goo<T> goo) { Value = goo.Value; return true; }
            if (source is T value) { Value = value; return true; }
            if (source is GH_String text) source = text.Value;
            return source is string s && Parse(s);
        }

        protected virtual bool Parse(string text) => false;

        public virtual bool CastTo<Q>(out Q target)
        {
            if (Value is Q value) { target = value; return true; }
            if (this is Q self) { target = self; return true; }
            target = default;
            return false;
        }

        public override string ToString() => Convert.ToString(Value, CultureInfo.InvariantCulture);

        /// <summary>The value as a script sees it.</summary>
        public virtual object ScriptVariable() => Value;

        /// <summary>A copy of this goo with the same value.</summary>
        public virtual IGH_Goo Duplicate()
        {
            // Duplicate is abstract in Grasshopper. Here it is built from the parameterless
            // constructor and CastFrom, and it hands back this same instance when that cast fails.
            var copy = (IGH_Goo)Activator.CreateInstance(GetType());
            return copy.CastFrom(this) ? copy : this;
        }

        public bool IsReferencedGeometry => false;

        internal static double[] Numbers(string text) =>
            Regex.Matches(text, @"[-+]?(\d+\.?\d*|\.\d+)([eE][-+]?\d+)?").Cast<Match>().Select(m => double.Parse(m.Value, CultureInfo.InvariantCulture)).ToArray();

        /// <summary>Reads "x, y, z" or "x, y" (z = 0), with or without braces.</summary>
        internal static bool Xyz(string text, out double x, out double y, out double z)
        {
            var n = Numbers(text);
            bool valid = n.Length == 3 || n.Length == 2;
            x = valid ? n[0] : 0; y = valid ? n[1] : 0; z = n.Length == 3 ? n[2] : 0;
            return valid;
        }

        internal static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);
    }

    public class GH_Number : GH_Goo<double>
    {
        public GH_Number() { }
        public GH_Number(double value) : base(value) { }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_Integer integer: Value = integer.Value; return true;
                case int i: Value = i; return true;
            }
            return base.CastFrom(source);
        }

        protected override bool Parse(string text) => double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out Value);
        public override string ToString() => Format(Value);
    }

    public class GH_Integer : GH_Goo<int>
    {
        public GH_Integer() { }
        public GH_Integer(int value) : base(value) { }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_Number number: Value = (int)Math.Round(number.Value); return true;
                case double d: Value = (int)Math.Round(d); return true;
            }
            return base.CastFrom(source);
        }

        protected override bool Parse(string text)
        {
            if (!double.TryParse(text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out double value)) return false;
            Value = (int)Math.Round(value);
            return true;
        }
    }

    public class GH_Boolean : GH_Goo<bool>
    {
        public GH_Boolean() { }
        public GH_Boolean(bool value) : base(value) { }

        public override bool CastFrom(object source)
        {
            switch (source)
            {
                case GH_Number number: Value = number.Value != 0; return true;
                case GH_Integer integer: Value = integer.Value != 0; return true;
            }
            return base.CastFrom(source);
        }

        protected override bool Parse(string text) => bool.TryParse(text.Trim(), out Value);
    }

    /// <summary>Wraps any value that has no goo of its own.</summary>
    public class GH_ObjectWrapper : GH_Goo<object>
    {
        public GH_ObjectWrapper() { }
        public GH_ObjectWrapper(object value) : base(value) { }

        public override bool CastFrom(object source)
        {
            Value = source is GH_ObjectWrapper wrapper ? wrapper.Value : source;
            return true;
        }
    }

    public class GH_String : GH_Goo<string>
    {
        public GH_String() { }
        public GH_String(string value) : base(value) { }

        public override bool CastFrom(object source)
        {
            if (source is IGH_Goo goo && !(source is GH_String)) { Value = goo.ToString(); return true; }
            return base.CastFrom(source);
        }

        public override string ToString() => Value;
    }

    public class GH_Point : GH_Goo<Point3d>, IGH_GeometricGoo
    {
        public GH_Point() { }
        public GH_Point(Point3d value) : base(value) { }

        public override bool CastFrom(object source)
        {
            if (source is GH_Vector vector) { Value = new Point3d(vector.Value); return true; }
            return base.CastFrom(source);
        }

        protected override bool Parse(string text)
        {
            if (!Xyz(text, out double x, out double y, out double z)) return false;
            Value = new Point3d(x, y, z);
            return true;
        }
    }

    public class GH_Vector : GH_Goo<Vector3d>
    {
        public GH_Vector() { }
        public GH_Vector(Vector3d value) : base(value) { }

        public override bool CastFrom(object source)
        {
            if (source is GH_Point point) { Value = new Vector3d(point.Value); return true; }
            return base.CastFrom(source);
        }

        protected override bool Parse(string text)
        {
            if (!Xyz(text, out double x, out double y, out double z)) return false;
            Value = new Vector3d(x, y, z);
            return true;
        }
    }

    public class GH_Colour : GH_Goo<Color>
    {
        public GH_Colour() { }
        public GH_Colour(Color value) : base(value) { }

        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            if (n.Length == 3) { Value = Color.FromArgb((int)n[0], (int)n[1], (int)n[2]); return true; }
            if (n.Length == 4) { Value = Color.FromArgb((int)n[0], (int)n[1], (int)n[2], (int)n[3]); return true; }
            var named = Color.FromName(text.Trim());
            if (!named.IsKnownColor) return false;
            Value = named;
            return true;
        }

        public override string ToString() => (Value.A == 255 ? "" : Value.A + ",") + Value.R + "," + Value.G + "," + Value.B;
    }

    public class GH_Plane : GH_Goo<Plane>
    {
        public GH_Plane() { }
        public GH_Plane(Plane value) : base(value) { }

        public override bool CastFrom(object source)
        {
            if (source is GH_Point point) { var plane = Plane.WorldXY; plane.Origin = point.Value; Value = plane; return true; }
            return base.CastFrom(source);
        }

        /// <summary>Reads "O{x,y,z} X{x,y,z} Y{x,y,z}" (origin, x axis, y direction) or a bare origin.</summary>
        protected override bool Parse(string text)
        {
            var n = Numbers(text);
            if (n.Length == 9) { Value = new Plane(new Point3d(n[0], n[1], n[2]), new Vector3d(n[3], n[4], n[5]), new Vector3d(n[6], n[7], n[8])); return true; }
            if (n.Length != 3) return false;
            var plane = Plane.WorldXY;
            plane.Origin = new Point3d(n[0], n[1], n[2]);
            Value = plane;
            return true;
        }

        public override string ToString() => Value.ToString();
    }

    public class GH_Box : GH_Goo<Box>, IGH_GeometricGoo
    {
        public GH_Box() { }
        public GH_Box(Box value) : base(value) { }
    }
}
