using System;

namespace PieMenu.Model;

/// <summary>The eight sectors of a pie: their order, names, angles and offsets (y grows downwards).</summary>
public static class PieDirections
{
    /// <summary>Every sector, in the order free sectors are filled.</summary>
    public static readonly PieDirection[] FillOrder =
    {
        PieDirection.N, PieDirection.S, PieDirection.E, PieDirection.W,
        PieDirection.NE, PieDirection.NW, PieDirection.SE, PieDirection.SW,
    };

    public static bool IsDefined(PieDirection direction) => Array.IndexOf(FillOrder, direction) >= 0;

    /// <summary>Reads a sector's name ("N", "se", …); false for anything else.</summary>
    public static bool TryParse(string text, out PieDirection direction)
    {
        direction = default;
        return text != null && !int.TryParse(text, out _) && Enum.TryParse(text.Trim(), true, out direction) && IsDefined(direction);
    }

    /// <summary>The sector an offset from the centre points into: eight sectors of 45°, N straight up.</summary>
    public static PieDirection FromOffset(float dx, float dy)
    {
        double angle = Math.Atan2(dx, -dy) * 180 / Math.PI;
        int sector = (int)Math.Round((angle + 360) % 360 / 45) % 8;
        return new[] { PieDirection.N, PieDirection.NE, PieDirection.E, PieDirection.SE, PieDirection.S, PieDirection.SW, PieDirection.W, PieDirection.NW }[sector];
    }

    /// <summary>The unit offset of a sector from the centre (N = (0, -1)).</summary>
    public static (double, double) Step(PieDirection direction)
    {
        int column = ((int)direction - 1) % 3 - 1, row = 1 - ((int)direction - 1) / 3;
        double length = Math.Sqrt(column * column + row * row);
        return length == 0 ? (0, 0) : (column / length, row / length);
    }

    public static string Describe(PieDirection direction) => direction.ToString();
}
