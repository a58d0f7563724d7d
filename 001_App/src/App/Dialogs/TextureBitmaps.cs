/*
 * Renders small preview icons for the texture kinds, each built from a sampling function over the
 * unit square. Each public bitmap property renders its icon on first use and then returns the
 * stored bitmap. Render calls the sampler once per pixel, then paints the result into a rounded
 * rectangle on a transparent background and outlines it. Samplers that return one value are drawn
 * as grey, and the others give red, green and blue directly.
 */
using System;
using System.Collections.Concurrent;
using NoiseTextures.Core;

namespace App.Dialogs
{
    // Small preview icons for the texture kinds, each rendered once and then cached.
    internal static class TextureBitmaps
    {
        private const int IconSize = 24;
        private static System.Drawing.Bitmap noiseBitmap, voronoiBitmap, whiteNoiseBitmap, gaborBitmap, waveBitmap, magicBitmap, gradientBitmap, checkerBitmap, brickBitmap, flatBitmap;

        /// <summary>
        /// Unlike the properties below, this one stores nothing in a field here and returns
        /// whatever Palette.LoadBitmap gives on each call.
        /// </summary>
        public static System.Drawing.Bitmap CreateIcon => Palette.LoadBitmap(Precision.Extreme, IconSize);

        /// <summary>
        /// The first call renders and stores the icon, and later calls return the same bitmap.
        /// </summary>
        public static System.Drawing.Bitmap NoiseBitmap => noiseBitmap ?? (noiseBitmap = Render(SampleNoise));
        public static System.Drawing.Bitmap VoronoiBitmap => voronoiBitmap ?? (voronoiBitmap = Render(SampleVoronoi));
        public static System.Drawing.Bitmap WhiteNoiseBitmap => whiteNoiseBitmap ?? (whiteNoiseBitmap = Render(SampleWhiteNoise));
        public static System.Drawing.Bitmap GaborBitmap => gaborBitmap ?? (gaborBitmap = Render(SampleGabor));
        public static System.Drawing.Bitmap WaveBitmap => waveBitmap ?? (waveBitmap = Render(SampleWave));
        public static System.Drawing.Bitmap MagicBitmap => magicBitmap ?? (magicBitmap = Render(SampleMagic));
        public static System.Drawing.Bitmap GradientBitmap => gradientBitmap ?? (gradientBitmap = Render(SampleGradient));
        public static System.Drawing.Bitmap CheckerBitmap => checkerBitmap ?? (checkerBitmap = Render(SampleChecker));

        public static System.Drawing.Bitmap BrickBitmap => brickBitmap ?? (brickBitmap = Render(SampleBrick));
        public static System.Drawing.Bitmap FlatBitmap => flatBitmap ?? (flatBitmap = Render(SampleFlat));

        /// <summary>
        /// Stretches value around pivot by gain and clamps the result to [0, 1]: with pivot 0.5 and
        /// gain 2.2, a value of 0.7 gives 0.94 and 0.8 gives 1.0.
        /// </summary>
        private static double Contrast(double value, double pivot, double gain) => Math.Max(0.0, Math.Min(1.0, (value - pivot) * gain + pivot));

        /// <summary>
        /// Copies the scalar into the three colour channels, which makes a grey pixel.
        /// </summary>
        private static System.Drawing.Bitmap Render(Func<double, double, double> sample) => Render((s, t) => { double value = sample(s, t); return new Vec4(value, value, value, 0.0); });

        /// <summary>
        /// When rendering throws, the exception is logged and the partly drawn bitmap is still
        /// returned, so the property caches it as well.
        /// </summary>
        private static System.Drawing.Bitmap Render(Func<double, double, Vec4> sample)
        {
            System.Drawing.Bitmap icon = new System.Drawing.Bitmap(IconSize, IconSize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            try
            {
                using System.Drawing.Bitmap pixels = new System.Drawing.Bitmap(IconSize, IconSize, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                for (int row = 0; row < IconSize; row++)
                    for (int column = 0; column < IconSize; column++)
                    {
                        // Pixels are sampled at their centres with v flipped so that v grows
                        // upward: row 0 gives v = 1 - 0.5/24 ≈ 0.979, and column 0 gives u ≈
                        // 0.021.
                        Vec4 color = sample((column + 0.5) / IconSize, 1.0 - (row + 0.5) / IconSize);
                        // Alpha is always 255 here; the icon's transparency comes only from the
                        // area outside the rounded path.
                        pixels.SetPixel(column, row, System.Drawing.Color.FromArgb(255, ToByte(color.X), ToByte(color.Y), ToByte(color.Z)));
                    }
                using System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(icon);
                using System.Drawing.Drawing2D.GraphicsPath path = RoundedRect(new System.Drawing.RectangleF(1.5f, 1.5f, IconSize - 3f, IconSize - 3f), 4f);
                using System.Drawing.TextureBrush brush = new System.Drawing.TextureBrush(pixels);
                using System.Drawing.Pen pen = new System.Drawing.Pen(Palette.Foreground, 1.2f);
                graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
                graphics.Clear(System.Drawing.Color.Transparent);
                graphics.FillPath(brush, path);
                graphics.DrawPath(pen, path);
            }
            catch (Exception ex) { Logger.LogException(ex); }
            return icon;
        }

        /// <summary>
        /// Clamps to [0, 1] before scaling, so out-of-range samples saturate; 0.5 gives 127.5,
        /// which rounds to the even value 128.
        /// </summary>
        private static int ToByte(double value) => (int)Math.Round(Math.Max(0.0, Math.Min(1.0, value)) * 255.0);

        private static System.Drawing.Drawing2D.GraphicsPath RoundedRect(System.Drawing.RectangleF bounds, float radius)
        {
            System.Drawing.Drawing2D.GraphicsPath path = new System.Drawing.Drawing2D.GraphicsPath();
            float diameter = radius * 2f;
            // The four quarter arcs run clockwise from the top-left corner, and each arc's start
            // joins the previous arc's end with a straight edge.
            path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180f, 90f);
            path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270f, 90f);
            path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
            path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
            path.CloseFigure();
            return path;
        }

        private static double SampleNoise(double u, double v)
        {
            NoiseSettings settings = NoiseSettings.Default;
            settings.Dimensions = Dimensions.D2;
            settings.Scale = 3.2;
            settings.Detail = 3.0;
            settings.Roughness = 0.55;
            return Contrast(NoiseTexture.Evaluate(in settings, new Vec4(u, v, 0.0, 0.0), 0.0, false, out _), 0.5, 2.2);
        }

        private static double SampleVoronoi(double u, double v)
        {
            VoronoiSettings settings = VoronoiSettings.Default;
            settings.Dimensions = Dimensions.D2;
            settings.Scale = 3.0;
            settings.Seed = 3;
            return Math.Min(1.0, Voronoi.Evaluate(in settings, new Vec4(u, v, 0.0, 0.0), 0.0).Distance * 1.25);
        }

        private static double SampleWhiteNoise(double u, double v)
        {
            // Flooring u and v times 8 gives an 8 by 8 grid of flat cells, each 3 pixels wide.
            return WhiteNoise.Evaluate(Dimensions.D2, new Vec4(Math.Floor(u * 8.0), Math.Floor(v * 8.0), 0.0, 0.0), 0.0, 5, false, out _);
        }

        private static double SampleGabor(double u, double v)
        {
            GaborSettings settings = GaborSettings.Default;
            settings.Scale = 2.5;
            settings.Frequency = 2.5;
            settings.Seed = 2;
            return Contrast(Gabor.Evaluate(in settings, new Vec4(u, v, 0.0, 0.0)).Value, 0.5, 2.5);
        }

        private static double SampleWave(double u, double v)
        {
            WaveSettings settings = WaveSettings.Default;
            settings.Type = WaveType.Rings;
            settings.RingsDirection = WaveRingsDirection.Z;
            settings.Scale = 0.35;
            settings.Distortion = 3.0;
            settings.Detail = 2.0;
            settings.DetailScale = 2.0;
            // Coordinates are shifted by -0.5 so that the centre of the icon sits at the origin.
            return Patterns.Wave(in settings, new Vec4(u - 0.5, v - 0.5, 0.3, 0.0));
        }

        private static Vec4 SampleMagic(double u, double v) => Patterns.Magic(new Vec4(u, v, 0.2, 0.0), 1.2, 2, 1.0);

        private static double SampleGradient(double u, double v) => Patterns.Gradient(new Vec4(u, v, 0.0, 0.0), GradientType.Diagonal);

        /// <summary>
        /// Maps the pattern's result x to 0.2 + 0.6x, so 0 gives 0.2 and 1 gives 0.8.
        /// </summary>
        private static double SampleChecker(double u, double v) => 0.2 + 0.6 * Patterns.Checker(new Vec4(u, v, 0.5, 0.0), 3.0);

        private static Vec4 SampleBrick(double u, double v)
        {
            BrickSettings settings = BrickSettings.Default;
            settings.Scale = 1.6;
            settings.MortarSize = 0.035;
            BrickResult brick = Patterns.Brick(in settings, new Vec4(u, v, 0.0, 0.0));
            // Blends a reddish tinted brick colour toward 0.85 grey by the mortar amount: mortar 1
            // gives (0.85, 0.85, 0.85), while mortar 0 with tint 1 gives 0.9 times (0.78, 0.36,
            // 0.25).
            double tint = 0.55 + 0.35 * brick.Tint;
            double mortar = brick.Mortar;
            return new Vec4(tint * 0.78 * (1.0 - mortar) + 0.85 * mortar, tint * 0.36 * (1.0 - mortar) + 0.85 * mortar, tint * 0.25 * (1.0 - mortar) + 0.85 * mortar, 0.0);
        }

        /// <summary>
        /// Red follows u, green follows v and blue is fixed at 0.15.
        /// </summary>
        private static Vec4 SampleFlat(double u, double v) => new Vec4(u, v, 0.15, 0.0);
    }
}
