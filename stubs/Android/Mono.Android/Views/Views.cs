// Stand-in for Android.Views (View, ViewGroup, Window, gravity, measure specs, window manager)
// and Android.Views.InputMethods. No screen: a view keeps its state, measures and lays out with
// Android's arithmetic, and records invalidations; drawing goes to whatever Canvas it is given.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public enum LayoutDirection { Ltr = 0, Rtl = 1, Inherit = 2, Locale = 3 }
    public enum LayerType { None = 0, Software = 1, Hardware = 2 }
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum MeasureSpecMode { Unspecified = 0, Exactly = 1073741824, AtMost = -2147483648 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        HorizontalGravityMask = 7,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        VerticalGravityMask = 112,
        FillVertical = 112,
        FillHorizontal = 7,
        Fill = 119,
        RelativeLayoutDirection = 8388608,
        Start = 8388611,
        End = 8388613,
        RelativeHorizontalGravityMask = 8388615,
    }

    public static class Gravity
    {
        /// <summary>Resolves Start/End into Left/Right for the layout direction (Android's rule).</summary>
        public static GravityFlags GetAbsoluteGravity(GravityFlags gravity, LayoutDirection layoutDirection)
        {
            int g = (int)gravity;
            if ((g & (int)GravityFlags.RelativeLayoutDirection) > 0)
            {
                bool rtl = layoutDirection == LayoutDirection.Rtl;
                if ((g & (int)GravityFlags.Start) == (int)GravityFlags.Start)
                {
                    g &= ~(int)GravityFlags.Start;
                    g |= rtl ? (int)GravityFlags.Right : (int)GravityFlags.Left;
                }
                else if ((g & (int)GravityFlags.End) == (int)GravityFlags.End)
                {
                    g &= ~(int)GravityFlags.End;
                    g |= rtl ? (int)GravityFlags.Left : (int)GravityFlags.Right;
                }
                g &= ~(int)GravityFlags.RelativeLayoutDirection;
            }
            return (GravityFlags)g;
        }
    }

    public class View : Java.Lang.Object, Drawable.ICallback
    {
        int width, height, left, top, right, bottom;
        bool enabled = true, pressed, selected, activated, focused;
        Drawable background;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(Context context, IAttributeSet attrs, int defStyleAttr, int defStyleRes) : this(context) { }
        protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Context Context { get; }
        public Android.Content.Res.Resources Resources => Context?.Resources ?? Android.App.AndroidHost.Resources;
        public int Id { get; set; } = -1;
        public Java.Lang.Object Tag { get; set; }
        public ViewStates Visibility { get; set; }
        public string ContentDescription { get; set; }
        public virtual int LabelFor { get; set; }
        public ViewGroup Parent { get; internal set; }
        public IBinder WindowToken { get; } = new Binder();
        public bool IsHardwareAccelerated => false;
        public virtual bool IsLayoutDirectionResolved => true;
        public virtual LayoutDirection LayoutDirection { get; set; } = LayoutDirection.Ltr;
        public virtual int Baseline => -1;
        public LayerType LayerType { get; private set; }

        public virtual bool Enabled { get => enabled; set { enabled = value; RefreshDrawableState(); } }
        public virtual bool Pressed { get => pressed; set { pressed = value; RefreshDrawableState(); } }
        public virtual bool Selected { get => selected; set { selected = value; RefreshDrawableState(); } }
        public virtual bool Activated { get => activated; set { activated = value; RefreshDrawableState(); } }
        public bool IsFocused => focused;
        public bool HasFocus => focused;

        public int Width => width;
        public int Height => height;
        public int Left => left;
        public int Top => top;
        public int Right => right;
        public int Bottom => bottom;
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }

        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int PaddingStart => LayoutDirection == LayoutDirection.Rtl ? PaddingRight : PaddingLeft;
        public int PaddingEnd => LayoutDirection == LayoutDirection.Rtl ? PaddingLeft : PaddingRight;
        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
            RequestLayout();
        }

        public virtual Drawable Background
        {
            get => background;
            set { background = value; BackgroundResource = 0; Invalidate(); }
        }
        /// <summary>The drawable resource id last set with SetBackgroundResource (0 when none).</summary>
        public int BackgroundResource { get; private set; }
        public virtual void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public virtual void SetBackgroundResource(int resid) { background = resid == 0 ? null : new ResourceDrawable(resid); BackgroundResource = resid; Invalidate(); }
        public virtual void SetBackgroundDrawable(Drawable drawable) => Background = drawable;

        public event EventHandler Click;
        public event EventHandler<TouchEventArgs> Touch;
        public bool PerformClick() { Click?.Invoke(this, EventArgs.Empty); return Click != null; }
        public virtual bool OnTouchEvent(MotionEvent e) => false;
        public bool DispatchTouchEvent(MotionEvent e)
        {
            var args = new TouchEventArgs(true, e);
            if (Touch != null) { Touch(this, args); if (args.Handled) return true; }
            return OnTouchEvent(e);
        }

        /// <summary>How many times the view asked to be redrawn (stand-in view).</summary>
        public int InvalidateCount { get; private set; }
        public bool IsLayoutRequested { get; private set; }
        public virtual void Invalidate() => InvalidateCount++;
        public void PostInvalidate() => Post(Invalidate);
        public virtual void RequestLayout() { IsLayoutRequested = true; Parent?.RequestLayout(); }
        public void SetLayerType(LayerType layerType, Paint paint) { LayerType = layerType; }

        public bool Post(Action action) { Looper.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Looper.PostDelayed(action, TimeSpan.FromMilliseconds(delayMillis)); return true; }
        public bool RemoveCallbacks(Action action) => true;

        public void ClearFocus() => focused = false;
        public bool RequestFocus() { focused = true; return true; }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { OnMeasure(widthMeasureSpec, heightMeasureSpec); }
        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            => SetMeasuredDimension(GetDefaultSize(0, widthMeasureSpec), GetDefaultSize(0, heightMeasureSpec));
        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight) { MeasuredWidth = measuredWidth; MeasuredHeight = measuredHeight; }
        public static int GetDefaultSize(int size, int measureSpec)
        {
            var mode = MeasureSpec.GetMode(measureSpec);
            return mode == MeasureSpecMode.Unspecified ? size : MeasureSpec.GetSize(measureSpec);
        }

        public void Layout(int l, int t, int r, int b)
        {
            int oldW = width, oldH = height;
            bool changed = l != left || t != top || r != right || b != bottom;
            left = l; top = t; right = r; bottom = b; width = r - l; height = b - t;
            IsLayoutRequested = false;
            if (width != oldW || height != oldH) OnSizeChanged(width, height, oldW, oldH);
            OnLayout(changed, l, t, r, b);
        }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }
        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }

        public virtual void Draw(Canvas canvas)
        {
            background?.Draw(canvas);
            OnDraw(canvas);
            DispatchDraw(canvas);
        }
        protected virtual void OnDraw(Canvas canvas) { }
        protected virtual void DispatchDraw(Canvas canvas) { }

        /// <summary>Called when the view is put in a window (a test or the renderer calls AttachToWindow).</summary>
        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        public void AttachToWindow() => OnAttachedToWindow();
        public void DetachFromWindow() => OnDetachedFromWindow();

        protected virtual bool VerifyDrawable(Drawable who) => who == background;
        public virtual void InvalidateDrawable(Drawable drawable) { if (VerifyDrawable(drawable)) Invalidate(); }
        public virtual void ScheduleDrawable(Drawable who, Action what, long when) { }
        public virtual void UnscheduleDrawable(Drawable who, Action what) { }
        public virtual void UnscheduleDrawable(Drawable who) { }
        protected virtual void DrawableStateChanged() => background?.SetState(GetDrawableState());
        public void RefreshDrawableState() => DrawableStateChanged();

        public int[] GetDrawableState()
        {
            var s = new List<int>();
            if (enabled) s.Add(StateEnabled);
            if (pressed) s.Add(StatePressed);
            if (selected) s.Add(StateSelected);
            if (activated) s.Add(StateActivated);
            if (focused) s.Add(StateFocused);
            return s.ToArray();
        }

        // android.R.attr state ids
        internal const int StateEnabled = 16842910, StatePressed = 16842919, StateSelected = 16842913, StateActivated = 16843518, StateFocused = 16842908;

        public static class MeasureSpec
        {
            const int ModeShift = 30;
            const int ModeMask = 0x3 << ModeShift;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        public virtual void AddView(View child) { if (child == null) return; child.Parent?.RemoveView(child); children.Add(child); child.Parent = this; }
        public virtual void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
        public virtual void RemoveAllViews() { foreach (var c in children) c.Parent = null; children.Clear(); }

        protected override void DispatchDraw(Canvas canvas)
        {
            foreach (var c in children) c.Draw(canvas);
        }
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4 }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEvent(MotionEventActions action, float x, float y) { Action = action; X = x; Y = y; }
        public MotionEventActions Action { get; }
        public MotionEventActions ActionMasked => Action;
        public float X { get; }
        public float Y { get; }
        public float GetX() => X;
        public float GetY() => Y;
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) => new MotionEvent(action, x, y);
    }

    public class Window : Java.Lang.Object
    {
        public View DecorView { get; } = new View(Android.App.AndroidHost.Application);
        public View CurrentFocus { get; set; }
        public void SetSoftInputMode(SoftInput mode) { }
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public void SetStatusBarColor(Color color) { }
    }

    [Flags] public enum SoftInput { AdjustResize = 16, AdjustPan = 32, StateHidden = 2 }
    [Flags] public enum WindowManagerFlags { KeepScreenOn = 128, Fullscreen = 1024 }

    public interface IWindowManager : Android.Runtime.IJavaObject
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The (imagined) phone screen: 1080 x 2160 pixels at density 3.</summary>
    public sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public class Display : Java.Lang.Object
    {
        public static int WidthPixels { get; set; } = 1080;
        public static int HeightPixels { get; set; } = 2160;
        public static float Density { get; set; } = 3f;

        public void GetMetrics(DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = WidthPixels;
            outMetrics.HeightPixels = HeightPixels;
            outMetrics.Density = Density;
            outMetrics.ScaledDensity = Density;
            outMetrics.DensityDpi = (int)(Density * 160);
        }
    }

    public interface IMenu : Android.Runtime.IJavaObject { }
    public interface IMenuItem : Android.Runtime.IJavaObject { }

    public abstract class ActionMode : Java.Lang.Object
    {
        public abstract void Finish();

        public interface ICallback : Android.Runtime.IJavaObject
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    /// <summary>The soft keyboard: whether it is up, and how often the app hid it.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool IsKeyboardShown { get; set; }
        public int HideCount { get; private set; }
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags)
        {
            HideCount++;
            bool wasShown = IsKeyboardShown;
            IsKeyboardShown = false;
            return wasShown;
        }
        public bool ShowSoftInput(View view, int flags) { IsKeyboardShown = true; return true; }
    }
}
