// Stand-in for Android.Graphics.Drawables: the Drawable base (bounds, state, callback,
// invalidation as Android does them) and the simple drawables the app builds.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.Views;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public interface ICallback : Android.Runtime.IJavaObject
        {
            void InvalidateDrawable(Drawable who);
            void ScheduleDrawable(Drawable who, Action what, long when);
            void UnscheduleDrawable(Drawable who, Action what);
        }

        WeakReference<ICallback> callback;
        int[] state = Array.Empty<int>();

        protected Drawable() { }
        protected Drawable(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Rect Bounds { get; private set; } = new Rect();
        public virtual bool AutoMirrored { get; set; }
        public virtual bool IsStateful => false;
        public virtual int Opacity => -3; // PixelFormat.Translucent
        public virtual int IntrinsicWidth => -1;
        public virtual int IntrinsicHeight => -1;
        public LayoutDirection LayoutDirection { get; private set; }
        public int InvalidateCount { get; private set; }

        public abstract void Draw(Canvas canvas);
        public abstract void SetAlpha(int alpha);
        public abstract void SetColorFilter(ColorFilter colorFilter);

        /// <summary>Stores the bounds; OnBoundsChange runs only when they change.</summary>
        public virtual void SetBounds(int left, int top, int right, int bottom)
        {
            var old = Bounds;
            if (old.Left == left && old.Top == top && old.Right == right && old.Bottom == bottom) return;
            Bounds = new Rect(left, top, right, bottom);
            InvalidateSelf();
            OnBoundsChange(Bounds);
        }
        public void SetBounds(Rect bounds) => SetBounds(bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
        protected virtual void OnBoundsChange(Rect bounds) { }

        public virtual bool GetPadding(Rect padding) { padding.Set(0, 0, 0, 0); return false; }

        public ICallback Callback => callback != null && callback.TryGetTarget(out var c) ? c : null;
        public void SetCallback(ICallback cb) => callback = cb == null ? null : new WeakReference<ICallback>(cb);
        public void InvalidateSelf() { InvalidateCount++; Callback?.InvalidateDrawable(this); }

        public int[] GetState() => state;
        /// <summary>Sets the state; OnStateChange runs when it differs from the current one.</summary>
        public virtual bool SetState(int[] stateSet)
        {
            stateSet ??= Array.Empty<int>();
            if (state.SequenceEqual(stateSet)) return false;
            state = stateSet;
            return OnStateChange(stateSet);
        }
        protected virtual bool OnStateChange(int[] state) => false;

        public bool SetLayoutDirection(LayoutDirection layoutDirection)
        {
            if (LayoutDirection == layoutDirection) return false;
            LayoutDirection = layoutDirection;
            return OnLayoutDirectionChanged(layoutDirection);
        }
        public virtual bool OnLayoutDirectionChanged(LayoutDirection layoutDirection) => false;

        public virtual Drawable Mutate() => this;
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable() { }
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
        public override int Opacity => Color.A == 255 ? -1 : Color.A == 0 ? -2 : -3;
        public override void Draw(Canvas canvas) => canvas.DrawColor(Color);
        public override void SetAlpha(int alpha) => Color = new Color(Color.R, Color.G, Color.B, alpha);
        public override void SetColorFilter(ColorFilter colorFilter) { }
    }

    public class GradientDrawable : Drawable
    {
        public GradientDrawable() { }
        public int Color { get; private set; }
        public float[] CornerRadii { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public int StrokeColor { get; private set; }
        public void SetColor(int argb) { Color = argb; InvalidateSelf(); }
        public void SetCornerRadii(float[] radii) { CornerRadii = radii; InvalidateSelf(); }
        public void SetCornerRadius(float radius) { CornerRadius = radius; InvalidateSelf(); }
        public void SetStroke(int width, int color) { StrokeWidth = width; StrokeColor = color; InvalidateSelf(); }
        public override void Draw(Canvas canvas) => canvas.DrawColor(new Color(Color));
        public override void SetAlpha(int alpha) { }
        public override void SetColorFilter(ColorFilter colorFilter) { }
    }

    public class ShapeDrawable : Drawable
    {
        readonly Rect padding = new Rect();
        public ShapeDrawable() { }
        public Paint Paint { get; } = new Paint();
        public void SetPadding(int left, int top, int right, int bottom) => padding.Set(left, top, right, bottom);
        public override bool GetPadding(Rect p) { p.Set(padding); return !padding.IsEmpty || padding.Left != 0 || padding.Top != 0; }
        public override void Draw(Canvas canvas) => canvas.DrawRect(Bounds, Paint);
        public override void SetAlpha(int alpha) => Paint.Alpha = alpha;
        public override void SetColorFilter(ColorFilter colorFilter) => Paint.SetColorFilter(colorFilter);
    }

    public class LayerDrawable : Drawable
    {
        readonly Drawable[] layers;
        readonly Rect[] insets;
        public LayerDrawable(Drawable[] layers) { this.layers = layers ?? Array.Empty<Drawable>(); insets = this.layers.Select(_ => new Rect()).ToArray(); }
        public int NumberOfLayers => layers.Length;
        public Drawable GetDrawable(int index) => layers[index];
        public Rect GetLayerInset(int index) => insets[index];
        public void SetLayerInset(int index, int l, int t, int r, int b) => insets[index].Set(l, t, r, b);
        public override void Draw(Canvas canvas) { foreach (var d in layers) d?.Draw(canvas); }
        public override void SetAlpha(int alpha) { foreach (var d in layers) d?.SetAlpha(alpha); }
        public override void SetColorFilter(ColorFilter colorFilter) { foreach (var d in layers) d?.SetColorFilter(colorFilter); }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable() { }
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; protected set; }
        public GravityFlags Gravity { get; set; } = GravityFlags.Fill;
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;
        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
        public override void Draw(Canvas canvas) { if (Bitmap != null) canvas.DrawBitmap(Bitmap, Bounds.Left, Bounds.Top, null); }
        public override void SetAlpha(int alpha) { }
        public override void SetColorFilter(ColorFilter colorFilter) { }
    }

    /// <summary>
    /// A drawable resource of the app (Resources.GetDrawable, SetBackgroundResource): its image is
    /// the file shipped under Resources/drawable beside the app (found by the resource's name in
    /// the app's generated Resource.Drawable class), or none when no file is shipped.
    /// </summary>
    public class ResourceDrawable : BitmapDrawable
    {
        public ResourceDrawable(int resourceId)
        {
            ResourceId = resourceId;
            ResourceName = NameOf(resourceId);
            var file = FileOf(resourceId);
            if (file != null) Bitmap = BitmapFactory.DecodeFile(file);
        }

        public int ResourceId { get; }
        public string ResourceName { get; }

        /// <summary>The name of a drawable id in the app's Resource.Drawable class.</summary>
        public static string NameOf(int id)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (asm.IsDynamic || asm == typeof(ResourceDrawable).Assembly) continue;
                foreach (var t in Android.App.AndroidHost.SafeTypes(asm))
                {
                    if (t.Name != "Drawable" || t.DeclaringType?.Name != "Resource") continue;
                    var f = t.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.FieldType == typeof(int) && (int)x.GetValue(null) == id);
                    if (f != null) return f.Name;
                }
            }
            return null;
        }

        public static string FileOf(int id)
        {
            var name = NameOf(id);
            if (name == null) return null;
            var dir = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources", "drawable");
            if (!Directory.Exists(dir)) return null;
            return Directory.EnumerateFiles(dir, name + ".*").FirstOrDefault();
        }
    }
}
