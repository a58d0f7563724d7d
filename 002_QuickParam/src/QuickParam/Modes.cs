namespace QuickParam
{
    // How each kind of value is edited on the canvas; the first member of each is the default.
    internal enum DomainMode { Sliders, Text }

    internal enum VectorMode { Sliders, Text }

    internal enum ComplexMode { Sliders, Text }

    internal enum Domain2Mode { UV, U0U1V0V1, ReadOnly }

    internal enum LineMode { StartEnd, StartDirection, StartDirectionLength, ReadOnly }

    internal enum PlaneMode { OriginZ, OriginXY, ReadOnly }

    internal enum CircleMode { PlaneRadius, CenterNormalRadius, ReadOnly }

    internal enum ArcMode { PlaneRadiusAngle, StartEndDirection, ReadOnly }

    internal enum RectangleMode { PlaneDomains, PlaneWidthHeight, CenterSize, ReadOnly }

    internal enum BoxMode { PlaneDomains, CenterSize, RectangleHeight, ReadOnly }

    internal enum TextMode { Editable, ReadOnly }

    internal enum ControlAlignment { Left, Right }
}
