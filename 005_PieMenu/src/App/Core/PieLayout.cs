/*
 * Computes where a pie menu's groups are drawn around a center point and answers hit tests against
 * that placement. Create builds a PieSlice for each group with at least one non-empty row and
 * splits its rows into PieCell rectangles relative to the slice. It then places the slices on a
 * circle with overlap correction or in fixed columns, shifts everything onto the screen, and
 * records the overall bounds. Fixed dimensions are base constants times the scale, while text
 * widths come from the measure callback.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PieMenu.Model;

namespace App.Core
{
    internal sealed class PieLayout
    {
        /// <summary>
        /// Caps how many of a button's components are sized; CountComponents clamps to it, so a
        /// button with five components is measured as three.
        /// </summary>
        public const int MaxComponentsShown = 3;
        private const float RadialDistance = 100;
        private const float ColumnDistance = 100;
        private const float ColumnMinOffset = 100;
        private const float DiagonalOffset = 70;
        private const float RowHeightWithHeader = 24;
        private const float RowHeightPlain = 26;
        private const float HeaderHeight = 26f;
        private const float LabelSpanBase = 12;
        private const float SliceGap = 14;
        private const float SlotSizeBase = 18;
        private const float MinGapBase = 2f;
        private const float IconSizeBase = 7;
        private const float TitledSliceWidth = 150;
        private const float PlainSliceWidth = 100;
        private const float TitleHeightBase = 14;
        private const float InnerRadiusBase = 22;
        private const float ButtonHeightBase = 18;
        private const float GapHeightBase = 7;
        private const float AnchorOffset = 10;
        private const float ElementPaddingBase = 6;
        /// <summary>
        /// Angular distance in radians at or beyond which SliceAt rejects a slice, so a point far
        /// enough from every slice's direction hits none.
        /// </summary>
        private const double MaxAngleDistance = 1.1780972450961724;
        private readonly float scale;
        private PointF center;
        /// <summary>
        /// Union of the core area and every slice rectangle, set once at the end of Create after
        /// the fit to the screen.
        /// </summary>
        private RectangleF bounds;
        private readonly List<PieLayout.PieSlice> slices = new List<PieLayout.PieSlice>();

        private PieLayout(float scale)
        {
            this.scale = scale;
        }

        public float Scale()
        {
            return this.scale;
        }

        public PointF Center()
        {
            return this.center;
        }

        private void SetCenter(PointF value)
        {
            this.center = value;
        }

        public float InnerRadius()
        {
            return InnerRadiusBase * this.Scale();
        }

        public float ButtonHeight()
        {
            return ButtonHeightBase * this.Scale();
        }

        public float GapHeight()
        {
            return GapHeightBase * this.Scale();
        }

        public float LabelSpan()
        {
            return LabelSpanBase * this.Scale();
        }

        public float TitleHeight()
        {
            return TitleHeightBase * this.Scale();
        }

        public float SlotSize()
        {
            return SlotSizeBase * this.Scale();
        }

        public float MinGap()
        {
            return MinGapBase * this.Scale();
        }

        public float IconSize()
        {
            return IconSizeBase * this.Scale();
        }

        /// <summary>
        /// Point above the center where the title is centered; at scale 1 it lies 18 + 3.5 + 10 + 6
        /// = 37.5 units above Center().Y, and ComputeBounds extends upward from its Y.
        /// </summary>
        public PointF AnchorPoint()
        {
            return new PointF(this.Center().X, this.Center().Y - this.ButtonHeight() - this.GapHeight() / 2 - AnchorOffset * this.Scale() - this.LabelSpan() / 2);
        }

        public List<PieLayout.PieSlice> Slices()
        {
            return this.slices;
        }

        public RectangleF Bounds()
        {
            return this.bounds;
        }

        private void SetBounds(RectangleF value)
        {
            this.bounds = value;
        }

        /// <summary>
        /// Yields slices in list order and, within each slice, cells row by row; CellAt picks the
        /// first match in this order.
        /// </summary>
        public IEnumerable<PieLayout.PieCell> AllCells()
        {
            return this.Slices().SelectMany(slice => slice.Cells());
        }

        public float ElementPadding()
        {
            return ElementPaddingBase * this.Scale();
        }

        public static int CountComponents(PieButton button)
        {
            return Math.Min(button.Components.Count, MaxComponentsShown);
        }

        /// <summary>
        /// A non-positive scale falls back to 1 so derived sizes stay positive. The order matters:
        /// slices must exist before they are arranged, arranging must finish before FitInto
        /// measures the bounds, and the stored bounds are taken only after that shift. An explicit
        /// arrangement overrides the definition's resolved one, and a null name is measured as an
        /// empty title.
        /// </summary>
        public static PieLayout Create(PieDefinition definition, PointF center, RectangleF screen, float scale, Func<string, SizeF> measure, PieArrangement? arrangement = null)
        {
            PieLayout layout = new PieLayout(scale <= 0 ? 1 : scale);
            layout.SetCenter(center);
            foreach (PieGroup group in definition.Groups)
            {
                PieLayout.PieSlice slice = layout.BuildSlice(group, measure);
                if (slice != null)
                {
                    layout.Slices().Add(slice);
                }
            }
            SizeF titleSize = measure(definition.Name ?? string.Empty);
            layout.ApplyArrangement(arrangement ?? definition.ResolvedLayout);
            layout.FitInto(screen, titleSize);
            layout.SetBounds(layout.ComputeBounds(titleSize));
            return layout;
        }

        public static string GetLabel(PieButton button)
        {
            if (!string.IsNullOrWhiteSpace(button.Label))
            {
                return button.Label;
            }
            return button.DefaultLabel;
        }

        /// <summary>
        /// Returns the first cell whose on-screen rectangle contains the point, or null.
        /// RectangleF.Contains excludes right and bottom edges, so a point on a shared border goes
        /// to the cell to its right or below.
        /// </summary>
        public PieLayout.PieCell CellAt(PointF point)
        {
            return this.AllCells().FirstOrDefault(cell => cell.AbsoluteRect().Contains(point));
        }

        public PieDirection? DirectionAt(PointF point)
        {
            float dx = point.X - this.Center().X;
            float dy = point.Y - this.Center().Y;
            // Comparing squared distances avoids a square root; points inside the inner radius (22
            // units at scale 1) are a dead zone and give null.
            if (dx * dx + dy * dy < this.InnerRadius() * this.InnerRadius())
            {
                return null;
            }
            return PieDirections.FromOffset(dx, dy);
        }

        public PieLayout.PieSlice SliceFor(PieDirection direction)
        {
            return this.Slices().FirstOrDefault(slice => slice.Direction() == direction);
        }

        public PieLayout.PieSlice SliceAt(PointF point)
        {
            float dx = point.X - this.Center().X;
            float dy = point.Y - this.Center().Y;
            if (dx * dx + dy * dy < this.InnerRadius() * this.InnerRadius())
            {
                return null;
            }
            double angle = Math.Atan2(dy, dx);
            PieLayout.PieSlice best = null;
            double bestDistance = MaxAngleDistance;
            foreach (PieLayout.PieSlice slice in this.Slices())
            {
                // IEEERemainder wraps the difference into [-π, π], so Abs gives the shortest way
                // round: angles 3.0 and -3.0 differ by about 0.28, not 6.0. The strict comparison
                // keeps the earlier slice on ties.
                double distance = Math.Abs(Math.IEEERemainder(angle - this.SliceAngle(slice), 2 * Math.PI));
                if (distance < bestDistance)
                {
                    best = slice;
                    bestDistance = distance;
                }
            }
            return best;
        }

        /// <summary>
        /// Angle from the center to the middle of the slice's items area, header excluded, in
        /// screen coordinates where positive Y points down.
        /// </summary>
        private double SliceAngle(PieLayout.PieSlice slice)
        {
            RectangleF rect = slice.ItemsRect();
            return Math.Atan2(rect.Top + rect.Height / 2 - this.Center().Y, rect.Left + rect.Width / 2 - this.Center().X);
        }

        private PieLayout.PieSlice BuildSlice(PieGroup group, Func<string, SizeF> measure)
        {
            // Empty rows are dropped before sizing, so a group whose rows are all empty yields
            // null and Create skips it.
            List<List<PieButton>> rows = group.Rows.Where(row => row.Count > 0).ToList();
            if (rows.Count == 0)
            {
                return null;
            }
            float padding = this.IconSize();
            bool hasTitle = !string.IsNullOrWhiteSpace(group.Title);
            bool hasIcon = !string.IsNullOrWhiteSpace(group.Icon);
            // Rows are shorter when a header is present: at scale 1 a titled slice with three rows
            // is 26 + 3 × 24 = 98 tall, a plain one 3 × 26 = 78.
            float rowHeight = (hasTitle || hasIcon ? RowHeightWithHeader : RowHeightPlain) * this.Scale();
            float headerHeight = hasTitle || hasIcon ? HeaderHeight * this.Scale() : 0f;
            // A plain group with exactly one button becomes label-only, and its button width then
            // also reserves the measured width of the direction hint sample plus padding.
            bool single = !hasTitle && !hasIcon && rows.Count == 1 && rows[0].Count == 1;
            float singleWidth = single ? measure(ResourceStrings.Strings.DirectionHintSample()).Width + padding : 0f;
            // Natural width per button: component slots, the measured label and padding on both
            // sides, where padding is IconSize (7 at scale 1).
            List<List<float>> widths = rows
                .Select(row => row.Select(button => this.MeasureButton(button) + measure(GetLabel(button)).Width + 2f * padding + singleWidth).ToList())
                .ToList();
            float width = (hasTitle ? TitledSliceWidth : PlainSliceWidth) * this.Scale();
            // Width is the largest of the base width, the widest row's total and, for titled
            // groups, the title with optional icon space; rows are non-empty here, so each row has
            // a sum.
            width = Math.Max(width, widths.Max(row => row.Sum()));
            if (hasTitle)
            {
                float iconSpace = hasIcon ? (this.TitleHeight() + padding) : 0f;
                width = Math.Max(width, padding + iconSpace + measure(group.Title).Width + padding);
            }
            PieLayout.PieSlice slice = new PieLayout.PieSlice(group, new SizeF(width, headerHeight + rows.Count * rowHeight), headerHeight);
            slice.SetLabelOnly(single);
            slice.SetPlain(!hasTitle && !hasIcon);
            for (int row = 0; row < rows.Count; row++)
            {
                List<float> rowWidths = widths[row];
                float total = rowWidths.Sum();
                float left = 0;
                for (int column = 0; column < rows[row].Count; column++)
                {
                    // Cells share the slice width in proportion to their natural widths, and the
                    // last cell takes the remainder so the row ends exactly at the slice edge.
                    // Example: widths 40 and 60 in a 150-wide slice give 40 × 150 / 100 = 60, then
                    // 150 − 60 = 90.
                    float cellWidth = column == rowWidths.Count - 1 ? width - left : rowWidths[column] * width / total;
                    // Cell rectangles are relative to the slice origin and start below the header
                    // band.
                    slice.Cells().Add(new PieLayout.PieCell(rows[row][column], slice, new RectangleF(left, headerHeight + row * rowHeight, cellWidth, rowHeight), row, column, row == rows.Count - 1, column == rows[row].Count - 1));
                    left += cellWidth;
                }
            }
            return slice;
        }

        /// <summary>
        /// Width reserved for component slots; two components at scale 1 give 2 × 18 + 1 × 2 + 7 ×
        /// 0.6 = 42.2, and buttons without components reserve nothing.
        /// </summary>
        public float MeasureButton(PieButton button)
        {
            int count = CountComponents(button);
            if (count != 0)
            {
                return count * this.SlotSize() + (count - 1) * this.MinGap() + this.IconSize() * 0.6f;
            }
            return 0f;
        }

        /// <summary>
        /// Only the circle arrangement gets overlap correction; every other value falls through to
        /// columns.
        /// </summary>
        private void ApplyArrangement(PieArrangement arrangement)
        {
            if (arrangement == PieArrangement.Circle)
            {
                this.ArrangeCircle();
                this.ResolveOverlaps();
                return;
            }
            this.ArrangeColumns();
        }

        /// <summary>
        /// Places each slice RadialDistance along its direction step, anchoring the edge facing the
        /// center. A slice whose step points right starts at that point, one pointing left ends
        /// there, and one with a near-zero horizontal step is centered on it. Vertically, N sits
        /// above the point, S below, and all others are centered. The 0.01 tolerance treats tiny
        /// floating-point steps as zero.
        /// </summary>
        private void ArrangeCircle()
        {
            float radius = RadialDistance * this.Scale();
            foreach (PieLayout.PieSlice slice in this.Slices())
            {
                (double stepX, double stepY) = PieDirections.Step(slice.Direction());
                float x = this.Center().X + (float)stepX * radius;
                float y = this.Center().Y + (float)stepY * radius;
                SizeF size = slice.Rect().Size;
                float left = stepX > 0.01 ? x : stepX < -0.01 ? x - size.Width : x - size.Width / 2;
                float top = slice.Direction() == PieDirection.N ? y - size.Height : slice.Direction() == PieDirection.S ? y : y - size.Height / 2;
                slice.MoveTo(new PointF(left, top));
            }
        }

        /// <summary>
        /// Runs two passes in order. First, E and W are pushed outward until they clear N and S by
        /// the gap. Then each diagonal is moved vertically past its side slice and horizontally
        /// past its vertical neighbour. Because the sides move first, the diagonals test against
        /// their final positions.
        /// </summary>
        private void ResolveOverlaps()
        {
            float gap = SliceGap * this.Scale();
            foreach (PieDirection sideDirection in new PieDirection[] { PieDirection.E, PieDirection.W })
            {
                PieLayout.PieSlice side = this.SliceFor(sideDirection);
                if (side == null)
                {
                    continue;
                }
                foreach (PieDirection verticalDirection in new PieDirection[] { PieDirection.N, PieDirection.S })
                {
                    PieLayout.PieSlice vertical = this.SliceFor(verticalDirection);
                    if (vertical != null && Overlaps(side.Rect(), vertical.Rect(), gap))
                    {
                        RectangleF rect = side.Rect();
                        // Max and Min only move a side slice outward, never back toward the
                        // center.
                        float left = sideDirection == PieDirection.E ? Math.Max(rect.X, vertical.Rect().Right + gap) : Math.Min(rect.X, vertical.Rect().Left - gap - rect.Width);
                        side.MoveTo(new PointF(left, rect.Y));
                    }
                }
            }
            foreach (PieLayout.PieSlice slice in this.Slices())
            {
                (double stepX, double stepY) = PieDirections.Step(slice.Direction());
                // Only diagonal directions, where both step components are non-zero, are adjusted
                // in this pass.
                if (Math.Abs(stepX) < 0.01 || Math.Abs(stepY) < 0.01)
                {
                    continue;
                }
                PieLayout.PieSlice side = this.SliceFor(stepX > 0 ? PieDirection.E : PieDirection.W);
                if (side != null && Overlaps(slice.Rect(), side.Rect(), gap))
                {
                    float top = stepY < 0 ? side.Rect().Top - gap - slice.Rect().Height : side.Rect().Bottom + gap;
                    slice.MoveTo(new PointF(slice.Rect().X, top));
                }
                PieLayout.PieSlice vertical = this.SliceFor(stepY < 0 ? PieDirection.N : PieDirection.S);
                if (vertical != null && Overlaps(slice.Rect(), vertical.Rect(), gap))
                {
                    float left = stepX > 0 ? vertical.Rect().Right + gap : vertical.Rect().Left - gap - slice.Rect().Width;
                    slice.MoveTo(new PointF(left, slice.Rect().Y));
                }
            }
        }

        /// <summary>
        /// True when the rectangles come within gap of each other on both axes, so near-touching
        /// counts. With gap 14, horizontal spans 0–100 and 110–200 overlap because 110 &lt; 114.
        /// </summary>
        private static bool Overlaps(RectangleF first, RectangleF second, float gap)
        {
            return first.Left < second.Right + gap && second.Left < first.Right + gap && first.Top < second.Bottom + gap && second.Top < first.Bottom + gap;
        }

        /// <summary>
        /// N and S sit ColumnDistance above and below the center. The side columns start at least
        /// ColumnMinOffset out, and further if the wider of N or S would reach them. At scale 1, an
        /// N slice 300 wide gives offset max(100, 150 + 14) = 164.
        /// </summary>
        private void ArrangeColumns()
        {
            float gap = SliceGap * this.Scale();
            PieLayout.PieSlice north = this.SliceFor(PieDirection.N);
            PieLayout.PieSlice south = this.SliceFor(PieDirection.S);
            north?.MoveTo(new PointF(this.Center().X - north.Rect().Width / 2, this.Center().Y - ColumnDistance * this.Scale() - north.Rect().Height));
            south?.MoveTo(new PointF(this.Center().X - south.Rect().Width / 2, this.Center().Y + ColumnDistance * this.Scale()));
            float halfWidth = Math.Max(north != null ? north.Rect().Width : 0f, south != null ? south.Rect().Width : 0f) / 2;
            float offset = Math.Max(ColumnMinOffset * this.Scale(), halfWidth + gap);
            this.PlaceColumn(PieDirection.W, PieDirection.NW, PieDirection.SW, this.Center().X - offset, true, gap);
            this.PlaceColumn(PieDirection.E, PieDirection.NE, PieDirection.SE, this.Center().X + offset, false, gap);
        }

        /// <summary>
        /// Stacks up to three slices: the middle one is centered on the center's Y, with the upper
        /// above it and the lower below it, each separated by gap. Without a middle slice, the
        /// upper ends and the lower starts DiagonalOffset from the center. With alignRight, the
        /// right edges meet anchorX so the column grows leftward.
        /// </summary>
        private void PlaceColumn(PieDirection middleDirection, PieDirection upperDirection, PieDirection lowerDirection, float anchorX, bool alignRight, float gap)
        {
            PieLayout.PieSlice middle = this.SliceFor(middleDirection);
            PieLayout.PieSlice upper = this.SliceFor(upperDirection);
            PieLayout.PieSlice lower = this.SliceFor(lowerDirection);
            float offset = DiagonalOffset * this.Scale();
            middle?.MoveTo(new PointF(AnchorLeft(middle), this.Center().Y - middle.Rect().Height / 2));
            if (upper != null)
            {
                float bottom = middle != null ? middle.Rect().Top - gap : this.Center().Y - offset;
                upper.MoveTo(new PointF(AnchorLeft(upper), bottom - upper.Rect().Height));
            }
            if (lower != null)
            {
                float top = middle != null ? middle.Rect().Bottom + gap : this.Center().Y + offset;
                lower.MoveTo(new PointF(AnchorLeft(lower), top));
            }

            float AnchorLeft(PieLayout.PieSlice slice)
            {
                if (!alignRight)
                {
                    return anchorX;
                }
                return anchorX - slice.Rect().Width;
            }
        }

        /// <summary>
        /// Starts from a core box around the center that is at least as wide as the title plus
        /// padding and reaches the title's top edge, then unions in every slice; at scale 1 its
        /// half height below the center is 18 + 3.5 = 21.5.
        /// </summary>
        private RectangleF ComputeBounds(SizeF titleSize)
        {
            float halfHeight = this.ButtonHeight() + this.GapHeight() / 2;
            float halfWidth = Math.Max(halfHeight, titleSize.Width / 2 + this.ElementPadding());
            RectangleF result = RectangleF.FromLTRB(this.Center().X - halfWidth, this.AnchorPoint().Y - titleSize.Height / 2 - this.ElementPadding() / 2, this.Center().X + halfWidth, this.Center().Y + halfHeight);
            foreach (PieLayout.PieSlice slice in this.Slices())
            {
                result = RectangleF.Union(result, slice.Rect());
            }
            return result;
        }

        /// <summary>
        /// A zero-size or negative screen disables fitting. The center moves together with every
        /// slice, so hit tests stay consistent, and cells follow because they are stored relative
        /// to their slice.
        /// </summary>
        private void FitInto(RectangleF screen, SizeF titleSize)
        {
            if (screen.Width <= 0 || screen.Height <= 0)
            {
                return;
            }
            RectangleF current = this.ComputeBounds(titleSize);
            float margin = ElementPaddingBase * this.Scale();
            float dx = ShiftToFit(current.Left, current.Right, screen.Left, screen.Right, margin);
            float dy = ShiftToFit(current.Top, current.Bottom, screen.Top, screen.Bottom, margin);
            if (dx == 0 && dy == 0)
            {
                return;
            }
            this.SetCenter(new PointF(this.Center().X + dx, this.Center().Y + dy));
            foreach (PieLayout.PieSlice slice in this.Slices())
            {
                slice.MoveTo(new PointF(slice.Rect().X + dx, slice.Rect().Y + dy));
            }
        }

        /// <summary>
        /// Returns the shift along one axis. Content wider than the screen minus both margins is
        /// centered; otherwise it is pushed inside the edge it crosses. Example: content from -20
        /// to 180 on a 0 to 1000 screen with margin 6 fits, but starts before 6, so the shift is
        /// 26.
        /// </summary>
        private static float ShiftToFit(float min, float max, float limitMin, float limitMax, float margin)
        {
            if (max - min > limitMax - limitMin - 2 * margin)
            {
                return (limitMin + limitMax) / 2 - (min + max) / 2;
            }
            if (min < limitMin + margin)
            {
                return limitMin + margin - min;
            }
            if (!(max > limitMax - margin))
            {
                return 0f;
            }
            return limitMax - margin - max;
        }

        /// <summary>
        /// Sized at the origin on construction; afterwards only its location changes, through
        /// MoveTo, while its cells keep their relative rectangles.
        /// </summary>
        internal sealed class PieSlice
        {
            private readonly PieGroup group;
            private RectangleF rect;
            /// <summary>
            /// Height of the header band; zero for plain groups, in which case ItemsRect equals
            /// Rect.
            /// </summary>
            private readonly float titleHeight;
            private bool plain;
            private bool labelOnly;
            private readonly List<PieLayout.PieCell> cells = new List<PieLayout.PieCell>();

            public PieSlice(PieGroup group, SizeF size, float titleHeight)
            {
                this.group = group;
                this.SetRect(new RectangleF(PointF.Empty, size));
                this.titleHeight = titleHeight;
            }

            public PieGroup Group()
            {
                return this.group;
            }

            public PieDirection Direction()
            {
                return this.Group().Slot;
            }

            public RectangleF Rect()
            {
                return this.rect;
            }

            private void SetRect(RectangleF value)
            {
                this.rect = value;
            }

            public float TitleHeightValue()
            {
                return this.titleHeight;
            }

            public bool IsPlain()
            {
                return this.plain;
            }

            public void SetPlain(bool value)
            {
                this.plain = value;
            }

            public bool IsLabelOnly()
            {
                return this.labelOnly;
            }

            public void SetLabelOnly(bool value)
            {
                this.labelOnly = value;
            }

            public RectangleF TitleRect()
            {
                return new RectangleF(this.Rect().X, this.Rect().Y, this.Rect().Width, this.TitleHeightValue());
            }

            public RectangleF ItemsRect()
            {
                return RectangleF.FromLTRB(this.Rect().Left, this.Rect().Top + this.TitleHeightValue(), this.Rect().Right, this.Rect().Bottom);
            }

            public List<PieLayout.PieCell> Cells()
            {
                return this.cells;
            }

            public void MoveTo(PointF location)
            {
                this.SetRect(new RectangleF(location, this.Rect().Size));
            }
        }

        /// <summary>
        /// One button's rectangle within a slice, relative to the slice origin, with row and column
        /// indexes and last-row/last-column flags fixed when the slice was built.
        /// </summary>
        internal sealed class PieCell
        {
            private readonly RectangleF rect;
            private readonly PieButton button;
            private readonly PieLayout.PieSlice slice;
            private readonly int row;
            private readonly int column;
            private readonly bool isLastRow;
            private readonly bool isLastColumn;

            public PieCell(PieButton button, PieLayout.PieSlice slice, RectangleF rect, int row, int column, bool isLastRow, bool isLastColumn)
            {
                this.button = button;
                this.slice = slice;
                this.rect = rect;
                this.row = row;
                this.column = column;
                this.isLastRow = isLastRow;
                this.isLastColumn = isLastColumn;
            }

            public PieButton Button()
            {
                return this.button;
            }

            public PieLayout.PieSlice Slice()
            {
                return this.slice;
            }

            public int Row()
            {
                return this.row;
            }

            public int Column()
            {
                return this.column;
            }

            public bool IsLastRow()
            {
                return this.isLastRow;
            }

            public bool IsLastColumn()
            {
                return this.isLastColumn;
            }

            /// <summary>
            /// Adds the slice's current location, so cells follow every MoveTo without being
            /// updated themselves.
            /// </summary>
            public RectangleF AbsoluteRect()
            {
                return new RectangleF(this.Slice().Rect().X + this.rect.X, this.Slice().Rect().Y + this.rect.Y, this.rect.Width, this.rect.Height);
            }
        }
    }
}
