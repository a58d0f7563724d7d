/*
 * Paints a shaded, rounded region behind each loop pair on a Grasshopper canvas. For pairs marked
 * invalid it also draws a red dashed outline and an error label. AttachHandlers hooks a canvas
 * once. The pre-wire pass clears stale labels, builds one convex-hull polygon per pair from
 * component frames and nested child polygons, then fills and strokes them widest first. Labels for
 * invalid pairs are only queued in a shared static list during that pass; the post-objects pass
 * draws them on top and then clears the list. Both passes swallow exceptions so a drawing failure
 * cannot stop canvas painting.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using App.Resources;
using Grasshopper.GUI.Canvas;
using Grasshopper.Kernel;

namespace Licensing
{
    /// <summary>
    /// Zeichnet die Bereiche der Loop-Bodies auf den Canvas.
    ///
    /// Pro Loop-Paar wird aus den Rahmen der Eingangs- und Ausgangskomponente,
    /// der enthaltenen Komponenten und der inneren Loops eine konvexe Hülle
    /// gebildet und mit abgerundeten Ecken unter den Wires gezeichnet.
    /// Nicht nutzbare Paare werden rot und gestrichelt dargestellt und bekommen
    /// ein Label, das im PostPaint-Pass über allen Objekten liegt.
    /// </summary>
    internal static class LoopPainter
    {
        private const float FrameMargin = 12f;       // Rahmen-Abstand um Loop-Body und Komponenten
        private const float InnerLoopHalfSize = 10f;       // Halbe Kantenlänge der Rahmen um Punkte innerer Loops
        private const float CornerRadius = 14f;       // Eckenradius der Bereichs-Kontur

        // Canvases mit aktivem Overlay-Hook
        private static readonly HashSet<GH_Canvas> activeCanvases = new HashSet<GH_Canvas>();

        // Anker-Punkte der Labels für den PostPaint-Pass
        private static readonly List<(string Label, PointF Anchor, Color Marker)> pendingLabels
            = new List<(string Label, PointF Anchor, Color Marker)>();

        public static void AttachHandlers(GH_Canvas canvas)
        {
            // HashSet.Add returns false for a canvas already present, so repeated calls never
            // subscribe the handlers twice.
            if (canvas == null || !activeCanvases.Add(canvas))
            {
                return;
            }

            canvas.CanvasPrePaintWires += OnCanvasPrePaintWires;

            // Labels werden erst nach den Objekten gezeichnet, damit sie obenauf liegen.
            canvas.CanvasPostPaintObjects += OnPostPaintLabels;
        }

        /// <summary>
        /// Runs after objects are painted and consumes the labels that QueueRegionLabel queued
        /// during the pre-wire pass of the same repaint.
        /// </summary>
        private static void OnPostPaintLabels(GH_Canvas canvas)
        {
            try
            {
                if (pendingLabels.Count == 0)
                {
                    return;
                }

                // One 7 pt bold font from the standard canvas font family is created per pass and
                // shared by all queued labels.
                using var labelFont = new Font(
                    GH_FontServer.StandardAdjusted.FontFamily,
                    7.0f,
                    FontStyle.Bold);

                foreach (var item in pendingLabels)
                {
                    string label = item.Label;
                    PointF anchor = item.Anchor;
                    Color markerColor = item.Marker;

                    SizeF labelSize = canvas.Graphics.MeasureString(label, labelFont);
                    // Pads the measured text by 3 px on each side and 1 px above and below. For
                    // example, text measuring 40 by 10 at anchor (100, 50) gives a pill at (97,
                    // 49) that is 46 by 12.
                    var labelRect = new RectangleF(
                        anchor.X - 3,
                        anchor.Y - 1,
                        labelSize.Width + 6,
                        labelSize.Height + 2);

                    using GraphicsPath pillPath = DrawingHelpers.CreateRoundedPath(labelRect, 3f);
                    // Alpha 235 keeps the pill nearly opaque so the label stays readable over
                    // wires and components.
                    using var pillBrush = new SolidBrush(
                        Color.FromArgb(235, App.Dialogs.Palette.Background));
                    using var textBrush = new SolidBrush(markerColor);

                    canvas.Graphics.FillPath(pillBrush, pillPath);
                    canvas.Graphics.DrawString(label, labelFont, textBrush, anchor);
                }
            }
            catch (Exception)
            {
                // A styling error must not break canvas painting.
            }
            finally
            {
                // Label-Liste nach dem Zeichnen wieder leeren.
                pendingLabels.Clear();
            }
        }

        /// <summary>
        /// PrePaint-Hook: zeichnet die Loop-Body-Bereiche unter die Wires.
        /// </summary>
        private static void OnCanvasPrePaintWires(GH_Canvas canvas)
        {
            // Label-Anker einer evtl. abgebrochenen Runde vor jedem neuen Lauf verwerfen.
            pendingLabels.Clear();

            try
            {
                DrawLoopBodies(canvas);
            }
            catch (Exception)
            {
                // A styling error must not break canvas painting.
            }
        }

        /// <summary>
        /// Zeichnet für jedes Loop-Paar des Dokuments (nur wenn Loops vorhanden sind)
        /// die gefüllte, abgerundete Hülle des Loop-Bodies samt Kontur.
        /// </summary>
        private static void DrawLoopBodies(GH_Canvas canvas)
        {
            var doc = canvas.Document;
            if (doc == null)
            {
                return;
            }

            // A cheap scan for any loop input component avoids a registry lookup in documents
            // without loops.
            bool hasLoops = false;
            foreach (var obj in doc.Objects)
            {
                if (obj is Loop.Components.LoopInputComponent)
                {
                    hasLoops = true;
                    break;
                }
            }

            if (!hasLoops)
            {
                return;
            }

            ZoneRegistry registry = ZoneCache.GetZonesCached(doc);
            if (registry.Zones.Count == 0)
            {
                return;
            }

            // Body-Polygone einmal pro Paar bauen (cached)
            var polyCache = new Dictionary<ZoneEntry, List<PointF>>();
            // All polygons are built before drawing, so child hulls are available to their parents
            // and every width is known for the sort below.
            foreach (ZoneEntry pair in registry.Zones)
            {
                EnsureBodyPolygon(pair, polyCache);
            }

            Graphics g = canvas.Graphics;
            SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            // Zoom is read here to keep stroke widths roughly constant on screen.
            float zoom = canvas.Viewport.Zoom;

            // Breite Loop-Bodies zuerst zeichnen, damit innere Loops
            // nicht vom äußeren Bereich überdeckt werden.
            foreach (ZoneEntry pair in registry.Zones.OrderByDescending(p => PolygonWidth(polyCache[p])))
            {
                var polygon = polyCache[pair];
                // Skips hulls that cannot form an area, such as the empty placeholder left by a
                // cyclic child reference.
                if (polygon.Count < 3)
                {
                    continue;
                }

                using (GraphicsPath bodyPath = BuildLoopBodyPath(polygon, CornerRadius))
                {
                    bool pairSelected = pair.InputComponent.Attributes.Selected
                        || pair.OutputComponent.Attributes.Selected;

                    // Fill alpha grows with nesting depth so nested bodies look darker. Depth 0
                    // gives 52, depth 1 gives 74 and depth 3 gives 118; from depth 4 on (52 + 88 =
                    // 140) it is capped at 130.
                    Color fillColor = pair.IsValid
                        ? Color.FromArgb(Math.Min(130, 52 + 22 * pair.Info.Depth), DrawingHelpers.DefaultBorderColor)
                        : Color.FromArgb(60, 200, 50, 50);
                    Color pathColor = pair.IsValid
                        ? Color.FromArgb(pairSelected ? 255 : 170, DrawingHelpers.DefaultBorderColor)
                        : Color.FromArgb(230, 200, 40, 40);

                    using (var fillBrush = new SolidBrush(fillColor))
                    {
                        g.FillPath(fillBrush, bodyPath);
                    }

                    // Dividing by zoom keeps the line width steady in screen pixels. The 0.25
                    // floor caps it when zoomed far out: a selected pair at zoom 0.1 gets 2.5 /
                    // 0.25 = 10 canvas units instead of 25.
                    using (var pathPen = new Pen(pathColor, (pairSelected ? 2.5f : 1.25f) / Math.Max(zoom, 0.25f)))
                    {
                        if (!pair.IsValid)
                        {
                            pathPen.DashPattern = new[] { 4.0f, 3.0f };
                        }

                        g.DrawPath(pathPen, bodyPath);
                    }

                    // Label nur vormerken; gezeichnet wird es im PostPaint-Pass
                    // (siehe OnPostPaintLabels), ganz oben im Layer-Stack.
                    if (!pair.IsValid && zoom >= 0.4f)
                    {
                        // Labels are queued only at zoom 0.4 or more, where the small font is
                        // still legible.
                        QueueRegionLabel(g, pair, polygon, pathColor);
                    }
                }
            }

            g.SmoothingMode = oldMode;
        }

        /// <summary>
        /// Merkt das Label unterhalb der linken unteren Ecke des Bereichs in
        /// <see cref="pendingLabels"/> vor.
        /// </summary>
        private static void QueueRegionLabel(
            Graphics g, ZoneEntry pair, List<PointF> polygon, Color markerColor)
        {
            // Anchors the label at the region's leftmost X and lowest Y. It is shifted right by
            // the corner radius and 4 units down, so it sits just below the rounded bottom-left
            // corner.
            float px = polygon.Min(p => p.X);
            float py = polygon.Max(p => p.Y);

            // The text is a string-table prefix followed by the pair's first error, so invalid
            // pairs are expected to carry at least one error.
            pendingLabels.Add((
                StringTable.LoadString217() + pair.Errors[0],
                new PointF(px + CornerRadius, py + 4f),
                Color.FromArgb(255, markerColor)));
        }

        /// <summary>
        /// Used only to order drawing. An empty polygon counts as width 0 and is drawn last.
        /// </summary>
        private static float PolygonWidth(List<PointF> polygon)
        {
            if (polygon.Count != 0)
            {
                return polygon.Max(p => p.X) - polygon.Min(p => p.X);
            }

            return 0f;
        }

        /// <summary>
        /// Builds each pair's hull recursively and memoizes it in polyCache, so a child shared by
        /// several parents is computed once.
        /// </summary>
        private static List<PointF> EnsureBodyPolygon(
            ZoneEntry pair, Dictionary<ZoneEntry, List<PointF>> polyCache)
        {
            if (polyCache.TryGetValue(pair, out List<PointF> cached))
            {
                return cached;
            }

            // Platzhalter gegen Rekursion über verschachtelte Loops
            polyCache[pair] = new List<PointF>();

            var points = new List<PointF>();

            // Every vertex of a child's hull becomes a 20 by 20 square, so the parent region
            // encloses the child region with a visible margin.
            foreach (ZoneEntry child in pair.Children)
            {
                foreach (PointF point in EnsureBodyPolygon(child, polyCache))
                {
                    AddCorners(points, new RectangleF(point.X - InnerLoopHalfSize, point.Y - InnerLoopHalfSize, 20f, 20f));
                }
            }

            foreach (IGH_DocumentObject obj in pair.DocumentObjects)
            {
                // Objects without attributes have no bounds and add no points.
                if (obj.Attributes != null)
                {
                    AddCorners(points, Inflate(obj.Attributes.Bounds, FrameMargin));
                }
            }

            RectangleF inputBounds = pair.InputComponent.Attributes.Bounds;
            RectangleF inputFrame = Inflate(inputBounds, FrameMargin);
            // The input frame starts a quarter of the way into the component, leaving its left
            // part outside the region. For bounds at X 100 with width 80, the cut is at 120 and
            // the frame ends at 192.
            float inputCut = inputBounds.Left + 0.25f * inputBounds.Width;
            AddCorners(points, RectangleF.FromLTRB(inputCut, inputFrame.Top, inputFrame.Right, inputFrame.Bottom));

            RectangleF outputBounds = pair.OutputComponent.Attributes.Bounds;
            RectangleF outputFrame = Inflate(outputBounds, FrameMargin);
            // The output frame ends three quarters of the way across, so the right part of the
            // output component sticks out of the region.
            float outputCut = outputBounds.Left + 0.75f * outputBounds.Width;
            AddCorners(points, RectangleF.FromLTRB(outputFrame.Left, outputFrame.Top, outputCut, outputFrame.Bottom));

            List<PointF> hull = ConvexHull(points);
            // Replaces the empty placeholder with the finished hull, so later lookups return the
            // real polygon.
            polyCache[pair] = hull;
            return hull;
        }

        private static RectangleF Inflate(RectangleF rect, float margin)
        {
            return RectangleF.FromLTRB(rect.Left - margin, rect.Top - margin, rect.Right + margin, rect.Bottom + margin);
        }

        private static void AddCorners(List<PointF> points, RectangleF rect)
        {
            points.Add(new PointF(rect.Left, rect.Top));
            points.Add(new PointF(rect.Right, rect.Top));
            points.Add(new PointF(rect.Right, rect.Bottom));
            points.Add(new PointF(rect.Left, rect.Bottom));
        }

        /// <summary>
        /// Monotone-chain convex hull: it builds a lower chain over points sorted by X then Y, then
        /// an upper chain in reverse. Because cross products of zero or less are popped, collinear
        /// points are dropped. Fewer than three distinct points are returned as they are.
        /// </summary>
        internal static List<PointF> ConvexHull(List<PointF> points)
        {
            List<PointF> sorted = points.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            if (sorted.Count < 3)
            {
                return sorted;
            }

            var hull = new List<PointF>(2 * sorted.Count);

            foreach (PointF point in sorted)
            {
                while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], point) <= 0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }

                hull.Add(point);
            }

            // The upper chain may not pop below this count, which protects the finished lower
            // chain and its last point.
            int lowerCount = hull.Count + 1;
            for (int i = sorted.Count - 2; i >= 0; i--)
            {
                PointF point = sorted[i];
                while (hull.Count >= lowerCount && Cross(hull[hull.Count - 2], hull[hull.Count - 1], point) <= 0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }

                hull.Add(point);
            }

            // The last point added equals the first point of the lower chain, so it is removed to
            // avoid a duplicate vertex.
            hull.RemoveAt(hull.Count - 1);
            return hull;
        }

        /// <summary>
        /// Twice the signed area of triangle origin-a-b. Its sign tells which way the path turns at
        /// a.
        /// </summary>
        private static float Cross(PointF origin, PointF a, PointF b)
        {
            return (a.X - origin.X) * (b.Y - origin.Y) - (a.Y - origin.Y) * (b.X - origin.X);
        }

        /// <summary>
        /// Replaces each hull vertex with a cubic Bezier from a point on the incoming edge to a
        /// point on the outgoing edge. The GraphicsPath joins consecutive curves with straight
        /// segments. The radius is limited to half of each edge length so neighbouring corners
        /// never overlap. The 0.55 factor places the control points near the corner, roughly
        /// matching a circular arc.
        /// </summary>
        private static GraphicsPath BuildLoopBodyPath(List<PointF> polygon, float radius)
        {
            var path = new GraphicsPath();
            int count = polygon.Count;
            for (int i = 0; i < count; i++)
            {
                PointF previous = polygon[(i + count - 1) % count];
                PointF current = polygon[i];
                PointF next = polygon[(i + 1) % count];

                PointF start = MoveTowards(current, previous, Math.Min(radius, Distance(current, previous) / 2f));
                PointF end = MoveTowards(current, next, Math.Min(radius, Distance(current, next) / 2f));

                path.AddBezier(start, Lerp(start, current, 0.55f), Lerp(end, current, 0.55f), end);
            }

            path.CloseFigure();
            return path;
        }

        private static float Distance(PointF a, PointF b)
        {
            return (float)Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));
        }

        private static PointF Lerp(PointF a, PointF b, float t)
        {
            return new PointF(a.X + (b.X - a.X) * t, a.Y + (b.Y - a.Y) * t);
        }

        private static PointF MoveTowards(PointF from, PointF to, float distance)
        {
            float length = Distance(from, to);
            // Coincident points would divide by zero, so in that case the start point is returned
            // unchanged.
            if (!(length < 1e-06f))
            {
                return Lerp(from, to, distance / length);
            }

            return from;
        }
    }
}
