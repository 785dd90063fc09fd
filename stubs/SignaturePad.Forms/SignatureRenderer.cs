// Stand-in for SignaturePad.Forms' rendering: draws the pad's strokes as round-capped lines onto an RGBA canvas.
using System;
using System.Linq;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    internal sealed class RgbaCanvas
    {
        public RgbaCanvas(int width, int height)
        {
            Width = width;
            Height = height;
            Pixels = new byte[width * height * 4];
        }

        public int Width { get; }
        public int Height { get; }
        /// <summary>Row-major RGBA, 4 bytes a pixel.</summary>
        public byte[] Pixels { get; }

        public void Fill(byte r, byte g, byte b, byte a)
        {
            for (int i = 0; i < Pixels.Length; i += 4)
            {
                Pixels[i] = r; Pixels[i + 1] = g; Pixels[i + 2] = b; Pixels[i + 3] = a;
            }
        }
    }

    internal static class SignatureRenderer
    {
        const int MaxSide = 2048;

        public static RgbaCanvas Draw(Point[][] strokes, float strokeWidth, Color strokeColor, Color background,
            SignatureImageFormat format, bool crop, double viewWidth, double viewHeight)
        {
            double half = Math.Max(strokeWidth, 1f) / 2.0;
            var all = strokes.SelectMany(s => s).ToArray();
            double minX, minY, maxX, maxY;
            if (crop || viewWidth <= 0 || viewHeight <= 0)
            {
                minX = all.Min(p => p.X) - half; minY = all.Min(p => p.Y) - half;
                maxX = all.Max(p => p.X) + half; maxY = all.Max(p => p.Y) + half;
            }
            else
            {
                minX = 0; minY = 0; maxX = viewWidth; maxY = viewHeight;
            }
            int width = Math.Min(MaxSide, Math.Max(1, (int)Math.Ceiling(maxX - minX)));
            int height = Math.Min(MaxSide, Math.Max(1, (int)Math.Ceiling(maxY - minY)));

            var canvas = new RgbaCanvas(width, height);
            if (background != Color.Default && background.A > 0)
                canvas.Fill(ToByte(background.R), ToByte(background.G), ToByte(background.B), ToByte(background.A));
            else if (format == SignatureImageFormat.Jpeg)
                canvas.Fill(255, 255, 255, 255);
            else
                canvas.Fill(255, 255, 255, 0);

            Color ink = strokeColor == Color.Default ? Color.Black : strokeColor;
            byte r = ToByte(ink.R), g = ToByte(ink.G), b = ToByte(ink.B);
            foreach (var stroke in strokes)
            {
                if (stroke.Length == 1)
                    Dot(canvas, stroke[0].X - minX, stroke[0].Y - minY, half, r, g, b);
                for (int i = 1; i < stroke.Length; i++)
                    Segment(canvas, stroke[i - 1].X - minX, stroke[i - 1].Y - minY, stroke[i].X - minX, stroke[i].Y - minY, half, r, g, b);
            }
            return canvas;
        }

        static byte ToByte(double component) => (byte)Math.Round(Math.Min(Math.Max(component, 0), 1) * 255);

        static void Segment(RgbaCanvas c, double x0, double y0, double x1, double y1, double half, byte r, byte g, byte b)
        {
            double length = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
            int steps = Math.Max(1, (int)Math.Ceiling(length * 2));
            for (int i = 0; i <= steps; i++)
            {
                double t = (double)i / steps;
                Dot(c, x0 + (x1 - x0) * t, y0 + (y1 - y0) * t, half, r, g, b);
            }
        }

        static void Dot(RgbaCanvas c, double cx, double cy, double radius, byte r, byte g, byte b)
        {
            int x0 = Math.Max(0, (int)Math.Floor(cx - radius)), x1 = Math.Min(c.Width - 1, (int)Math.Ceiling(cx + radius));
            int y0 = Math.Max(0, (int)Math.Floor(cy - radius)), y1 = Math.Min(c.Height - 1, (int)Math.Ceiling(cy + radius));
            double r2 = Math.Max(radius * radius, 0.25);
            for (int y = y0; y <= y1; y++)
                for (int x = x0; x <= x1; x++)
                {
                    double dx = x + 0.5 - cx, dy = y + 0.5 - cy;
                    if (dx * dx + dy * dy > r2)
                        continue;
                    int i = (y * c.Width + x) * 4;
                    c.Pixels[i] = r; c.Pixels[i + 1] = g; c.Pixels[i + 2] = b; c.Pixels[i + 3] = 255;
                }
        }
    }
}
