// Stand-in for the renderer base classes of Xamarin.Forms' Android platform. No screen: a
// renderer is an Android view holding its Forms element and a native control, and passes element
// changes and property changes to the overridable hooks as the real ones do.
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using AContext = global::Android.Content.Context;
using AView = global::Android.Views.View;
using AViewGroup = global::Android.Views.ViewGroup;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        VisualElementTracker Tracker { get; }
        AView View { get; }
        AViewGroup ViewGroup { get; }
        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;
        SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint);
        void SetElement(VisualElement element);
        void SetLabelFor(int? id);
        void UpdateLayout();
    }

    /// <summary>Keeps a renderer's view placed where its element is (x, y, width, height in pixels).</summary>
    public class VisualElementTracker : IDisposable
    {
        readonly IVisualElementRenderer renderer;
        public VisualElementTracker(IVisualElementRenderer renderer) { this.renderer = renderer; }
        public void UpdateLayout()
        {
            var e = renderer?.Element; var v = renderer?.View;
            if (e == null || v == null) return;
            var ctx = v.Context;
            int l = (int)ctx.ToPixels(e.X), t = (int)ctx.ToPixels(e.Y);
            v.Layout(l, t, l + (int)ctx.ToPixels(e.Width), t + (int)ctx.ToPixels(e.Height));
        }
        public void Dispose() { }
    }

    public abstract class VisualElementRenderer<TElement> : global::Android.Views.ViewGroup, IVisualElementRenderer where TElement : VisualElement
    {
        protected VisualElementRenderer(AContext context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public VisualElementTracker Tracker { get; private set; }
        public AView View => this;
        public AViewGroup ViewGroup => this;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        public void SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old != null) old.PropertyChanged -= OnPropertyChangedHandler;
            Element = element;
            if (element != null)
            {
                element.PropertyChanged += OnPropertyChangedHandler;
                Tracker ??= new VisualElementTracker(this);
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(old, element));
        }

        void OnPropertyChangedHandler(object sender, PropertyChangedEventArgs e)
        {
            OnElementPropertyChanged(sender, e);
            ElementPropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e) { }
        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        public virtual SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight));
        }

        public void SetLabelFor(int? id) { if (id.HasValue) LabelFor = id.Value; }
        public void UpdateLayout() => Tracker?.UpdateLayout();
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : AView
    {
        protected ViewRenderer(AContext context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, AView>
    {
        protected ViewRenderer(AContext context) : base(context) { }
    }

    /// <summary>A renderer whose native control is created when the first element arrives.</summary>
    public abstract class ControlRenderer<TView, TNativeView> : ViewRenderer<TView, TNativeView> where TView : View where TNativeView : AView
    {
        protected ControlRenderer(AContext context) : base(context) { }
        protected abstract TNativeView CreateNativeControl();
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null) SetNativeControl(CreateNativeControl());
        }
    }

    public class EntryRenderer : ControlRenderer<Entry, global::Android.Widget.EditText>
    {
        public EntryRenderer(AContext context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) { Control.Text = e.NewElement.Text; Control.Hint = e.NewElement.Placeholder; }
        }
    }

    public class EditorRenderer : ControlRenderer<Editor, global::Android.Widget.EditText>
    {
        public EditorRenderer(AContext context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<Editor> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) { Control.Text = e.NewElement.Text; Control.Hint = e.NewElement.Placeholder; }
        }
    }

    public class DatePickerRenderer : ControlRenderer<DatePicker, global::Android.Widget.EditText>
    {
        public DatePickerRenderer(AContext context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<DatePicker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Control.Text = e.NewElement.Date.ToString(e.NewElement.Format);
        }
    }

    public class PickerRenderer : ControlRenderer<Picker, global::Android.Widget.EditText>
    {
        public PickerRenderer(AContext context) : base(context) { }
        protected override global::Android.Widget.EditText CreateNativeControl() => new global::Android.Widget.EditText(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<Picker> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) { Control.Text = e.NewElement.SelectedItem?.ToString() ?? ""; Control.Hint = e.NewElement.Title; }
        }
    }

    public class LabelRenderer : ControlRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(AContext context) : base(context) { }
        protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context);
        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Control.Text = e.NewElement.Text;
        }
    }

    public class ButtonRenderer : ControlRenderer<Button, global::Android.Widget.Button>
    {
        public ButtonRenderer(AContext context) : base(context) { }
        protected override global::Android.Widget.Button CreateNativeControl()
        {
            var b = new global::Android.Widget.Button(Context);
            b.Click += (s, e) => ((IButtonController)Element)?.SendClicked();
            return b;
        }
        protected override void OnElementChanged(ElementChangedEventArgs<Button> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null) Control.Text = e.NewElement.Text;
        }
    }

    public class ScrollViewRenderer : global::Android.Views.ViewGroup, IVisualElementRenderer
    {
        public ScrollViewRenderer() : base(global::Android.App.AndroidHost.Application) { }
        public ScrollViewRenderer(AContext context) : base(context) { }

        public VisualElement Element { get; private set; }
        public VisualElementTracker Tracker { get; private set; }
        public AView View => this;
        public AViewGroup ViewGroup => this;
        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        public void SetElement(VisualElement element)
        {
            var old = Element;
            Element = element;
            Tracker ??= new VisualElementTracker(this);
            OnElementChanged(new VisualElementChangedEventArgs(old, element));
        }

        protected virtual void OnElementChanged(VisualElementChangedEventArgs e) => ElementChanged?.Invoke(this, e);
        public SizeRequest GetDesiredSize(int widthConstraint, int heightConstraint) { Measure(widthConstraint, heightConstraint); return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight)); }
        public void SetLabelFor(int? id) { if (id.HasValue) LabelFor = id.Value; }
        public void UpdateLayout() => Tracker?.UpdateLayout();
    }

    public class CellRenderer : IRegisterable
    {
        /// <summary>The native row for a cell: a view group holding it.</summary>
        public AView GetCell(Cell item, AView convertView, AViewGroup parent, AContext context) => GetCellCore(item, convertView, parent, context);
        protected virtual AView GetCellCore(Cell item, AView convertView, AViewGroup parent, AContext context)
            => convertView ?? new global::Android.Widget.LinearLayout(context) { Tag = null };
    }

    public class ViewCellRenderer : CellRenderer { }

    /// <summary>Android-side helpers on Android/Forms types.</summary>
    public static class ColorExtensions
    {
        public static global::Android.Graphics.Color ToAndroid(this Color self)
        {
            if (self.IsDefault) return global::Android.Graphics.Color.Black;
            return new global::Android.Graphics.Color((int)Math.Round(self.R * 255), (int)Math.Round(self.G * 255), (int)Math.Round(self.B * 255), (int)Math.Round(self.A * 255));
        }

        public static global::Android.Graphics.Color ToAndroid(this Color self, Color defaultColor) => self.IsDefault ? defaultColor.ToAndroid() : self.ToAndroid();

        public static Color ToColor(this global::Android.Graphics.Color color) => Color.FromRgba(color.R, color.G, color.B, color.A);
    }

    public static class ContextExtensions
    {
        /// <summary>Device-independent units to pixels (times the display density).</summary>
        public static float ToPixels(this AContext self, double dp) => (float)Math.Round(dp * (self?.Resources ?? global::Android.App.AndroidHost.Resources).DisplayMetrics.Density);
        public static double FromPixels(this AContext self, double pixels) => pixels / (self?.Resources ?? global::Android.App.AndroidHost.Resources).DisplayMetrics.Density;
    }

    public static class ViewExtensions
    {
        static int nextId = 1;
        /// <summary>Gives the view an id if it has none.</summary>
        public static void EnsureId(this AView view) { if (view.Id <= 0) view.Id = Interlocked.Increment(ref nextId); }
    }

    public static class EffectUtilities
    {
        public static void RegisterEffectControlProvider(IEffectControlProvider self, IElementController oldElement, IElementController newElement)
        {
            if (oldElement is IEffectControlProvider && oldElement is Element oe) oe.EffectControlProvider = null;
            if (newElement is Element ne) ne.EffectControlProvider = self;
        }
    }

    public abstract class PlatformEffect : PlatformEffect<AViewGroup, AView> { }

    public interface IImageSourceHandler : IRegisterable
    {
        Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, AContext context, CancellationToken cancelationToken = default);
    }

    /// <summary>Loads a FileImageSource: the file (or the app drawable of that name) decoded as a bitmap.</summary>
    public sealed class FileImageSourceHandler : IImageSourceHandler
    {
        public FileImageSourceHandler() { }

        public Task<global::Android.Graphics.Bitmap> LoadImageAsync(ImageSource imagesource, AContext context, CancellationToken cancelationToken = default)
        {
            var file = (imagesource as FileImageSource)?.File;
            if (string.IsNullOrEmpty(file)) return Task.FromResult<global::Android.Graphics.Bitmap>(null);
            if (System.IO.File.Exists(file)) return Task.FromResult(global::Android.Graphics.BitmapFactory.DecodeFile(file));
            var res = (context ?? global::Android.App.AndroidHost.Application).Resources;
            int id = res.GetIdentifier(System.IO.Path.GetFileNameWithoutExtension(file).ToLowerInvariant(), "drawable", null);
            return Task.FromResult(id == 0 ? null : global::Android.Graphics.BitmapFactory.DecodeResource(res, id));
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class FrameRenderer : ViewRenderer<Frame, global::Android.Views.View>
    {
        public FrameRenderer(AContext context) : base(context) { }

        protected override void OnElementChanged(ElementChangedEventArgs<Frame> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement != null && Control == null)
            {
                // The card's background is a rounded rectangle in the frame's colour.
                var bg = new global::Android.Graphics.Drawables.GradientDrawable();
                bg.SetColor(e.NewElement.BackgroundColor.ToAndroid(Color.White));
                bg.SetCornerRadius(Context.ToPixels(e.NewElement.CornerRadius));
                SetNativeControl(new global::Android.Views.View(Context) { Background = bg });
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) => base.OnElementPropertyChanged(sender, e);
    }
}
