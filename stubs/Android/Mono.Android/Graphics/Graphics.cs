// Stand-in for Android.Graphics: Color (ARGB packing), Paint, Rect/RectF, Path, Picture, Canvas,
// shaders and filters, Typeface, Bitmap/BitmapFactory. Canvas and Picture record what is drawn
// (Canvas.Operations) instead of rasterising; bitmaps are real images backed by SkiaSharp (the
// library Android itself draws with), so decoding, scaling, rotating and JPEG/PNG output work.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        readonly int argb;
        public Color(int argb) { this.argb = argb; }
        public Color(uint argb) { this.argb = unchecked((int)argb); }
        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(int r, int g, int b, int a) { argb = unchecked((int)((uint)(a & 0xFF) << 24 | (uint)(r & 0xFF) << 16 | (uint)(g & 0xFF) << 8 | (uint)(b & 0xFF))); }
        public Color(byte r, byte g, byte b, byte a) : this((int)r, g, b, a) { }

        public byte A => (byte)((uint)argb >> 24);
        public byte R => (byte)(argb >> 16);
        public byte G => (byte)(argb >> 8);
        public byte B => (byte)argb;
        public int ToArgb() => argb;

        public static implicit operator int(Color c) => c.argb;
        public static explicit operator Color(int argb) => new Color(argb);
        public static bool operator ==(Color a, Color b) => a.argb == b.argb;
        public static bool operator !=(Color a, Color b) => a.argb != b.argb;
        public bool Equals(Color other) => argb == other.argb;
        public override bool Equals(object obj) => obj is Color c && c.argb == argb;
        public override int GetHashCode() => argb;
        public override string ToString() => "#" + ((uint)argb).ToString("X8");

        public static int GetAlphaComponent(int color) => (int)((uint)color >> 24);
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;
        public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
        public static Color Rgb(int r, int g, int b) => new Color(r, g, b);

        /// <summary>"#RRGGBB", "#AARRGGBB" or one of Android's colour names; anything else is an error.</summary>
        public static Color ParseColor(string colorString)
        {
            if (string.IsNullOrEmpty(colorString)) throw new ArgumentException("Unknown color");
            if (colorString[0] == '#')
            {
                var hex = colorString.Substring(1);
                if ((hex.Length == 6 || hex.Length == 8) && uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v))
                    return new Color(hex.Length == 6 ? v | 0xFF000000 : v);
                throw new ArgumentException("Unknown color");
            }
            switch (colorString.ToLowerInvariant())
            {
                case "black": return Black; case "darkgray": case "darkgrey": return new Color(0xFF444444);
                case "gray": case "grey": return Gray; case "lightgray": case "lightgrey": return new Color(0xFFCCCCCC);
                case "white": return White; case "red": return Red; case "green": return new Color(0xFF00FF00);
                case "blue": return new Color(0xFF0000FF); case "yellow": return new Color(0xFFFFFF00);
                case "cyan": case "aqua": return new Color(0xFF00FFFF); case "magenta": case "fuchsia": return new Color(0xFFFF00FF);
                case "lime": return new Color(0xFF00FF00); case "maroon": return new Color(0xFF800000); case "navy": return new Color(0xFF000080);
                case "olive": return new Color(0xFF808000); case "purple": return new Color(0xFF800080); case "silver": return new Color(0xFFC0C0C0);
                case "teal": return new Color(0xFF008080); case "transparent": return Transparent;
                default: throw new ArgumentException("Unknown color");
            }
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(0xFF000000);
        public static Color White => new Color(0xFFFFFFFF);
        public static Color Gray => new Color(0xFF888888);
        public static Color DarkGray => new Color(0xFF444444);
        public static Color LightGray => new Color(0xFFCCCCCC);
        public static Color Red => new Color(0xFFFF0000);
        public static Color Green => new Color(0xFF00FF00);
        public static Color Blue => new Color(0xFF0000FF);
        public static Color Yellow => new Color(0xFFFFFF00);
        public static Color Wheat => new Color(0xFFF5DEB3);
    }

    [Flags]
    public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32 }

    public class Paint : Java.Lang.Object
    {
        public sealed class Style : Java.Lang.Object { Style(string n) { Name = n; } public string Name { get; } public override string ToString() => Name; public static readonly Style Fill = new Style("FILL"), Stroke = new Style("STROKE"), FillAndStroke = new Style("FILL_AND_STROKE"); }
        public sealed class Cap : Java.Lang.Object { Cap(string n) { Name = n; } public string Name { get; } public override string ToString() => Name; public static readonly Cap Butt = new Cap("BUTT"), Round = new Cap("ROUND"), Square = new Cap("SQUARE"); }
        public sealed class Join : Java.Lang.Object { Join(string n) { Name = n; } public string Name { get; } public override string ToString() => Name; public static readonly Join Miter = new Join("MITER"), Round = new Join("ROUND"), Bevel = new Join("BEVEL"); }
        public sealed class Align : Java.Lang.Object { Align(string n) { Name = n; } public string Name { get; } public static readonly Align Left = new Align("LEFT"), Center = new Align("CENTER"), Right = new Align("RIGHT"); }

        Color color = Color.Black;

        public Paint() { }
        public Paint(PaintFlags flags) { Flags = flags; }
        public Paint(Paint other) { if (other != null) CopyFrom(other); }

        public PaintFlags Flags { get; set; }
        /// <summary>Setting the colour sets the alpha too (Android keeps alpha inside the colour).</summary>
        public Color Color { get => color; set => color = value; }
        public int Alpha { get => color.A; set => color = new Color(color.R, color.G, color.B, Math.Clamp(value, 0, 255)); }
        public float StrokeWidth { get; set; }
        public float StrokeMiter { get; set; } = 4f;
        public Cap StrokeCap { get; set; } = Cap.Butt;
        public Join StrokeJoin { get; set; } = Join.Miter;
        public float TextSize { get; set; } = 12f;
        public Align TextAlign { get; set; } = Align.Left;
        public Typeface Typeface { get; private set; }
        public bool Dither { get => (Flags & PaintFlags.Dither) != 0; set => Flags = value ? Flags | PaintFlags.Dither : Flags & ~PaintFlags.Dither; }
        public bool AntiAlias { get => (Flags & PaintFlags.AntiAlias) != 0; set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
        public Shader Shader { get; private set; }
        public ColorFilter ColorFilter { get; private set; }
        public MaskFilter MaskFilter { get; private set; }
        public Style GetStyle() => style;
        Style style = Style.Fill;

        public void SetStyle(Style value) => style = value ?? Style.Fill;
        public Shader SetShader(Shader shader) { Shader = shader; return shader; }
        public ColorFilter SetColorFilter(ColorFilter filter) { ColorFilter = filter; return filter; }
        public MaskFilter SetMaskFilter(MaskFilter filter) { MaskFilter = filter; return filter; }
        public Typeface SetTypeface(Typeface typeface) { Typeface = typeface; return typeface; }
        public void SetARGB(int a, int r, int g, int b) => color = new Color(r, g, b, a);

        public void Reset()
        {
            Flags = 0; color = Color.Black; StrokeWidth = 0; StrokeMiter = 4f; StrokeCap = Cap.Butt; StrokeJoin = Join.Miter;
            TextSize = 12f; TextAlign = Align.Left; Typeface = null; Shader = null; ColorFilter = null; MaskFilter = null; style = Style.Fill;
        }

        public void Set(Paint src) => CopyFrom(src);

        void CopyFrom(Paint o)
        {
            Flags = o.Flags; color = o.color; StrokeWidth = o.StrokeWidth; StrokeMiter = o.StrokeMiter; StrokeCap = o.StrokeCap; StrokeJoin = o.StrokeJoin;
            TextSize = o.TextSize; TextAlign = o.TextAlign; Typeface = o.Typeface; Shader = o.Shader; ColorFilter = o.ColorFilter; MaskFilter = o.MaskFilter; style = o.style;
        }

        /// <summary>Approximate text metrics (no font engine): glyphs half an em wide, one em high.</summary>
        public float MeasureText(string text) => (text?.Length ?? 0) * TextSize * 0.5f;

        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            int n = Math.Max(0, end - start);
            bounds.Set(0, (int)-Math.Ceiling(TextSize * 0.75f), (int)Math.Ceiling(n * TextSize * 0.5f), (int)Math.Ceiling(TextSize * 0.25f));
        }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public Rect(Rect r) { if (r != null) Set(r.Left, r.Top, r.Right, r.Bottom); }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
        public int CenterX() => (Left + Right) >> 1;
        public int CenterY() => (Top + Bottom) >> 1;
        public bool IsEmpty => Left >= Right || Top >= Bottom;
        public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public void Set(Rect r) => Set(r.Left, r.Top, r.Right, r.Bottom);
        public void SetEmpty() => Set(0, 0, 0, 0);
        public void Offset(int dx, int dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
        public bool Contains(int x, int y) => Left < Right && Top < Bottom && x >= Left && x < Right && y >= Top && y < Bottom;
        public override bool Equals(object obj) => obj is Rect r && r.Left == Left && r.Top == Top && r.Right == Right && r.Bottom == Bottom;
        public override int GetHashCode() => HashCode.Combine(Left, Top, Right, Bottom);
        public override string ToString() => $"Rect({Left}, {Top} - {Right}, {Bottom})";
    }

    public class RectF : Java.Lang.Object
    {
        public RectF() { }
        public RectF(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public RectF(Rect r) { Left = r.Left; Top = r.Top; Right = r.Right; Bottom = r.Bottom; }
        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
        public float Width() => Right - Left;
        public float Height() => Bottom - Top;
        public float CenterX() => (Left + Right) * 0.5f;
        public float CenterY() => (Top + Bottom) * 0.5f;
        public bool IsEmpty => !(Left < Right && Top < Bottom);
        public void Set(float left, float top, float right, float bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public override string ToString() => $"RectF({Left}, {Top}, {Right}, {Bottom})";
    }

    public class PointF : Java.Lang.Object
    {
        public PointF() { }
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>A path kept as its list of commands (e.g. "M 0 0", "L 10 0", "C ...", "Q ...", "Z").</summary>
    public class Path : Java.Lang.Object
    {
        public sealed class FillType : Java.Lang.Object { FillType(string n) { Name = n; } public string Name { get; } public override string ToString() => Name; public static readonly FillType Winding = new FillType("WINDING"), EvenOdd = new FillType("EVEN_ODD"), InverseWinding = new FillType("INVERSE_WINDING"), InverseEvenOdd = new FillType("INVERSE_EVEN_ODD"); }

        public Path() { }
        public Path(Path src) { if (src != null) { Commands.AddRange(src.Commands); fill = src.fill; } }
        public List<string> Commands { get; } = new List<string>();
        FillType fill = FillType.Winding;
        public FillType GetFillType() => fill;
        public void SetFillType(FillType ft) => fill = ft;
        public bool IsEmpty => Commands.Count == 0;
        public void Reset() => Commands.Clear();
        public void MoveTo(float x, float y) => Add("M", x, y);
        public void LineTo(float x, float y) => Add("L", x, y);
        public void QuadTo(float x1, float y1, float x2, float y2) => Add("Q", x1, y1, x2, y2);
        public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => Add("C", x1, y1, x2, y2, x3, y3);
        public void Close() => Commands.Add("Z");
        public void Transform(Matrix matrix)
        {
            for (int i = 0; i < Commands.Count; i++)
            {
                var parts = Commands[i].Split(' ');
                if (parts.Length < 3) continue;
                var pts = new float[parts.Length - 1];
                for (int k = 1; k < parts.Length; k++) pts[k - 1] = float.Parse(parts[k], CultureInfo.InvariantCulture);
                matrix.MapPoints(pts);
                Commands[i] = parts[0] + " " + string.Join(" ", Array.ConvertAll(pts, p => p.ToString(CultureInfo.InvariantCulture)));
            }
        }
        void Add(string op, params float[] v) => Commands.Add(op + " " + string.Join(" ", Array.ConvertAll(v, p => p.ToString(CultureInfo.InvariantCulture))));
    }

    /// <summary>A recording of drawing commands; drawing the picture replays them into the canvas.</summary>
    public class Picture : Java.Lang.Object
    {
        Canvas recording;
        public int Width { get; private set; }
        public int Height { get; private set; }
        public IReadOnlyList<string> Operations => recording?.Operations ?? Array.Empty<string>();
        public Canvas BeginRecording(int width, int height) { Width = width; Height = height; recording = new Canvas(width, height); return recording; }
        public void EndRecording() { }
        public void Draw(Canvas canvas) { if (recording != null) canvas.Replay(recording); }
    }

    public class Canvas : Java.Lang.Object
    {
        readonly List<string> ops = new List<string>();
        readonly Stack<Matrix> saved = new Stack<Matrix>();
        Matrix current = new Matrix();
        readonly Bitmap bitmap;

        public Canvas() { }
        public Canvas(Bitmap bitmap) { this.bitmap = bitmap; Width = bitmap.Width; Height = bitmap.Height; Density = bitmap.Density; }
        internal Canvas(int width, int height) { Width = width; Height = height; }

        public int Width { get; }
        public int Height { get; }
        public int Density { get; set; } = 160;
        public bool IsHardwareAccelerated => false;
        public int SaveCount => saved.Count + 1;
        /// <summary>What was drawn, one line per call (stand-in view for tests).</summary>
        public IReadOnlyList<string> Operations => ops;

        public Matrix Matrix { get => new Matrix(current); set => current = new Matrix(value); }

        public int Save() { saved.Push(new Matrix(current)); return saved.Count; }
        public void Restore() { if (saved.Count > 0) current = saved.Pop(); }
        public void RestoreToCount(int saveCount) { while (saved.Count >= Math.Max(1, saveCount)) current = saved.Pop(); }
        public void Translate(float dx, float dy) => current.PreTranslate(dx, dy);
        public void Scale(float sx, float sy) => current.PreScale(sx, sy);
        public void Rotate(float degrees) => current.PreRotate(degrees);
        public void Concat(Matrix matrix) => current.PreConcat(matrix);
        public bool ClipRect(Rect rect) { ops.Add($"clipRect {rect}"); return true; }
        public bool GetClipBounds(Rect bounds) { bounds.Set(0, 0, Width, Height); return Width > 0 && Height > 0; }

        public void DrawColor(Color color) { ops.Add("drawColor " + color); if (bitmap != null) bitmap.Fill(color); }
        public void DrawPaint(Paint paint) => ops.Add("drawPaint " + paint.Color + (paint.Shader != null ? " shader" : ""));
        public void DrawText(string text, float x, float y, Paint paint) => ops.Add($"drawText \"{text}\" {x} {y}");
        public void DrawPath(Path path, Paint paint) => ops.Add("drawPath " + string.Join(" ", path.Commands));
        public void DrawRect(RectF rect, Paint paint) => ops.Add("drawRect " + rect);
        public void DrawRect(Rect rect, Paint paint) => ops.Add("drawRect " + rect);
        public void DrawCircle(float cx, float cy, float radius, Paint paint) => ops.Add($"drawCircle {cx} {cy} {radius}");
        public void DrawLine(float x0, float y0, float x1, float y1, Paint paint) => ops.Add($"drawLine {x0} {y0} {x1} {y1}");
        public void DrawBitmap(Bitmap bmp, float left, float top, Paint paint) { ops.Add($"drawBitmap {bmp.Width}x{bmp.Height} {left} {top}"); bitmap?.DrawBitmap(bmp, left, top); }
        public void DrawBitmap(Bitmap bmp, Rect src, Rect dst, Paint paint) => ops.Add($"drawBitmap {bmp.Width}x{bmp.Height} {dst}");
        public void DrawPicture(Picture picture) { ops.Add("drawPicture"); picture.Draw(this); }
        public void DrawPicture(Picture picture, Rect dst) { ops.Add("drawPicture " + dst); picture.Draw(this); }
        public void DrawPicture(Picture picture, RectF dst) { ops.Add("drawPicture " + dst); picture.Draw(this); }

        internal void Replay(Canvas recorded) => ops.AddRange(recorded.ops);
    }

    public class Shader : Java.Lang.Object
    {
        public sealed class TileMode : Java.Lang.Object { TileMode(string n) { Name = n; } public string Name { get; } public override string ToString() => Name; public static readonly TileMode Clamp = new TileMode("CLAMP"), Repeat = new TileMode("REPEAT"), Mirror = new TileMode("MIRROR"); }
        public Matrix LocalMatrix { get; private set; }
        public void SetLocalMatrix(Matrix m) => LocalMatrix = m == null ? null : new Matrix(m);
    }

    public class LinearGradient : Shader
    {
        public LinearGradient(float x0, float y0, float x1, float y1, int color0, int color1, TileMode tile)
            : this(x0, y0, x1, y1, new[] { color0, color1 }, null, tile) { }
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        { X0 = x0; Y0 = y0; X1 = x1; Y1 = y1; Colors = colors; Positions = positions; Tile = tile; }
        public float X0 { get; } public float Y0 { get; } public float X1 { get; } public float Y1 { get; }
        public int[] Colors { get; }
        public float[] Positions { get; }
        public TileMode Tile { get; }
    }

    public class RadialGradient : Shader
    {
        public RadialGradient(float centerX, float centerY, float radius, int[] colors, float[] stops, TileMode tileMode)
        { CenterX = centerX; CenterY = centerY; Radius = radius; Colors = colors; Stops = stops; Tile = tileMode; }
        public float CenterX { get; } public float CenterY { get; } public float Radius { get; }
        public int[] Colors { get; } public float[] Stops { get; } public TileMode Tile { get; }
    }

    public class MaskFilter : Java.Lang.Object { }

    public class BlurMaskFilter : MaskFilter
    {
        public sealed class Blur : Java.Lang.Object { Blur(string n) { Name = n; } public string Name { get; } public static readonly Blur Normal = new Blur("NORMAL"), Solid = new Blur("SOLID"), Outer = new Blur("OUTER"), Inner = new Blur("INNER"); }
        public BlurMaskFilter(float radius, Blur style) { Radius = radius; Style = style; }
        public float Radius { get; }
        public Blur Style { get; }
    }

    public class ColorFilter : Java.Lang.Object { }

    public class PorterDuffColorFilter : ColorFilter
    {
        public PorterDuffColorFilter(Color color, PorterDuff.Mode mode) { Color = color; Mode = mode; }
        public Color Color { get; }
        public PorterDuff.Mode Mode { get; }
    }

    public static class PorterDuff
    {
        public sealed class Mode : Java.Lang.Object { Mode(string n) { Name = n; } public string Name { get; } public static readonly Mode SrcIn = new Mode("SRC_IN"), SrcAtop = new Mode("SRC_ATOP"), Multiply = new Mode("MULTIPLY"); }
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string source) { Source = source; }
        /// <summary>Where the face came from (asset path or family name); no glyphs are loaded.</summary>
        public string Source { get; }
        public static Typeface Default { get; } = new Typeface("sans-serif");
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path) => new Typeface(path);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(familyName);
    }

    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    /// <summary>A real image (SkiaSharp pixels).</summary>
    public sealed class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object { Config(string n) { Name = n; } public string Name { get; } public static readonly Config Argb8888 = new Config("ARGB_8888"), Rgb565 = new Config("RGB_565"), Alpha8 = new Config("ALPHA_8"); }
        public sealed class CompressFormat : Java.Lang.Object { CompressFormat(string n, SKEncodedImageFormat f) { Name = n; Format = f; } public string Name { get; } internal SKEncodedImageFormat Format { get; } public static readonly CompressFormat Jpeg = new CompressFormat("JPEG", SKEncodedImageFormat.Jpeg), Png = new CompressFormat("PNG", SKEncodedImageFormat.Png), Webp = new CompressFormat("WEBP", SKEncodedImageFormat.Webp); }

        internal SKBitmap Pixels { get; private set; }

        internal Bitmap(SKBitmap pixels) { Pixels = pixels; }

        public int Width => Pixels?.Width ?? 0;
        public int Height => Pixels?.Height ?? 0;
        public int Density { get; set; } = 160;
        public bool IsRecycled => Pixels == null;
        public int ByteCount => Pixels?.ByteCount ?? 0;

        public void Recycle() { Pixels?.Dispose(); Pixels = null; }
        protected override void Dispose(bool disposing) { if (disposing) Recycle(); }

        public Bitmap Copy(Config config, bool isMutable) => Pixels == null ? null : new Bitmap(Pixels.Copy()) { Density = Density };

        public int GetPixel(int x, int y) { var c = Pixels.GetPixel(x, y); return new Color(c.Red, c.Green, c.Blue, c.Alpha); }

        /// <summary>Encodes the image into the stream (quality 0-100 for JPEG).</summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            if (Pixels == null) throw new InvalidOperationException("Can't compress a recycled bitmap");
            using var image = SKImage.FromBitmap(Pixels);
            using var data = image.Encode(format.Format, Math.Clamp(quality, 0, 100));
            if (data == null) return false;
            data.SaveTo(stream);
            return true;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("width and height must be > 0");
            var bmp = new SKBitmap(width, height, SKColorType.Rgba8888, SKAlphaType.Premul);
            bmp.Erase(SKColors.Transparent);
            return new Bitmap(bmp);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0) throw new ArgumentException("width and height must be > 0");
            var info = new SKImageInfo(dstWidth, dstHeight, SKColorType.Rgba8888, SKAlphaType.Premul);
            var scaled = src.Pixels.Resize(info, filter ? new SKSamplingOptions(SKFilterMode.Linear, SKMipmapMode.None) : new SKSamplingOptions(SKFilterMode.Nearest, SKMipmapMode.None));
            return new Bitmap(scaled) { Density = src.Density };
        }

        /// <summary>The (x, y, width, height) part of the source, transformed by the matrix (Android's rule: the result is the transformed bounds).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var mapped = new RectF(0, 0, width, height);
            var matrix = m ?? new Matrix();
            matrix.MapRect(mapped);
            int w = Math.Max(1, (int)Math.Round(mapped.Width())), h = Math.Max(1, (int)Math.Round(mapped.Height()));
            var result = new SKBitmap(w, h, SKColorType.Rgba8888, SKAlphaType.Premul);
            result.Erase(SKColors.Transparent);
            using (var canvas = new SKCanvas(result))
            {
                var v = new float[9];
                matrix.GetValues(v);
                var sk = new SKMatrix(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8]);
                sk = sk.PostConcat(SKMatrix.CreateTranslation(-mapped.Left, -mapped.Top));
                canvas.SetMatrix(sk);
                using var paint = new SKPaint { IsAntialias = filter };
                using var image = SKImage.FromBitmap(source.Pixels);
                canvas.DrawImage(image, SKRect.Create(x, y, width, height), SKRect.Create(0, 0, width, height), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest), paint);
            }
            return new Bitmap(result) { Density = source.Density };
        }

        internal void Fill(Color color) => Pixels?.Erase(new SKColor((uint)color.ToArgb()));

        internal void DrawBitmap(Bitmap other, float left, float top)
        {
            if (Pixels == null || other?.Pixels == null) return;
            using var canvas = new SKCanvas(Pixels);
            canvas.DrawBitmap(other.Pixels, left, top);
        }
    }

    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InScaled { get; set; } = true;
            public int InSampleSize { get; set; } = 1;
            public int InDensity { get; set; }
            public int InTargetDensity { get; set; }
            public bool InJustDecodeBounds { get; set; }
            public bool InMutable { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
        }

        /// <summary>Decodes PNG/JPEG/WebP/GIF/BMP data; null when the data is no image (as on Android).</summary>
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            if (data == null || length <= 0) return null;
            using var sk = SKData.CreateCopy(new ReadOnlySpan<byte>(data, offset, length));
            return Decode(sk, opts);
        }

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName)) return null;
            using var sk = SKData.Create(pathName);
            return sk == null ? null : Decode(sk, opts);
        }

        public static Bitmap DecodeStream(Stream stream)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            var bytes = ms.ToArray();
            return DecodeByteArray(bytes, 0, bytes.Length);
        }

        /// <summary>A drawable resource of the app: its file under Resources/drawable when shipped, else null.</summary>
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id)
        {
            var path = Android.Graphics.Drawables.ResourceDrawable.FileOf(id);
            return path == null ? null : DecodeFile(path);
        }

        static Bitmap Decode(SKData data, Options opts)
        {
            using var codec = SKCodec.Create(data);
            if (codec == null) return null;
            if (opts != null) { opts.OutWidth = codec.Info.Width; opts.OutHeight = codec.Info.Height; }
            if (opts?.InJustDecodeBounds == true) return null;
            var bmp = SKBitmap.Decode(codec);
            if (bmp == null) return null;
            int sample = opts == null ? 1 : Math.Max(1, opts.InSampleSize);
            if (sample > 1)
            {
                var info = new SKImageInfo(Math.Max(1, bmp.Width / sample), Math.Max(1, bmp.Height / sample), bmp.ColorType, bmp.AlphaType);
                var smaller = bmp.Resize(info, new SKSamplingOptions(SKFilterMode.Linear));
                bmp.Dispose();
                bmp = smaller;
            }
            if (opts != null) { opts.OutWidth = bmp.Width; opts.OutHeight = bmp.Height; }
            return new Bitmap(bmp) { Density = opts?.InDensity > 0 ? opts.InDensity : 160 };
        }
    }
}
