/*
 * Lays out Element trees in canvas coordinates. RowLayout splits its width equally among its
 * children and gives only the outer ends rounded corners. LabelledList stacks rows under a shared
 * column of left labels. HorizontalStack places children side by side and shares spare width among
 * the children that are not TextLabels. TextLabel is static centred text. Every container runs the
 * same cycle: MeasureSize builds a preferred size from its children's measures, Arrange sets its
 * own Bounds and places each child, and Draw and HitTest delegate to the children, so both depend
 * on the Bounds that Arrange stored.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using App.Geometry.Params;
using Grasshopper.GUI;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace CanvasControls
{
    /// <summary>
    /// Lige brede elementer der fordeles vandret i én sammenhængende række.
    /// </summary>
    internal sealed class RowLayout : Element
    {
        /// <summary>
        /// Gap between neighbouring children. MeasureSize and Arrange both count it so that the two
        /// agree.
        /// </summary>
        private const float Separator = 1f;

        /// <summary>
        /// Holds the array passed to the constructor in its given order.
        /// </summary>
        private readonly Element[] children;

        public RowLayout(params Element[] items)
        {
            children = items;

            for (int index = 0; index < items.Length; index++)
            {
                // A lone child is not marked as grouped. With two or more children, every child is
                // marked as grouped.
                items[index].IsGrouped = items.Length > 1;

                // The first child gets Left, the last gets Right, a single child gets both, and
                // middle children get none. For three items this gives Left, None, Right.
                CanvasStyle.CornerFlags corners = CanvasStyle.CornerFlags.None;

                if (index == 0)
                {
                    corners |= CanvasStyle.CornerFlags.Left;
                }

                if (index == items.Length - 1)
                {
                    corners |= CanvasStyle.CornerFlags.Right;
                }

                items[index].Corners = corners;
            }
        }

        /// <summary>
        /// The row always reports itself as ungrouped and ignores assignment, so putting it inside
        /// another RowLayout cannot mark it as grouped.
        /// </summary>
        public override bool IsGrouped
        {
            get => false;
            set
            {
            }
        }

        public override SizeF MeasureSize()
        {
            float width = 0;
            float height = 0;

            foreach (Element item in children)
            {
                SizeF size = item.MeasureSize();

                width = Math.Max(width, size.Width);
                height = Math.Max(height, size.Height);
            }

            // Every child is sized like the widest one. For example, three children whose widest
            // is 40 give 3·40 + 2·1 = 122.
            return new SizeF(width * children.Length + Separator * (children.Length - 1), height);
        }

        public override void Arrange(RectangleF bounds)
        {
            base.Arrange(bounds);

            // Equal share after the gaps are removed. For example, width 122 with three children
            // gives (122 − 2) / 3 = 40, placed at X, X+41 and X+82.
            float width = (bounds.Width - Separator * (children.Length - 1)) / children.Length;

            for (int index = 0; index < children.Length; index++)
            {
                float x = bounds.X + index * (width + Separator);
                // The last child runs to bounds.Right, so float rounding in the shared width
                // cannot leave a sliver at the right edge.
                float childWidth = index == children.Length - 1 ? bounds.Right - x : width;

                children[index].Arrange(new RectangleF(x, bounds.Y, childWidth, bounds.Height));
            }
        }

        public override void Draw(PaintArgs context)
        {
            foreach (Element item in children)
            {
                item.Draw(context);
            }
        }

        public override Element HitTest(PointF point)
        {
            if (!Bounds.Contains(point))
            {
                return null;
            }

            // The first child in order whose own test succeeds wins. Points that fall in a
            // separator return null.
            foreach (Element item in children)
            {
                Element hit = item.HitTest(point);

                if (hit is not null)
                {
                    return hit;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Rækker med en fælles kolonne af etiketter til venstre.
    /// </summary>
    internal sealed class LabelledList : Element
    {
        /// <summary>
        /// Rows keep their insertion order, which is also their top-to-bottom order.
        /// </summary>
        private readonly List<(string Label, Element Row)> rows = new List<(string Label, Element Row)>();

        /// <summary>
        /// Tilføjer en række med etiket og returnerer listen.
        /// </summary>
        public LabelledList AddRow(string label, Element row)
        {
            rows.Add((label, row));

            // Returns the list itself so that calls to AddRow can be chained.
            return this;
        }

        /// <summary>
        /// Bredden af etiketkolonnen inklusive afstand, eller nul uden etiketter.
        /// </summary>
        private float LabelWidth
        {
            get
            {
                float width = 0;

                foreach ((string Label, Element Row) row in rows)
                {
                    width = Math.Max(width, CanvasStyle.MeasureTextWidth(row.Label));
                }

                // The extra 3 is the gap between a label and its row. When no label measures wider
                // than zero, the label column takes no space at all.
                return width > 0 ? width + 3 : 0;
            }
        }

        public override SizeF MeasureSize()
        {
            float width = 0;
            float height = 0;

            foreach ((string Label, Element Row) row in rows)
            {
                SizeF size = row.Row.MeasureSize();

                width = Math.Max(width, size.Width);
                height += size.Height;
            }

            // Rows are stacked with a 1-unit gap between each pair, matching the y += height + 1
            // step in Arrange. For example, rows 14 and 10 high give 24 + 1 = 25.
            return new SizeF(LabelWidth + width, height + Math.Max(0, rows.Count - 1));
        }

        public override void Arrange(RectangleF bounds)
        {
            base.Arrange(bounds);

            float labelWidth = LabelWidth;
            float y = bounds.Y;

            foreach ((string Label, Element Row) row in rows)
            {
                float height = row.Row.MeasureSize().Height;

                // Each row gets the full width minus the label column and keeps its own measured
                // height. Rows are not stretched to fill the bounds vertically.
                row.Row.Arrange(new RectangleF(bounds.X + labelWidth, y, bounds.Width - labelWidth, height));

                y += height + 1;
            }
        }

        public override void Draw(PaintArgs context)
        {
            foreach ((string Label, Element Row) row in rows)
            {
                if (!string.IsNullOrEmpty(row.Label))
                {
                    RectangleF rowBounds = row.Row.Bounds;
                    // By default the label is capped at 14 units high, at the top of its row, so
                    // it lines up with the row's first line.
                    RectangleF labelBounds = new RectangleF(Bounds.X, rowBounds.Y, LabelWidth, Math.Min(rowBounds.Height, 14f));

                    // Rows taller than 21 get a label spanning their whole height, and LeftFormat
                    // centres it vertically.
                    if (rowBounds.Height > 21f)
                    {
                        labelBounds = new RectangleF(Bounds.X, rowBounds.Y, LabelWidth, rowBounds.Height);
                    }

                    CanvasStyle.DrawLabel(context.Graphics, row.Label, labelBounds, context.TextColor, context.Alpha, LeftFormat, null);
                }

                row.Row.Draw(context);
            }
        }

        /// <summary>
        /// Labels are never hit. Only the row elements, which start after the label column, can
        /// return a hit.
        /// </summary>
        public override Element HitTest(PointF point)
        {
            if (!Bounds.Contains(point))
            {
                return null;
            }

            foreach ((string Label, Element Row) row in rows)
            {
                Element hit = row.Row.HitTest(point);

                if (hit is not null)
                {
                    return hit;
                }
            }

            return null;
        }
    }

    /// <summary>
    /// Centreret tekst uden interaktion.
    /// </summary>
    internal sealed class TextLabel : Element
    {
        private readonly string name;

        public TextLabel(string name) => this.name = name;

        /// <summary>
        /// 2 units of padding around the text width, and a fixed height of 14.
        /// </summary>
        public override SizeF MeasureSize() => new SizeF(CanvasStyle.MeasureTextWidth(name) + 2, 14);

        /// <summary>
        /// Never returns itself, so pointer input over the text is left to whatever lies beneath.
        /// </summary>
        public override Element HitTest(PointF point) => null;

        public override void Draw(PaintArgs context) =>
            CanvasStyle.DrawLabel(context.Graphics, name, Bounds, context.TextColor, context.Alpha, CenterFormat, null);
    }

    /// <summary>
    /// Vandret stribe, hvor ledig bredde fordeles på alle elementer undtagen tekstetiketter.
    /// </summary>
    internal sealed class HorizontalStack : Element
    {
        private const float Separator = 3f;

        private readonly Element[] children;

        public HorizontalStack(params Element[] items)
        {
            children = items;
        }

        public override SizeF MeasureSize()
        {
            float width = 0;
            float height = 0;

            foreach (Element child in children)
            {
                SizeF size = child.MeasureSize();

                width += size.Width;
                height = Math.Max(height, size.Height);
            }

            // Sum of the children's widths plus one 3-unit gap between each pair.
            return new SizeF(width + Separator * (children.Length - 1), height);
        }

        public override void Arrange(RectangleF bounds)
        {
            base.Arrange(bounds);

            // The spare width is the assigned width minus the preferred width. Only non-TextLabel
            // children share it.
            SizeF preferred = MeasureSize();

            int weighted = 0;

            foreach (Element child in children)
            {
                if (!(child is TextLabel))
                {
                    weighted++;
                }
            }

            // Example: bounds 100 wide, preferred 70, two non-label children, so each gets +15. If
            // the bounds are narrower than preferred, the share is negative and those children
            // shrink. If every child is a TextLabel, nothing is shared.
            float automaticWidth = weighted > 0
                ? (bounds.Width - preferred.Width) / weighted
                : 0;

            float x = bounds.X;

            foreach (Element child in children)
            {
                SizeF childSize = child.MeasureSize();
                float width = childSize.Width + (child is TextLabel ? 0 : automaticWidth);

                // Each child keeps its measured height and is centred vertically within the stack.
                child.Arrange(new RectangleF(x, bounds.Y + (bounds.Height - childSize.Height) / 2, width, childSize.Height));

                x += width + Separator;
            }
        }

        public override void Draw(PaintArgs context)
        {
            foreach (Element child in children)
            {
                child.Draw(context);
            }
        }

        public override Element HitTest(PointF point)
        {
            if (!Bounds.Contains(point))
            {
                return null;
            }

            foreach (Element child in children)
            {
                Element hit = child.HitTest(point);

                if (hit is not null)
                {
                    return hit;
                }
            }

            return null;
        }
    }
}
