/*
 * Builds editor widgets for geometry values (numbers, points, vectors, intervals, planes, lines,
 * circles, arcs, rectangles, boxes and UV domains) on top of a two-way Binding. Each composite
 * editor splits its value into parts with binding.Map, giving a getter for one part and a setter
 * that rebuilds the whole value from the current value and the new part. Those part bindings go to
 * simpler editors, so most edits end in a numeric slider from CreateNumber. The line, circle, arc,
 * plane and UV-domain editors read their layout from DataEditorSettings each time they are built,
 * while the rectangle and box editors take their mode as an argument. Several setters return the
 * old value when the new one would be invalid.
 */
using System;
using System.Windows.Forms;
using App.Strings;
using CanvasControls;
using Grasshopper.Kernel.Types;
using QuickParam;
using Rhino.Geometry;

namespace App.Geometry.Params
{
    /// <summary>
    /// Stateless factory: each call builds a new widget tree, and only IsAltDown reads live input
    /// state, at the moment a setter runs.
    /// </summary>
    internal static class ParamFactory
    {


        #region Number

        /// <summary>
        /// 创建一个参数，使用滑块作为基本参数
        /// </summary>
        /// <param name="binding">绑定的数值</param>
        /// <param name="label">自定义名称</param>
        /// <param name="minValue">滑块的最小值</param>
        /// <returns></returns>
        public static Element CreateNumber(Binding<double> binding,
                                           string label = null,
                                           double minValue = double.NegativeInfinity)
        {
            // The boolean is false here and true in CreateInteger. minValue defaults to negative
            // infinity, so there is no lower bound unless a caller passes one, as the length,
            // radius and size editors below do with 0.
            return new NumericSliderWidget(binding, false, label, minValue);
        }


        /// <summary>
        /// 创建一个整数参数，使用滑块作为基本参数
        /// </summary>
        /// <param name="binding">绑定的数值</param>
        /// <param name="label">自定义名称</param>
        /// <returns></returns>
        public static Element CreateInteger(Binding<int> binding, string label = null)
        {
            // The getter widens the int to a double for the slider. The setter ignores the old
            // value and rounds with Math.Round, which uses banker's rounding by default: 2.5
            // becomes 2 and 3.5 becomes 4.
            var number = binding.Map<double>(value => value, (value, newValue) => (int)Math.Round(newValue));
            return new NumericSliderWidget(number, true, label, double.NegativeInfinity);
        }



        #endregion


        #region Point



        /// <summary>
        /// 创建一个点参数，使用X,Y,Z坐标点作为基本参数
        /// </summary>
        /// <param name="binding">绑定的点</param>
        /// <returns></returns>
        public static Element CreatePoints(Binding<Point3d> binding)
        {
            // Each slider edits one coordinate, and its setter copies the other two from the
            // current point. For example, point (1,2,3) with X set to 5 becomes (5,2,3).
            return new RowLayout(new Element[]
            {
                CreateNumber(binding.Map<double>(point => point.X, (point, x) => new Point3d(x, point.Y, point.Z)), StringTable.GetString219()),
                CreateNumber(binding.Map<double>(point => point.Y, (point, y) => new Point3d(point.X, y, point.Z)), StringTable.GetString220()),
                CreateNumber(binding.Map<double>(point => point.Z, (point, z) => new Point3d(point.X, point.Y, z)), StringTable.GetString221())
            });
        }


        #endregion


        #region Vector


        /// <summary>
        /// 创建一个矢量参数，使用X,Y,Z坐标点作为基本参数
        /// </summary>
        /// <param name="binding">绑定的矢量</param>
        /// <returns></returns>
        public static Element CreateVectors(Binding<Vector3d> binding)
        {
            // Same component split as CreatePoints, applied to a Vector3d. These shared X, Y and Z
            // label strings are reused across the point, vector, plane and box editors.
            return new RowLayout(new Element[]
            {
                CreateNumber(binding.Map<double>(vector => vector.X, (vector, x) => new Vector3d(x, vector.Y, vector.Z)), StringTable.GetString219()),
                CreateNumber(binding.Map<double>(vector => vector.Y, (vector, y) => new Vector3d(vector.X, y, vector.Z)), StringTable.GetString220()),
                CreateNumber(binding.Map<double>(vector => vector.Z, (vector, z) => new Vector3d(vector.X, vector.Y, z)), StringTable.GetString221())
            });
        }


        #endregion


        #region Interval

        /// <summary>
        /// Reads the keyboard state when the getter is called, so a setter that checks it sees
        /// whether Alt is held at the moment the value changes, not when the widget was built.
        /// </summary>
        private static bool IsAltDown
        {
            get { return (Control.ModifierKeys & Keys.Alt) != 0; }
        }

        /// <summary>
        /// 创建两个滑块，作为区间的基本数值；按住Alt时区间关于0对称
        /// </summary>
        /// <param name="binding">绑定的区间</param>
        /// <returns></returns>
        public static Element CreateIntervals(Binding<Interval> binding)
        {
            // Without Alt, each slider replaces one end and keeps the other. With Alt, the dragged
            // end is mirrored: dragging T0 to -2 gives [-2, 2], and dragging T1 to 3 gives [-3,
            // 3].
            return new RowLayout(new Element[]
            {
                CreateNumber(binding.Map<double>(interval => interval.T0,
                                                 (interval, t0) => IsAltDown ? new Interval(t0, -t0) : new Interval(t0, interval.T1))),
                CreateNumber(binding.Map<double>(interval => interval.T1,
                                                 (interval, t1) => IsAltDown ? new Interval(-t1, t1) : new Interval(interval.T0, t1)))
            });

        }


        #endregion


        #region Plane

        /// <summary>
        /// Turns the plane so its Z axis points along normal. A tiny or invalid normal leaves the
        /// plane unchanged. The rotation is about the plane's origin and maps the old Z axis onto
        /// normal, so X and Y turn with it. If the transform fails or gives an invalid plane, it
        /// falls back to new Plane(origin, normal), which picks its own X axis. If that is also
        /// invalid, the original plane is returned.
        /// </summary>
        private static Plane AlignZAxis(Plane plane, Vector3d normal)
        {
            if (normal.IsTiny() || !normal.IsValid)
                return plane;
            Plane rotated = plane;
            if (rotated.Transform(Transform.Rotation(plane.ZAxis, normal, plane.Origin)) && rotated.IsValid)
                return rotated;
            Plane fallback = new Plane(plane.Origin, normal);
            if (!fallback.IsValid)
                return plane;
            return fallback;
        }

        /// <summary>
        /// Builds the Y direction as ZAxis × xAxis, so Z is kept whenever xAxis is not parallel to
        /// it. For example, with Z=(0,0,1) and xAxis=(0,1,0), the Y direction is (-1,0,0) and the
        /// result's Z is still (0,0,1). A parallel xAxis gives a zero cross product, the plane is
        /// invalid, and the old plane is returned.
        /// </summary>
        private static Plane SetXAxis(Plane plane, Vector3d xAxis)
        {
            if (xAxis.IsTiny() || !xAxis.IsValid)
                return plane;
            Plane result = new Plane(plane.Origin, xAxis, Vector3d.CrossProduct(plane.ZAxis, xAxis));
            if (!result.IsValid)
                return plane;
            return result;
        }

        private static Plane SetYAxis(Plane plane, Vector3d yAxis)
        {
            // X is kept and the new Y is taken with it through the Plane constructor, so the Z
            // axis can change. There is no tiny-vector check, so a zero or parallel Y depends on
            // the IsValid check to fall back to the old plane.
            Plane result = new Plane(plane.Origin, plane.XAxis, yAxis);
            if (!result.IsValid)
                return plane;
            return result;
        }


        /// <summary>
        /// 创建一个平面参数
        /// </summary>
        /// <param name="binding">绑定的平面</param>
        /// <param name="mode">基本平面的生成模式</param>
        /// <returns></returns>
        public static Element CreatePlane(Binding<Plane> binding, PlaneMode mode)
        {
            // The origin row appears in both modes. SetOrigin changes only the origin on Plane, a
            // struct passed by value, so the axes are left as they were.
            Element origin = CreatePoints(binding.Map<Point3d>(plane => plane.Origin, SetOrigin));
            // OriginXY edits the X and Y axes directly. Every other mode shows a single Z vector,
            // passed through AlignZAxis.
            if (mode == PlaneMode.OriginXY)
                return new LabelledList().AddRow(StringTable.GetString222(), origin)
                                         .AddRow(StringTable.GetString219(), CreateVectors(binding.Map<Vector3d>(plane => plane.XAxis, SetXAxis)))
                                         .AddRow(StringTable.GetString220(), CreateVectors(binding.Map<Vector3d>(plane => plane.YAxis, SetYAxis)));
            else
                return new LabelledList().AddRow(StringTable.GetString222(), origin)
                                         .AddRow(StringTable.GetString221(), CreateVectors(binding.Map<Vector3d>(plane => plane.ZAxis, AlignZAxis)));


        }

        private static Element CreatePlane(Binding<Plane> binding)
        {
            // Any setting other than OriginXY is shown as OriginZ. The circle, arc, rectangle and
            // box editors use this overload, so they follow the user's plane-mode setting.
            return CreatePlane(binding, DataEditorSettings.PlaneModeSetting() == PlaneMode.OriginXY ? PlaneMode.OriginXY : PlaneMode.OriginZ);
        }


        #endregion


        #region Line



        public static Element CreateLine(Binding<Line> binding, ParamWidget widget)
        {
            // The mode is read once, when the widget is built, so a change to the setting affects
            // only widgets built afterwards.
            switch (DataEditorSettings.LineModeSetting())
            { 
                case LineMode.StartDirection:
                    // Moving the start keeps the direction vector, so the whole line moves:
                    // (0,0,0)-(1,0,0) with start set to (2,0,0) becomes (2,0,0)-(3,0,0). A tiny
                    // direction is ignored so the line never collapses to a point.
                    return new LabelledList().AddRow(StringTable.GetString223(), CreatePoints(binding.Map<Point3d>(line => line.From, (line, from) => new Line(from, from + line.Direction))))
                                             .AddRow(StringTable.GetString224(), CreateVectors(binding.Map<Vector3d>(line => line.Direction, (line, direction) => direction.IsTiny() ? line : new Line(line.From, line.From + direction))));
                case LineMode.StartDirectionLength:
                    // The direction is shown and stored as a unit vector, so length is edited only
                    // in its own row. Line(from, direction, length) puts the end at from + unit
                    // direction × length, and the length slider is bounded at 0.
                    return new LabelledList().AddRow(StringTable.GetString223(), CreatePoints(binding.Map<Point3d>(line => line.From, (line, from) => new Line(from, from + line.Direction))))
                                             .AddRow(StringTable.GetString224(), CreateVectors(binding.Map<Vector3d>(line => CheckDirection(line.Direction), (line, direction) => direction.IsTiny() ? line : new Line(line.From, CheckDirection(direction), line.Length))))
                                             .AddRow(StringTable.GetString225(), CreateNumber(binding.Map<double>(line => line.Length, (line, length) => new Line(line.From, CheckDirection(line.Direction), length)), null, 0));
                case LineMode.ReadOnly:
                    // In this mode no binding is used and the widget is shown as text only. The
                    // same applies to the read-only cases of the circle, arc and domain editors.
                    return ParamControlFactory.CreateTextControl(widget, true);
                default:
                    // Start and end points are edited independently, each keeping the other
                    // endpoint.
                    return new LabelledList().AddRow(StringTable.GetString226(), CreatePoints(binding.Map<Point3d>(line => line.From, (line, from) => new Line(from, line.To))))
                                             .AddRow(StringTable.GetString227(), CreatePoints(binding.Map<Point3d>(line => line.To, (line, to) => new Line(line.From, to))));
            }
        }
        /// <summary>
        /// Works on a copy, since Vector3d is a struct. A zero-length direction falls back to the
        /// world X axis, so a line of length 0 shows direction (1,0,0), and setting its length
        /// extends it along +X.
        /// </summary>
        private static Vector3d CheckDirection(Vector3d vector)
        {
            if (vector.IsTiny())
                return Vector3d.XAxis;
            vector.Unitize();
            return vector;
        }


        #endregion


        #region Circle


        public static Element CreateCircle(Binding<Circle> binding, ParamWidget widget)
        {
            switch (DataEditorSettings.CircleModeSetting())
            {
                case CircleMode.CenterNormalRadius:
                    // Setting Center on the lambda's parameter changes a copy of the Circle
                    // struct, which is then returned as the new value.
                    return new LabelledList().AddRow(StringTable.GetString228(), CreatePoints(binding.Map<Point3d>(circle => circle.Center, (circle, center) => { circle.Center = center; return circle; })))
                                             .AddRow(StringTable.GetString71(), CreateVectors(binding.Map<Vector3d>(circle => circle.Normal, (circle, normal) => new Circle(AlignZAxis(circle.Plane, normal), circle.Radius))))
                                             .AddRow(StringTable.GetString229(), CreateNumber(binding.Map<double>(circle => circle.Radius, (circle, radius) => new Circle(circle.Plane, radius)), null, 0));
                case CircleMode.ReadOnly:
                    return ParamControlFactory.CreateTextControl(widget, true);
                default:
                    // Circle plane and radius are edited separately. The radius slider is bounded
                    // at 0.
                    return new LabelledList().AddRow(StringTable.GetString230(), CreatePlane(binding.Map<Plane>(circle => circle.Plane, (circle, plane) => new Circle(plane, circle.Radius))))
                                             .AddRow(StringTable.GetString229(), CreateNumber(binding.Map<double>(circle => circle.Radius, (circle, radius) => new Circle(circle.Plane, radius)), null, 0));
            }
        }


        #endregion


        #region Arc


        public static Element CreateArc(Binding<Arc> binding, ParamWidget widget)
        {
            switch (DataEditorSettings.ArcModeSetting())
            {
                case ArcMode.StartEndDirection:
                    // The direction row is the tangent at the start of the angle domain. All three
                    // setters rebuild the arc from start point, start tangent and end point,
                    // changing one of them. CreateOrDefault keeps the old arc when the three
                    // inputs do not define a valid arc.
                    return new LabelledList().AddRow(StringTable.GetString223(), CreatePoints(binding.Map<Point3d>(arc => arc.StartPoint, (arc, start) => CreateOrDefault(new Arc(start, arc.TangentAt(arc.AngleDomain.T0), arc.EndPoint), arc))))
                                             .AddRow(StringTable.GetString231(), CreatePoints(binding.Map<Point3d>(arc => arc.EndPoint, (arc, end) => CreateOrDefault(new Arc(arc.StartPoint, arc.TangentAt(arc.AngleDomain.T0), end), arc))))
                                             .AddRow(StringTable.GetString224(), CreateVectors(binding.Map<Vector3d>(arc => arc.TangentAt(arc.AngleDomain.T0), (arc, tangent) => CreateOrDefault(new Arc(arc.StartPoint, tangent, arc.EndPoint), arc))));
                case ArcMode.ReadOnly:
                    return ParamControlFactory.CreateTextControl(widget, true);
                default:
                    // Plane, radius and angle domain are edited separately. The domain uses
                    // CreateIntervals, so holding Alt makes the angles symmetric about 0, such as
                    // [-a, a].
                    return new LabelledList().AddRow(StringTable.GetString230(), CreatePlane(binding.Map<Plane>(arc => arc.Plane, (arc, plane) => CreateOrDefault(new Arc(new Circle(plane, arc.Radius), arc.AngleDomain), arc))))
                                             .AddRow(StringTable.GetString229(), CreateNumber(binding.Map<double>(arc => arc.Radius, (arc, radius) => CreateOrDefault(new Arc(new Circle(arc.Plane, radius), arc.AngleDomain), arc)), null, 0))
                                             .AddRow(StringTable.GetString226(), CreateIntervals(binding.Map<Interval>(arc => arc.AngleDomain, (arc, domain) => CreateOrDefault(new Arc(new Circle(arc.Plane, arc.Radius), domain), arc))));
            }
        }
        /// <summary>
        /// Arc is a struct, so IsValid decides whether the edit is accepted. Otherwise the setter
        /// returns the value from before the edit.
        /// </summary>
        private static Arc CreateOrDefault(Arc newArc, Arc defaultArc)
        {
            if (!newArc.IsValid)
                return defaultArc;
            return newArc;
        }

        #endregion


        #region Rectangle3d

        /// <summary>
        /// Replaces only the origin and keeps the axes exactly. The Plane parameter is already a
        /// copy, so the caller's plane is not changed.
        /// </summary>
        private static Plane SetOrigin(Plane plane,Point3d origin)
        {
            plane.Origin = origin;
            return plane; 
        
        }

        /// <summary>
        /// Builds a new plane from the existing axes at a new origin. The center-based editors use
        /// it to show a plane moved to the shape's center.
        /// </summary>
        private static Plane WithOrigin(Plane plane, Point3d origin)
        {
            return new Plane(origin, plane.XAxis, plane.YAxis);
        }

        public static Element CreateRectangle(Binding<Rectangle3d> binding, RectangleMode mode)
        {
            switch (mode)
            {
                case RectangleMode.PlaneWidthHeight:
                    // Width and height keep the start of each interval and move its end. For
                    // example, X=[2,5] with width 10 becomes [2,12]. The plane setter keeps the
                    // intervals, which are measured in the new plane's own coordinates.
                    return new LabelledList().AddRow(StringTable.GetString230(), CreatePlane(binding.Map<Plane>(rectangle => rectangle.Plane, (rectangle, plane) => new Rectangle3d(plane, rectangle.X, rectangle.Y))))
                                             .AddRow(StringTable.GetString232(), CreateNumber(binding.Map<double>(rectangle => rectangle.Width, (rectangle, width) => new Rectangle3d(rectangle.Plane, new Interval(rectangle.X.T0, rectangle.X.T0 + width), rectangle.Y)), null, 0))
                                             .AddRow(StringTable.GetString233(), CreateNumber(binding.Map<double>(rectangle => rectangle.Height, (rectangle, height) => new Rectangle3d(rectangle.Plane, rectangle.X, new Interval(rectangle.Y.T0, rectangle.Y.T0 + height))), null, 0));
                case RectangleMode.CenterSize:
                    // The plane shown is the rectangle's plane moved to its center. Each setter
                    // rebuilds through Create, so after any edit in this mode the plane origin is
                    // the center and both intervals are symmetric.
                    return new LabelledList().AddRow(StringTable.GetString228(), CreatePlane(binding.Map<Plane>(rectangle => WithOrigin(rectangle.Plane, rectangle.Center), (rectangle, plane) => Create(plane, rectangle.Width, rectangle.Height))))
                                             .AddRow(StringTable.GetString219(), CreateNumber(binding.Map<double>(rectangle => rectangle.Width, (rectangle, width) => Create(WithOrigin(rectangle.Plane, rectangle.Center), width, rectangle.Height)), null, 0))
                                             .AddRow(StringTable.GetString220(), CreateNumber(binding.Map<double>(rectangle => rectangle.Height, (rectangle, height) => Create(WithOrigin(rectangle.Plane, rectangle.Center), rectangle.Width, height)), null, 0));
                default:
                    // Plane and the two raw interval domains are edited directly. Holding Alt
                    // makes a domain symmetric about the plane origin.
                    return new LabelledList().AddRow(StringTable.GetString230(), CreatePlane(binding.Map<Plane>(rectangle => rectangle.Plane, (rectangle, plane) => new Rectangle3d(plane, rectangle.X, rectangle.Y))))
                                             .AddRow(StringTable.GetString219(), CreateIntervals(binding.Map<Interval>(rectangle => rectangle.X, (rectangle, x) => new Rectangle3d(rectangle.Plane, x, rectangle.Y))))
                                             .AddRow(StringTable.GetString220(), CreateIntervals(binding.Map<Interval>(rectangle => rectangle.Y, (rectangle, y) => new Rectangle3d(rectangle.Plane, rectangle.X, y))));
            }
        }
        private static Rectangle3d Create(Plane plane, double width,double height)
        {
            // Centers the rectangle on the plane origin. Width 6 and height 4 give X [-3,3] and Y
            // [-2,2].
            return new Rectangle3d(plane,
                                   new Interval(-width * 0.5, width * 0.5),
                                   new Interval(-height * 0.5, height * 0.5));
        }

        #endregion


        #region Box



        public static Element CreateBox(Binding<Box> binding, BoxMode mode)
        {
            switch (mode)
            {
                case BoxMode.CenterSize: 
                    // Same center-based scheme as CreateRectangle's CenterSize case, extended to
                    // three sizes. Every edit rebuilds a box centered on the plane origin through
                    // the box overload of Create.
                    return new LabelledList().AddRow(StringTable.GetString228(), CreatePlane(binding.Map<Plane>(box => WithOrigin(box.Plane, box.Center), (box, plane) => Create(plane, box.X.Length, box.Y.Length, box.Z.Length))))
                                             .AddRow(StringTable.GetString219(), CreateNumber(binding.Map<double>(box => box.X.Length, (box, x) => Create(WithOrigin(box.Plane, box.Center), x, box.Y.Length, box.Z.Length)), null, 0))
                                             .AddRow(StringTable.GetString220(), CreateNumber(binding.Map<double>(box => box.Y.Length, (box, y) => Create(WithOrigin(box.Plane, box.Center), box.X.Length, y, box.Z.Length)), null, 0))
                                             .AddRow(StringTable.GetString221(), CreateNumber(binding.Map<double>(box => box.Z.Length, (box, z) => Create(WithOrigin(box.Plane, box.Center), box.X.Length, box.Y.Length, z)), null, 0));
                case BoxMode.RectangleHeight:
                    // The X and Y extents and the plane are edited with the rectangle editor in
                    // PlaneDomains mode, and the setter keeps the box's Z interval. Height is
                    // edited as a separate Z interval.
                    return new LabelledList().AddRow(StringTable.GetString229(), CreateRectangle(binding.Map<Rectangle3d>(box => new Rectangle3d(box.Plane, box.X, box.Y), (box, rectangle) => new Box(rectangle.Plane, rectangle.X, rectangle.Y, box.Z)), RectangleMode.PlaneDomains))
                                             .AddRow(StringTable.GetString233(), CreateIntervals(binding.Map<Interval>(box => box.Z, (box, z) => new Box(box.Plane, box.X, box.Y, z))));
                default:
                    // Plane and all three domains are edited directly, and each setter keeps the
                    // other parts of the box.
                    return new LabelledList().AddRow(StringTable.GetString230(), CreatePlane(binding.Map<Plane>(box => box.Plane, (box, plane) => new Box(plane, box.X, box.Y, box.Z))))
                                             .AddRow(StringTable.GetString219(), CreateIntervals(binding.Map<Interval>(box => box.X, (box, x) => new Box(box.Plane, x, box.Y, box.Z))))
                                             .AddRow(StringTable.GetString220(), CreateIntervals(binding.Map<Interval>(box => box.Y, (box, y) => new Box(box.Plane, box.X, y, box.Z))))
                                             .AddRow(StringTable.GetString221(), CreateIntervals(binding.Map<Interval>(box => box.Z, (box, z) => new Box(box.Plane, box.X, box.Y, z))));
            }
        }
        private static Box Create(Plane plane, double width, double height, double depth)
        {
            // Each size becomes an interval centered on zero in plane coordinates. Size 2 gives
            // [-1,1].
            return new Box(plane,
                           new Interval(-width * 0.5, width * 0.5),
                           new Interval(-height * 0.5, height * 0.5),
                           new Interval(-depth * 0.5, depth * 0.5));
        }



        #endregion


        #region Domain2
        public static Element CreateDomain2(Binding<UVInterval> binding, ParamWidget widget)
        {

            switch (DataEditorSettings.SecondaryDomainMode())
            {
                case Domain2Mode.U0U1V0V1:
                    // Four separate sliders for the domain ends. With Alt held, the other end of
                    // the same direction is set to the negative of the new value, the same
                    // mirroring that CreateIntervals uses.
                    return new RowLayout(new Element[]
                    {
                        CreateNumber(binding.Map<double>(domain => domain.U0, (domain, u0) => new UVInterval(new Interval(u0, IsAltDown ? -u0 : domain.U1), domain.V)), StringTable.GetString234()),
                        CreateNumber(binding.Map<double>(domain => domain.U1, (domain, u1) => new UVInterval(new Interval(IsAltDown ? -u1 : domain.U0, u1), domain.V)), StringTable.GetString235()),
                        CreateNumber(binding.Map<double>(domain => domain.V0, (domain, v0) => new UVInterval(domain.U, new Interval(v0, IsAltDown ? -v0 : domain.V1))), StringTable.GetString236()),
                        CreateNumber(binding.Map<double>(domain => domain.V1, (domain, v1) => new UVInterval(domain.U, new Interval(IsAltDown ? -v1 : domain.V0, v1))), StringTable.GetString237())
                    });
                case Domain2Mode.ReadOnly:
                    return ParamControlFactory.CreateTextControl(widget, true);
                default:
                    // Reuses CreateIntervals for each direction, so each row has two sliders and
                    // supports Alt mirroring. Each setter keeps the other direction unchanged.
                    return new LabelledList().AddRow(StringTable.GetString238(), CreateIntervals(binding.Map<Interval>(domain => domain.U, (domain, u) => new UVInterval(u, domain.V))))
                                             .AddRow(StringTable.GetString239(), CreateIntervals(binding.Map<Interval>(domain => domain.V, (domain, v) => new UVInterval(domain.U, v))));
            }
        }


        #endregion



    }
}
