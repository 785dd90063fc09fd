// Stand-in for Android.Widget (TextView, EditText, Button, ImageView, Toast) and Android.Text.
// Widgets keep the text, hint, colours and sizes set on them; Toast records what was shown.
using System;
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        Toast(string text, ToastLength duration) { Text = text; Duration = duration; }
        public string Text { get; }
        public ToastLength Duration { get; }
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text, duration);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(resId.ToString(), duration);
        /// <summary>Shown toasts are listed in AndroidHost.Toasts.</summary>
        public void Show() => Android.App.AndroidHost.ShowToast(Text);
    }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public virtual string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? "";
                if (before != text) TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, before.Length, text.Length));
            }
        }
        public string Hint { get; set; }
        public Typeface Typeface { get; set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;
        public Color CurrentTextColor { get; private set; } = Color.Black;
        public Color CurrentHintTextColor { get; private set; } = Color.Gray;
        public float TextSize { get; set; } = 14f;
        public ComplexUnitType TextSizeUnit { get; private set; } = ComplexUnitType.Sp;
        public bool AllCaps { get; private set; }
        public Android.Text.TextPaint Paint { get; } = new Android.Text.TextPaint();

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        public void SetTextColor(Color color) { CurrentTextColor = color; Paint.Color = color; }
        public void SetHintTextColor(Color color) => CurrentHintTextColor = color;
        public void SetTextSize(ComplexUnitType unit, float size) { TextSizeUnit = unit; TextSize = size; Paint.TextSize = size; }
        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
        public void SetSingleLine(bool singleLine) { }
        public void SetMaxLines(int maxLines) { }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { }
        public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { }
        public void SetSelection(int index) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { }
        public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public Android.Graphics.Drawables.Drawable Drawable { get; private set; }
        public void SetImageDrawable(Android.Graphics.Drawables.Drawable drawable) => Drawable = drawable;
        public void SetImageBitmap(Bitmap bitmap) => Drawable = new Android.Graphics.Drawables.BitmapDrawable(Resources, bitmap);
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        /// <summary>The whole new text.</summary>
        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class TextPaint : Paint
    {
        public TextPaint() { }
        public TextPaint(PaintFlags flags) : base(flags) { }
    }

    public abstract class Layout : Java.Lang.Object
    {
        public enum Alignment { AlignNormal = 0, AlignOpposite = 1, AlignCenter = 2 }
        public abstract void Draw(Canvas canvas);
    }

    /// <summary>Text laid out in lines of at most the given width; drawing writes each line to the canvas.</summary>
    public class StaticLayout : Layout
    {
        readonly string text; readonly TextPaint paint; readonly int width;
        public StaticLayout(string source, TextPaint paint, int width, Alignment align, float spacingMult, float spacingAdd, bool includePad)
        { text = source ?? ""; this.paint = paint; this.width = width; }
        public int Width => width;
        public int LineCount => Math.Max(1, text.Split('\n').Length);
        public int Height => (int)Math.Ceiling(LineCount * paint.TextSize * 1.2f);
        public override void Draw(Canvas canvas)
        {
            var lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++) canvas.DrawText(lines[i], 0, (i + 1) * paint.TextSize, paint);
        }
    }
}

namespace Android.Util
{
    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public interface IAttributeSet : Android.Runtime.IJavaObject
    {
        int AttributeCount { get; }
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public DisplayMetrics()
        {
            WidthPixels = Android.Views.Display.WidthPixels;
            HeightPixels = Android.Views.Display.HeightPixels;
            Density = ScaledDensity = Android.Views.Display.Density;
            DensityDpi = (int)(Density * 160);
        }
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
        public float ScaledDensity { get; set; }
        public int DensityDpi { get; set; }
    }

    /// <summary>Logcat: lines go to standard error with the level and tag.</summary>
    public static class Log
    {
        public static int Error(string tag, string msg) => Write("E", tag, msg);
        public static int Warn(string tag, string msg) => Write("W", tag, msg);
        public static int Info(string tag, string msg) => Write("I", tag, msg);
        public static int Debug(string tag, string msg) => Write("D", tag, msg);
        static int Write(string level, string tag, string msg)
        {
            var line = $"{level}/{tag}: {msg}";
            Console.Error.WriteLine(line);
            return line.Length;
        }
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) => unit switch
        {
            ComplexUnitType.Px => value,
            ComplexUnitType.Dip => value * metrics.Density,
            ComplexUnitType.Sp => value * metrics.ScaledDensity,
            ComplexUnitType.Pt => value * metrics.DensityDpi / 72f,
            ComplexUnitType.In => value * metrics.DensityDpi,
            ComplexUnitType.Mm => value * metrics.DensityDpi / 25.4f,
            _ => value,
        };
    }
}
