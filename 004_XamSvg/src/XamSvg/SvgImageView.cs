/*
 * Shows an SVG in an Android view. The SVG comes from a markup string or a raw resource id and is
 * drawn through drawables built by SvgFactory. Alternate drawables for the pressed or selected
 * state and the disabled state can be built from separate color mappings. Content setters call
 * Load, which cancels any pending load through a shared CancellationTokenSource, disposes the
 * current drawables and rebuilds them, either inline or on a thread-pool thread that posts results
 * to the UI thread. OnMeasure sizes the view from the main drawable's intrinsic size.
 * ConfigureBounds places all drawables and OnDraw picks one by enabled, pressed and selected
 * state.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using Color = Android.Graphics.Color;
using Debug = System.Diagnostics.Debug;
using Uri = Android.Net.Uri;

namespace XamSvg
{
    /// <summary>
    /// Register gives the Java side the name xamsvg.SvgImageView, so layout XML can refer to the
    /// view by it. DesignTimeVisible and the IComponent interface let a designer host assign a
    /// Site.
    /// </summary>
    [Register("xamsvg.SvgImageView")]
    [DesignTimeVisible(true)]
    public class SvgImageView : View, IComponent
    {
        public const string LogTag = "svg";
        /// <summary>
        /// Status is what OnDraw last chose. CheckCurrentStatus never returns None, so until the
        /// first draw any Pressed or Selected change compares unequal to the stored status and
        /// posts a redraw.
        /// </summary>
        private enum Status { None, Normal, Disabled, Selected }

        /// <summary>
        /// Passed unchanged to every SvgFactory call in LoadDrawable and Load; setting it through
        /// ViewportTransform rebuilds all drawables.
        /// </summary>
        private IMatrix _viewportTransform;

        /// <summary>
        /// The counter is shared by all instances and each view takes the next value when
        /// constructed, starting at 1. The id appears in every trace and error message so the logs
        /// of different views can be told apart.
        /// </summary>
        private static int _svgIdCounter = 1;
        private readonly int _svgId = _svgIdCounter++;
        /// <summary>
        /// Only a real logger is kept; the null logger becomes null, so each Logger?. call below is
        /// skipped, including the evaluation of its string.Format arguments.
        /// </summary>
        private ILogger _logger = ReferenceEquals(Config.NativeLogger, NullLogger.Instance) ? null : Config.NativeLogger;

        private bool _traceEnabled;
        private bool _autoMirrored;
        private string _colorMappingString;
        private string _colorMappingSelectedString;
        private string _colorMappingDisabledString;
        private int _svgRawResourceId;
        private string _svgString;

        /// <summary>
        /// Returns null unless TraceEnabled is on, which turns every Logger?.LogTrace call in this
        /// class into a no-op.
        /// </summary>
        private ILogger Logger => _traceEnabled ? _logger : null;

        /// <summary>
        /// The initializer makes views built in code load synchronously, while LoadParams reads the
        /// loadAsync attribute with a default of true, so views inflated from XML load on a
        /// thread-pool thread unless the attribute says otherwise.
        /// </summary>
        [Browsable(true)]
        public bool IsLoadAsync { get; set; } = false;
        /// <summary>
        /// Load cancels this source and replaces it each time; the token a load captured tells its
        /// later steps and posted callbacks that a newer load has started.
        /// </summary>
        private CancellationTokenSource _loadTaskCancellationTokenSource = new CancellationTokenSource();

        /// <summary>
        /// Intrinsic width of the main drawable, cached by SetImageInternal; it is -1 when no
        /// drawable is installed, and OnMeasure and OnDraw treat values of 0 or less as no content.
        /// </summary>
        [Browsable(true)]
        public int DrawableWidth
        {
            get
            {
                return _drawableWidth;
            }
            private set
            {
                _drawableWidth = value;
            }
        }
        [Browsable(true)]
        public int DrawableHeight
        {
            get
            {
                return _drawableHeight;
            }
            private set
            {
                _drawableHeight = value;
            }
        }
        /// <summary>
        /// Although the initializer is false, SetClasses sets both this flag and IsSelectionEnabled
        /// to true in the public constructors; CheckCurrentStatus uses them to decide whether
        /// pressing or selecting shows the selected drawable.
        /// </summary>
        [Browsable(true)]
        public bool IsHighlightOnPressedEnabled { get; set; } = false;
        [Browsable(true)]
        public bool IsSelectionEnabled { get; set; } = false;

        /// <summary>
        /// When false, SetImage never reports a size change, so installing a new drawable only
        /// redraws and never requests a new layout pass.
        /// </summary>
        [Browsable(true)]
        public bool AdjustViewBounds { get; set; } = true;
        /// <summary>
        /// Read by ConfigureBounds to place the scaled image inside the padded area; it has no
        /// effect with FillMode ToBounds, which fills that area.
        /// </summary>
        [Browsable(true)]
        public GravityFlags Gravity { get; set; } = GravityFlags.Center;
        /// <summary>
        /// The value is stored so LoadDrawable can apply it to drawables built later, and it is
        /// pushed to the drawables that exist now.
        /// </summary>
        [Browsable(true)]
        public bool AutoMirrored
        {
            set
            {
                _autoMirrored = value;

                if (_drawable != null)
                    _drawable.AutoMirrored = value;
                if (ImageSelectedDrawable != null)
                    ImageSelectedDrawable.AutoMirrored = value;
                if (ImageDisabledDrawable != null)
                    ImageDisabledDrawable.AutoMirrored = value;
                PostInvalidate();
            }
            get
            {
                return _autoMirrored;
            }
        }

        /// <summary>
        /// After the base property changes, the new direction is pushed to the drawables at once
        /// instead of waiting for the next measure.
        /// </summary>
        public override LayoutDirection LayoutDirection
        {
            set
            {
                base.LayoutDirection = value;
                ResolveLayoutDirection();
                PostInvalidate();
            }
            get
            {
                return base.LayoutDirection;
            }
        }

        private void ResolveLayoutDirection()
        {
            // From KitKat on, nothing is copied until the framework has resolved the direction, so
            // an inherited value is not taken before it is known.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat && !IsLayoutDirectionResolved)
                return;

            // SvgPictureDrawable takes the direction through its own MyLayoutDirection property;
            // other drawables use the platform SetLayoutDirection, which exists only from API 23
            // (M).
            if (_drawable is SvgPictureDrawable spd)
            {
                spd.MyLayoutDirection = LayoutDirection;
            }
            else if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                _drawable?.SetLayoutDirection(LayoutDirection);
            }

            // The state drawables come from LoadDrawable as SvgPictureDrawable instances and are
            // given the same direction as the main one.
            if (ImageSelectedDrawable != null)
                ((SvgPictureDrawable)ImageSelectedDrawable).MyLayoutDirection = LayoutDirection;
            if (ImageDisabledDrawable != null)
                ((SvgPictureDrawable)ImageDisabledDrawable).MyLayoutDirection = LayoutDirection;
        }

        private ISite _site;

        public event EventHandler Disposed;

        /// <summary>
        /// Set by a designer host. Load reads Site.DesignMode to force a synchronous load, and
        /// LoadDrawable reads it to fall back to CreateSvgDrawable.
        /// </summary>
        public ISite Site
        {
            set
            {
                _site = value;
                if (value != null)
                {
                    value.DesignMode.ToString();
                }
                Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.DesignMode, value?.DesignMode));
            }
            get
            {
                return _site;
            }
        }

        /// <summary>
        /// Also copied onto each existing SvgPictureDrawable; drawables built later receive it in
        /// LoadDrawable.
        /// </summary>
        [Browsable(true)]
        public bool TraceEnabled
        {
            set
            {
                _traceEnabled = value;

                if (_drawable != null)
                {
                    if (_drawable is SvgPictureDrawable svgDrawable)
                        svgDrawable.TraceEnabled = value;
                }
                if (ImageSelectedDrawable != null)
                {
                    if (ImageSelectedDrawable is SvgPictureDrawable svgDrawable)
                        svgDrawable.TraceEnabled = value;
                }
                if (ImageDisabledDrawable != null)
                {
                    if (ImageDisabledDrawable is SvgPictureDrawable svgDrawable)
                        svgDrawable.TraceEnabled = value;
                }
            }
            get
            {
                return _traceEnabled;
            }
        }

        /// <summary>
        /// Changes the mode of existing drawables in place and redraws without parsing the SVG
        /// again; later loads pass _fillMode to the factory.
        /// </summary>
        [Browsable(true)]
        public SvgFillMode FillMode
        {
            set
            {
                _fillMode = value;
                if (_drawable != null)
                {
                    if (_drawable is SvgPictureDrawable svgDrawable)
                        svgDrawable.FillMode = value;
                }
                if (ImageSelectedDrawable != null)
                {
                    if (ImageSelectedDrawable is SvgPictureDrawable svgDrawable)
                        svgDrawable.FillMode = value;
                }
                if (ImageDisabledDrawable != null)
                {
                    if (ImageDisabledDrawable is SvgPictureDrawable svgDrawable)
                        svgDrawable.FillMode = value;
                }
                PostInvalidate();
            }
            get
            {
                return _fillMode;
            }
        }

        /// <summary>
        /// Each color mapping setter stores the string and runs a full Load, which cancels any load
        /// still running.
        /// </summary>
        [Browsable(true)]
        public string ColorMapping
        {
            set
            {
                _colorMappingString = value;
                Load(Context);
            }
            get
            {
                return _colorMappingString;
            }
        }

        /// <summary>
        /// LoadDrawable parses this into the mapper for the drawable shown while pressed or
        /// selected; null or an unparsable string means no such drawable.
        /// </summary>
        [Browsable(true)]
        public string ColorMappingSelected
        {
            set
            {
                _colorMappingSelectedString = value;
                Load(Context);
            }
            get
            {
                return _colorMappingSelectedString;
            }
        }

        /// <summary>
        /// Null or an unparsable string leaves no disabled drawable, so a disabled view keeps
        /// drawing the main one.
        /// </summary>
        [Browsable(true)]
        public string ColorMappingDisabled
        {
            set
            {
                _colorMappingDisabledString = value;
                Load(Context);
            }
            get
            {
                return _colorMappingDisabledString;
            }
        }

        /// <summary>
        /// Hidden from the designer; setting it reloads so each drawable is rebuilt with the new
        /// transform.
        /// </summary>
        [Browsable(false)]
        public IMatrix ViewportTransform
        {
            set
            {
                _viewportTransform = value;
                Load(Context);
            }
            get
            {
                return _viewportTransform;
            }
        }

        /// <summary>
        /// Markup wins over a resource id. The setter clears the id, and Load and LoadDrawable use
        /// the resource only when the string is null or whitespace.
        /// </summary>
        [Browsable(true)]
        public string Svg
        {
            set
            {
                _svgString = value;
                _svgRawResourceId = 0;
                Load(Context);
            }
            get
            {
                return _svgString;
            }
        }

        /// <summary>
        /// The main drawable; it is null while a load is pending and when there is nothing to load.
        /// </summary>
        public Drawable ImageDrawable { get { return _drawable; } }

        /// <summary>
        /// Returns null when d is already installed, true when a new layout is needed and false
        /// when a redraw is enough. Load first installs null, which sets the cached size to -1, so
        /// a later non-null drawable returns true whenever AdjustViewBounds is on, unless its
        /// intrinsic size is also -1 by -1.
        /// </summary>
        private bool? SetImage(Drawable d)
        {
            if (_drawable != d)
            {
                var oldW = DrawableWidth;
                var oldH = DrawableHeight;

                SetImageInternal(d);

                return AdjustViewBounds && d != null && (oldW != DrawableWidth || oldH != DrawableHeight);
            }

            return null;
        }

        /// <summary>
        /// Null (nothing was replaced) or a cancelled token does nothing. True posts RequestLayout
        /// and Invalidate to the UI thread, checking the token again there because a newer Load may
        /// run in between. False only posts an invalidate.
        /// </summary>
        private void InvalidateLayout(bool? isChanged, CancellationToken cancellationToken)
        {
            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.InvalidateLayoutStart, isChanged, cancellationToken.IsCancellationRequested));
            if (isChanged != null && !cancellationToken.IsCancellationRequested)
            {
                Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.InvalidateLayoutStart, isChanged, cancellationToken.IsCancellationRequested));
                if (!cancellationToken.IsCancellationRequested)
                {
                    if (isChanged.Value)
                    {
                        Post(() =>
                        {
                            if (!cancellationToken.IsCancellationRequested)
                            {
                                RequestLayout();
                                Invalidate();
                            }

                        });
                    }
                    else
                    {
                        PostInvalidate();
                    }
                }
            }

        }

        #region Image and Status Drawables

        /// <summary>
        /// Alternate drawables built from the same SVG with the selected and disabled color
        /// mappings. Load disposes and clears them before each rebuild, and ConfigureBounds gives
        /// them the same bounds as the main drawable.
        /// </summary>
        private Drawable _imageSelectedDrawable;
        private Drawable _imageDisabledDrawable;

        /// <summary>
        /// The Pressed and Selected setters compare against this and skip redraws that would not
        /// change which drawable is shown.
        /// </summary>
        private Status _lastDrawableStatus;


        /// <summary>
        /// These setters only store the drawable. Load assigns them before SetImage, so they get
        /// bounds from the ConfigureBounds call inside SetImageInternal.
        /// </summary>
        public Drawable ImageSelectedDrawable
        {
            get { return _imageSelectedDrawable; }
            set { _imageSelectedDrawable = value; }
        }
        public Drawable ImageDisabledDrawable
        {
            get { return _imageDisabledDrawable; }
            set { _imageDisabledDrawable = value; }
        }

        #endregion

        /// <summary>
        /// Calls Setup.InitSvgLib once for the type, before the first instance is created.
        /// </summary>
        static SvgImageView()
        {
            Setup.InitSvgLib();
        }

        /// <summary>
        /// Preserve with Conditional keeps these constructors through linking whenever the type
        /// itself is kept. This constructor skips LoadParams, so nothing loads until Svg or SetSvg
        /// is called.
        /// </summary>
        [Preserve(Conditional = true)]
        public SvgImageView(Context context)
            : base(context)
        {
            SetClasses();
        }

        /// <summary>
        /// Used when inflating from XML: the attributes are read and a load starts right away.
        /// </summary>
        [Preserve(Conditional = true)]
        public SvgImageView(Context context, IAttributeSet attrs)
        : base(context, attrs)
        {
            SetClasses();
            LoadParams(context, attrs);
        }

        [Preserve(Conditional = true)]
        public SvgImageView(Context context, IAttributeSet attrs, int defStyle)
            : base(context, attrs, defStyle)
        {
            SetClasses();
            LoadParams(context, attrs, defStyle);
        }

        [Preserve(Conditional = true)]
        public SvgImageView(Context context, IAttributeSet attrs, int defStyle, int defStyleRes)
            : base(context, attrs, defStyle, defStyleRes)
        {
            SetClasses();
            LoadParams(context, attrs, defStyle, defStyleRes);
        }

        /// <summary>
        /// Handle constructor used by the runtime. SetClasses is not called here, so both flags
        /// keep their initializer values and no software layer is set.
        /// </summary>
        [Preserve(Conditional = true)]
        protected SvgImageView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }


        /// <summary>
        /// The mappings are stored before Svg is assigned, because that setter calls Load, which
        /// reads them.
        /// </summary>
        public SvgImageView(Context context, string svgString, string colorMappingString = null, string colorMappingSelectedString = null, string colorMappingDisabledString = null)
            : base(context)
        {
            SetClasses();
            _colorMappingString = colorMappingString;
            _colorMappingSelectedString = colorMappingSelectedString;
            _colorMappingDisabledString = colorMappingDisabledString;
            Svg = svgString;
        }

        /// <summary>
        /// A resource id replaces any markup. The method always returns true; with IsLoadAsync on,
        /// the drawables may not exist yet when it returns.
        /// </summary>
        public bool SetSvg(Context context, int svgRawResourceId, string colorMappingString = null, string colorMappingSelectedString = null, string colorMappingDisabledString = null)
        {
            _colorMappingString = colorMappingString;
            _colorMappingSelectedString = colorMappingSelectedString;
            _colorMappingDisabledString = colorMappingDisabledString;
            _svgString = null;
            _svgRawResourceId = svgRawResourceId;
            Load(context);
            return true;
        }


        /// <summary>
        /// Runs in every public constructor; the software layer makes the view draw into a software
        /// bitmap instead of through hardware acceleration.
        /// </summary>
        private void SetClasses()
        {
            IsHighlightOnPressedEnabled = true;
            IsSelectionEnabled = true;
            SetLayerType(LayerType.Software, null);
        }

        /// <summary>
        /// Reads the XML attributes into fields and properties, then loads. Without attrs, values
        /// come from the defStyleRes style alone. Setters that only touch existing drawables run
        /// here before any drawable exists, and the Load at the end builds the drawables with those
        /// values.
        /// </summary>
        private void LoadParams(Context context, IAttributeSet attrs, int defStyle = 0, int defStyleRes = 0)
        {
            using (var a = attrs != null ? context.ObtainStyledAttributes(attrs, Resource.Styleable.SvgImageView, defStyle, defStyleRes) : context.ObtainStyledAttributes(defStyleRes, Resource.Styleable.SvgImageView))
            {
                // The svg attribute is read twice: as a resource id, which is 0 when it is not a
                // reference, and as a string.
                _svgRawResourceId = a.GetResourceId(Resource.Styleable.SvgImageView_svg, 0);
                _svgString = a.GetString(Resource.Styleable.SvgImageView_svg);

                _colorMappingString = a.GetString(Resource.Styleable.SvgImageView_colorMapping);
                _colorMappingSelectedString = a.GetString(Resource.Styleable.SvgImageView_colorMappingSelected);
                _colorMappingDisabledString = a.GetString(Resource.Styleable.SvgImageView_colorMappingDisabled);

                TraceEnabled = a.GetBoolean(Resource.Styleable.SvgImageView_traceEnabled, false);
                // The attribute default is true, unlike the property initializer.
                IsLoadAsync = a.GetBoolean(Resource.Styleable.SvgImageView_loadAsync, true);

                FillMode = (SvgFillMode)a.GetInteger(Resource.Styleable.SvgImageView_fillMode, (int)SvgFillMode.Stretch);
                AdjustViewBounds = a.GetBoolean(Resource.Styleable.SvgImageView_android_adjustViewBounds, true);
                Gravity = (GravityFlags)a.GetInt(Resource.Styleable.SvgImageView_android_gravity, (int)GravityFlags.Center);
                AutoMirrored = a.GetBoolean(Resource.Styleable.SvgImageView_android_autoMirrored, false);
                a.Recycle();
            }
            Load(context);
        }

        /// <summary>
        /// Rebuilds every drawable from the current fields. The previous load is cancelled first so
        /// a slower earlier load cannot overwrite this one's result.
        /// </summary>
        private void Load(Context context)
        {
            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.LoadStart, _svgId, string.IsNullOrWhiteSpace(_svgString) ? string.Format(ThisAssembly.Strings.SvgImageView.IdFormat, _svgRawResourceId) : ThisAssembly.Strings.SvgImageView.StringFormat + _svgString + ThisAssembly.Strings.SvgImageView.StringFormatClose));
            _loadTaskCancellationTokenSource.Cancel();
            var cancellationTokenSource = _loadTaskCancellationTokenSource = new CancellationTokenSource();
            var cancellationToken = cancellationTokenSource.Token;

            // The old drawables are disposed on the calling thread before any new one exists, so
            // the view draws nothing until this load installs its result.
            ImageSelectedDrawable?.Dispose();
            ImageSelectedDrawable = null;

            ImageDisabledDrawable?.Dispose();
            ImageDisabledDrawable = null;

            var oldDrawable = _drawable;
            // Stays null when nothing was installed; otherwise SetImage(null) returns false. The
            // early return below then invalidates only if a drawable was removed.
            bool? change = default;
            if (oldDrawable != null)
            {
                change = SetImage(null);
                oldDrawable.Dispose();
            }

            // With no markup and no resource id there is nothing to load, and the view stays
            // empty.
            if (string.IsNullOrWhiteSpace(_svgString) && _svgRawResourceId == 0)
            {
                if (change != null)
                    Invalidate();
                return;
            }

            // A design-mode site forces the synchronous branch even when IsLoadAsync is set.
            if (IsLoadAsync && Site?.DesignMode != true)
            {
                // The drawables are built on a thread-pool thread. The fields are assigned on the
                // UI thread through Post, and the layout request is then posted through
                // InvalidateLayout.
                Task.Run(() =>
                {
                    // LoadDrawable reads the view's fields on the thread-pool thread; a Load
                    // started meanwhile cancels this token and the result is dropped.
                    var drawables = LoadDrawable(context, cancellationToken);

                    // If the load failed rather than being cancelled, an empty <svg></svg>
                    // drawable is used so the view still has a drawable. GetDrawable is tried
                    // first, then CreateSvgDrawable sized to the current Width and Height.
                    if (drawables == null && !cancellationToken.IsCancellationRequested)
                    {
                        Drawable d = SvgFactory.GetDrawable(null, "<svg></svg>", cancellationToken, null, _fillMode, _viewportTransform);
                        if (d == null)
                            d = SvgFactory.CreateSvgDrawable(null, "<svg></svg>", Width, Height, cancellationToken, null, _fillMode, _viewportTransform);
                        if (d != null)
                            drawables = Tuple.Create(d, (SvgPictureDrawable)null, (SvgPictureDrawable)null);
                    }

                    if (!cancellationToken.IsCancellationRequested && drawables != null)
                    {
                        // The callback checks the token again because a newer Load may have
                        // started after it was queued.
                        Post(() =>
                        {
                            if (cancellationToken.IsCancellationRequested)
                                return;
                            // The state drawables are assigned before SetImage so that
                            // ConfigureBounds, called from SetImageInternal, gives them bounds
                            // too.
                            ImageDisabledDrawable = drawables.Item3;
                            ImageSelectedDrawable = drawables.Item2;
                            var change2 = SetImage(drawables.Item1);
                            // Pushes the layout direction to drawables that did not exist at the
                            // last resolve.
                            ResolveLayoutDirection();
                            InvalidateLayout(change2, cancellationToken);
                        });
                    }
                });
            }
            else
            {
                // Same steps as the asynchronous branch, run inline on the calling thread with no
                // posting.
                var drawables = LoadDrawable(context, cancellationToken);

                if (drawables == null && !cancellationToken.IsCancellationRequested)
                {
                    Drawable d = SvgFactory.GetDrawable(null, "<svg></svg>", cancellationToken, null, _fillMode, _viewportTransform);
                    if (d == null)
                        d = SvgFactory.CreateSvgDrawable(null, "<svg></svg>", Width, Height, cancellationToken, null, _fillMode, _viewportTransform);
                    if (d != null)
                        drawables = Tuple.Create(d, (SvgPictureDrawable)null, (SvgPictureDrawable)null);
                }

                if (!cancellationToken.IsCancellationRequested && drawables != null)
                {
                    ImageDisabledDrawable = drawables.Item3;
                    ImageSelectedDrawable = drawables.Item2;
                    var change2 = SetImage(drawables.Item1);
                    ResolveLayoutDirection();
                    InvalidateLayout(change2, cancellationToken);
                }
            }

        }

        /// <summary>
        /// Returns the main, selected and disabled drawables. It returns null on cancellation, on
        /// an exception, or when no main drawable could be built. A mapping string that fails to
        /// parse is logged and treated as absent: the main drawable is built without a mapper, and
        /// a state drawable is not built at all.
        /// </summary>
        private Tuple<Drawable, SvgPictureDrawable, SvgPictureDrawable> LoadDrawable(Context context, CancellationToken ct)
        {
            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.LoadDrawableStart, _svgId, _svgString, _svgRawResourceId));

            Drawable drawable = null;

            SvgPictureDrawable sd = null;
            SvgPictureDrawable sdd = null;

            ISvgColorMapper colorMapper = null;
            if (_colorMappingString != null)
            {
                try
                {
                    colorMapper = SvgColorMapperFactory.FromString(_colorMappingString);
                }
                catch
                {
                    Log.Error(ThisAssembly.Strings.SvgImageView.LogTag, string.Format(ThisAssembly.Strings.SvgImageView.ColorMapError, _svgId, _colorMappingString));
                }
            }

            ISvgColorMapper colorMapperSelected = null;
            if (_colorMappingSelectedString != null)
            {
                try
                {
                    colorMapperSelected = SvgColorMapperFactory.FromString(_colorMappingSelectedString);
                }
                catch
                {
                    Log.Error(ThisAssembly.Strings.SvgImageView.LogTag, string.Format(ThisAssembly.Strings.SvgImageView.ColorMapSelectedError, _svgId, _colorMappingSelectedString));
                }
            }

            ISvgColorMapper colorMapperDisabled = null;
            if (_colorMappingDisabledString != null)
            {
                try
                {
                    colorMapperDisabled = SvgColorMapperFactory.FromString(_colorMappingDisabledString);
                }
                catch
                {
                    Log.Error(ThisAssembly.Strings.SvgImageView.LogTag, string.Format(ThisAssembly.Strings.SvgImageView.ColorMapDisabledError, _svgId, _colorMappingDisabledString));
                }
            }

            try
            {
                drawable = string.IsNullOrWhiteSpace(_svgString) ?
                    SvgFactory.GetDrawable(context, _svgRawResourceId, ct, colorMapper, _fillMode, _viewportTransform) :
                    SvgFactory.GetDrawable(context, _svgString, ct, colorMapper, _fillMode, _viewportTransform);
                // In design mode a null result from GetDrawable for markup is retried with
                // CreateSvgDrawable, sized to the view's current Width and Height.
                if (drawable == null)
                {
                    if (Site?.DesignMode == true && !string.IsNullOrWhiteSpace(_svgString) && !ct.IsCancellationRequested)
                    {
                        drawable = SvgFactory.CreateSvgDrawable(context, _svgString, Width, Height, ct, colorMapper, _fillMode, _viewportTransform);
                    }
                }

                if (drawable == null || ct.IsCancellationRequested)
                    return null;

                // A main drawable of another Drawable type gets no trace flag or id.
                if (drawable is SvgPictureDrawable p0)
                {
                    p0.TraceEnabled = TraceEnabled;
                    p0.SvgId = _svgId;
                }

                // Each state drawable renders the same source again with its own mapper. A null
                // result stays null, and CheckCurrentStatus then falls back to the main drawable.
                if (colorMapperSelected != null)
                {
                    sd = string.IsNullOrWhiteSpace(_svgString) ?
                        SvgFactory.GetDrawable(context, _svgRawResourceId, ct, colorMapperSelected, _fillMode, _viewportTransform) :
                        SvgFactory.GetDrawable(context, _svgString, ct, colorMapperSelected, _fillMode, _viewportTransform);
                    if (ct.IsCancellationRequested)
                        return null;

                    if (sd != null)
                    {
                        sd.TraceEnabled = TraceEnabled;
                        sd.SvgId = _svgId;
                    }
                }

                if (colorMapperDisabled != null)
                {
                    sdd = string.IsNullOrWhiteSpace(_svgString) ?
                        SvgFactory.GetDrawable(context, _svgRawResourceId, ct, colorMapperDisabled, _fillMode, _viewportTransform) :
                        SvgFactory.GetDrawable(context, _svgString, ct, colorMapperDisabled, _fillMode, _viewportTransform);
                    if (ct.IsCancellationRequested)
                        return null;
                    if (sdd != null)
                    {
                        sdd.TraceEnabled = TraceEnabled;
                        sdd.SvgId = _svgId;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the factories is logged with the view id, resource id,
                // markup, message and stack trace, and the load counts as failed.
                Log.Error(ThisAssembly.Strings.SvgImageView.LogTag, string.Format(ThisAssembly.Strings.SvgImageView.InitSvgError, _svgId, _svgRawResourceId, _svgString, e.Message, e.StackTrace));
                return null;
            }

            // AutoMirrored is applied last so drawables built after the most recent AutoMirrored
            // change still match it.
            drawable.AutoMirrored = AutoMirrored;
            if (sd != null)
                sd.AutoMirrored = AutoMirrored;
            if (sdd != null)
                sdd.AutoMirrored = AutoMirrored;

            return Tuple.Create(drawable, sd, sdd);
        }

        /// <summary>
        /// Lets the base View accept scheduling and invalidation requests from any of the three
        /// drawables this view owns.
        /// </summary>
        protected override bool VerifyDrawable(Drawable who)
        {
            return _drawable == who || ImageSelectedDrawable == who || ImageDisabledDrawable == who || base.VerifyDrawable(who);
        }

        /// <summary>
        /// Owned drawables cause a PostInvalidate, so a callback from a non-UI thread still leads
        /// to a redraw on the UI thread.
        /// </summary>
        public override void InvalidateDrawable(Drawable drawable)
        {
            if (_drawable == drawable || ImageSelectedDrawable == drawable || ImageDisabledDrawable == drawable)
            {
                PostInvalidate();
            }
            else
            {
                base.InvalidateDrawable(drawable);
            }
        }

        private Drawable _drawable;
        private int _drawableWidth;
        private int _drawableHeight;
        /// <summary>
        /// Defaults to Stretch, the same default LoadParams uses for the fillMode attribute.
        /// </summary>
        private SvgFillMode _fillMode = SvgFillMode.Stretch;

        /// <summary>
        /// The old drawable's callback is cleared and its scheduled work cancelled, so it no longer
        /// invalidates this view. The new one gets this view as callback and the current drawable
        /// state, and its intrinsic size is cached. _drawable is assigned before ConfigureBounds,
        /// which returns early while _drawable is null or the view is still 0 by 0.
        /// </summary>
        private void SetImageInternal(Drawable d)
        {
            if (_drawable != null)
            {
                _drawable.SetCallback(null);
                UnscheduleDrawable(_drawable);
            }

            if (d != null)
            {
                d.SetCallback(this);
                if (d.IsStateful)
                    d.SetState(GetDrawableState());

                DrawableWidth = d.IntrinsicWidth;
                DrawableHeight = d.IntrinsicHeight;

                _drawable = d;

                ConfigureBounds(Width, Height);
            }
            else
            {
                _drawable = null;
                DrawableWidth = DrawableHeight = -1;
            }
        }

        /// <summary>
        /// Computes the size from the intrinsic size, padding, the two measure modes and FillMode.
        /// With no drawable, no positive intrinsic size, or an AtMost or Exactly spec of size 0,
        /// the result stays 0 by 0.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var widthSpecMode = MeasureSpec.GetMode(widthMeasureSpec);
            var widthSpecSize = MeasureSpec.GetSize(widthMeasureSpec);

            var heightSpecMode = MeasureSpec.GetMode(heightMeasureSpec);
            var heightSpecSize = MeasureSpec.GetSize(heightMeasureSpec);

            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.OnMeasure, _svgId, widthSpecMode, widthSpecSize, heightSpecMode, heightSpecSize, _fillMode, DrawableWidth, DrawableHeight));

            var measureResultSize = System.Drawing.Size.Empty;

            void SetDimensionsResult(int x, int y)
            {
                measureResultSize.Width = x;
                measureResultSize.Height = y;
            }

            var intfw = DrawableWidth;
            var intfh = DrawableHeight;

            // True when either cached intrinsic dimension is 0 or -1, meaning the drawable reports
            // no usable size.
            var isIntrinsicSizeSpec = intfw <= float.Epsilon || intfh <= float.Epsilon;
            if (_drawable != null && !isIntrinsicSizeSpec && (widthSpecSize > 0 || widthSpecMode == MeasureSpecMode.Unspecified) && (heightSpecSize > 0 || heightSpecMode == MeasureSpecMode.Unspecified))
            {
                // With both modes Exactly, the spec sizes are used as they are.
                if ((widthSpecMode == MeasureSpecMode.Exactly) && (heightSpecMode == MeasureSpecMode.Exactly))
                {
                    SetDimensionsResult(widthSpecSize, heightSpecSize);
                }
                else
                {
                    var paddingW = PaddingStart + PaddingEnd;
                    var paddingH = PaddingTop + PaddingBottom;

                    // Aspect ratio of width over height; a 200 by 100 drawable gives 2.
                    var iwbyih = (float)intfw / intfh;
                    // Both modes Unspecified: the result starts from the larger of the spec size
                    // and the intrinsic size plus padding, and unless the mode is ToBounds the
                    // height is derived from the width. Example: intrinsic 200 by 100, no padding
                    // and spec sizes 0 give a width of 200 and a height of ceil(200 / 2) = 100.
                    if ((widthSpecMode == MeasureSpecMode.Unspecified) && (heightSpecMode == MeasureSpecMode.Unspecified))
                    {
                        var drawableDimensions = new System.Drawing.Size(Math.Max(widthSpecSize, intfw), Math.Max(heightSpecSize, intfh));
                        SetDimensionsResult(Math.Max(widthSpecSize, intfw + paddingW), Math.Max(heightSpecSize, intfh + paddingH));

                        if (FillMode != SvgFillMode.ToBounds)
                        {
                            if (measureResultSize.Width == 0)
                            {
                                measureResultSize.Width = (int)Math.Ceiling(drawableDimensions.Height * iwbyih) + paddingW;
                            }
                            else
                            {
                                measureResultSize.Height = (int)Math.Ceiling(drawableDimensions.Width / iwbyih) + paddingH;
                            }
                        }
                    }
                    else if (heightSpecMode == MeasureSpecMode.Unspecified)
                    {
                        if (FillMode == SvgFillMode.Stretch)
                        {
                            SetDimensionsResult(widthSpecSize, (int)Math.Ceiling(Math.Max(0, widthSpecSize - paddingW) / iwbyih) + paddingH);
                        }
                        else
                        {
                            SetDimensionsResult(widthSpecSize, Math.Max(heightSpecSize, intfh + paddingH));
                        }
                    }
                    else if (widthSpecMode == MeasureSpecMode.Unspecified)
                    {
                        if (FillMode == SvgFillMode.Stretch)
                        {
                            SetDimensionsResult((int)Math.Ceiling(Math.Max(0, heightSpecSize - paddingH) * iwbyih) + paddingW, heightSpecSize);
                        }
                        else
                        {
                            SetDimensionsResult(Math.Max(widthSpecSize, intfw + paddingW), heightSpecSize);
                        }
                    }
                    else if (FillMode == SvgFillMode.ToBounds)
                    {
                        SetDimensionsResult(widthSpecSize, heightSpecSize);
                    }
                    else if (widthSpecMode == MeasureSpecMode.Exactly)
                    {
                        var h = (int)Math.Ceiling(Math.Max(0, widthSpecSize - paddingW) / iwbyih) + paddingH;
                        SetDimensionsResult(widthSpecSize, Math.Min(h, heightSpecSize));
                    }
                    else if (heightSpecMode == MeasureSpecMode.Exactly)
                    {
                        SetDimensionsResult(Math.Min((int)Math.Ceiling(Math.Max(0, heightSpecSize - paddingH) * iwbyih) + paddingW, widthSpecSize), heightSpecSize);
                    }
                    else
                    {
                        // Both AtMost: DimensionExtensions.Scale fits the intrinsic size into the
                        // padded space for the fill mode. A Cover result is clipped to that space,
                        // then padding is added and each side is capped at its spec size.
                        var w = (double)DrawableWidth;
                        var h = (double)DrawableHeight;
                        var spw = Math.Max(0, widthSpecSize - paddingW);
                        var sph = Math.Max(0, heightSpecSize - paddingH);
                        DimensionExtensions.Scale(ref w, ref h, spw, sph, FillMode);

                        if (FillMode == SvgFillMode.Cover)
                        {
                            if (w > spw)
                            {
                                w = spw;
                            }
                            if (h > sph)
                            {
                                h = sph;
                            }
                        }

                        SetDimensionsResult(
                            Math.Min(widthSpecSize, paddingW + (int)Math.Ceiling(w)),
                            Math.Min(heightSpecSize, paddingH + (int)Math.Ceiling(h))
                        );
                    }
                }
            }

            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.OnMeasureResult, _svgId, measureResultSize.Width, measureResultSize.Height));
            SetMeasuredDimension(measureResultSize.Width, measureResultSize.Height);
            // Measuring is a point where the framework has usually resolved the direction, so it
            // is copied to the drawables here as well.
            ResolveLayoutDirection();
        }

        /// <summary>
        /// Bounds depend on the final size, so they are recomputed whenever the size changes.
        /// </summary>
        protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
            base.OnSizeChanged(w, h, oldw, oldh);
            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.OnSizeChanged, _svgId, w, h));

            ConfigureBounds(w, h);
        }

        /// <summary>
        /// Gives all three drawables one rectangle inside the padding. It returns early with no
        /// drawable or a zero dimension and leaves the bounds for the next size change.
        /// </summary>
        private void ConfigureBounds(int w, int h)
        {
            if (_drawable == null || w == 0 || h == 0)
            {
                return;
            }

            var contentWidth = w - PaddingStart - PaddingEnd;
            var contentHeight = h - PaddingTop - PaddingBottom;
            // The left offset is PaddingStart only when LayoutDirection is Ltr; any other value
            // uses PaddingEnd, which is on the left in right-to-left layouts.
            var paddingStart = LayoutDirection == LayoutDirection.Ltr ? PaddingStart : PaddingEnd;

            int _l;
            int _t;
            int _r;
            int _b;

            // The intrinsic size is scaled into the content area for the fill mode, and a Cover
            // result is clipped to that area so the bounds stay inside the padding.
            if (FillMode != SvgFillMode.ToBounds)
            {
                var resultWidthasDouble = (double)DrawableWidth;
                var resultHeightasDouble = (double)DrawableHeight;
                DimensionExtensions.Scale(ref resultWidthasDouble, ref resultHeightasDouble, contentWidth, contentHeight, FillMode);

                if (FillMode == SvgFillMode.Cover)
                {
                    if (resultWidthasDouble > contentWidth)
                    {
                        resultWidthasDouble = contentWidth;
                    }
                    if (resultHeightasDouble > contentHeight)
                    {
                        resultHeightasDouble = contentHeight;
                    }
                }

                // Determine how much there is to the left and right of the image.
                int absoluteGravity = (int)Android.Views.Gravity.GetAbsoluteGravity(Gravity, LayoutDirection);
                int extraXs;
                // GetAbsoluteGravity maps Start and End to Left and Right for the layout
                // direction. Only exact CenterHorizontal and Right get an offset; anything else,
                // including Left, keeps 0. Example: content 300 wide and image 200 centered give
                // round(100 / 2) = 50.
                switch (absoluteGravity & (int)GravityFlags.HorizontalGravityMask)
                {
                    case (int)GravityFlags.CenterHorizontal:
                        extraXs = (int)Math.Round((contentWidth - resultWidthasDouble) / 2);
                        break;
                    case (int)GravityFlags.Right:
                        extraXs = (int)Math.Round(contentWidth - resultWidthasDouble);
                        break;
                    default:
                        extraXs = 0;
                        break;
                }
                // Determine how much there is above and below the image.
                int extraYs;
                // The vertical axis works the same way: Bottom puts the whole gap above the image,
                // so content 300 high and image 120 give 180.
                switch (absoluteGravity & (int)GravityFlags.VerticalGravityMask)
                {
                    case (int)GravityFlags.CenterVertical:
                        extraYs = (int)Math.Round((contentHeight - resultHeightasDouble) / 2);
                        break;
                    case (int)GravityFlags.Bottom:
                        extraYs = (int)Math.Round(contentHeight - resultHeightasDouble);
                        break;
                    default:
                        extraYs = 0;
                        break;
                }



                // Left and top are padding plus gravity offset; right and bottom add the scaled
                // size and are rounded from the double values.
                _l = paddingStart + extraXs;
                _t = PaddingTop + extraYs;
                _r = (int)Math.Round(paddingStart + extraXs + resultWidthasDouble);
                _b = (int)Math.Round(PaddingTop + extraYs + resultHeightasDouble);
            }
            else
            {
                // ToBounds fills the whole content area whatever the drawable's aspect ratio.
                _l = paddingStart;
                _t = PaddingTop;
                _r = paddingStart + contentWidth;
                _b = PaddingTop + contentHeight;
            }
            _drawable.SetBounds(_l, _t, _r, _b);
            ImageSelectedDrawable?.SetBounds(_l, _t, _r, _b);
            ImageDisabledDrawable?.SetBounds(_l, _t, _r, _b);

            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.ConfigureBounds, _svgId, contentWidth, contentHeight));
        }

        /// <summary>
        /// Below API 23 (M), a hardware-accelerated window gets the software layer set again. The
        /// drawables then take the layout direction that attaching has made available.
        /// </summary>
        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            if (IsHardwareAccelerated && Build.VERSION.SdkInt < BuildVersionCodes.M)
                SetLayerType(LayerType.Software, null);

            ResolveLayoutDirection();
        }

        /// <summary>
        /// Disabled is returned only when a disabled drawable exists and the view is disabled.
        /// Otherwise Selected is returned when a selected drawable exists and the view is either
        /// pressed with IsHighlightOnPressedEnabled or selected with IsSelectionEnabled. Every
        /// other case is Normal.
        /// </summary>
        private Status CheckCurrentStatus()
        {
            if (ImageDisabledDrawable == null || Enabled)
            {
                if (ImageSelectedDrawable == null || ((!Pressed || !IsHighlightOnPressedEnabled) && (!Selected || !IsSelectionEnabled)))
                {
                    return Status.Normal;
                }
                else
                {
                    return Status.Selected;
                }
            }
            else
            {
                return Status.Disabled;
            }
        }


        /// <summary>
        /// Picks the drawable for the current status and records that status for the Pressed and
        /// Selected setters. The drawable is skipped while the cached intrinsic size is not
        /// positive. With TraceEnabled, a label with the view's id is drawn 10 and 20 pixels in
        /// from the top-left of the clip bounds.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.OnDraw, _svgId));

            _lastDrawableStatus = CheckCurrentStatus();

            var currentDrawable = _lastDrawableStatus == Status.Disabled ? ImageDisabledDrawable : _lastDrawableStatus == Status.Selected ? ImageSelectedDrawable : _drawable;
            Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.OnDrawMessage, _svgId, _lastDrawableStatus, currentDrawable?.Bounds.Width(), currentDrawable?.Bounds.Height(), Width, Height, DrawableWidth, DrawableHeight, _lastDrawableStatus, currentDrawable == _drawable, _svgString, _svgRawResourceId));

            canvas.DrawColor(Color.Transparent);
            if (DrawableWidth > 0 && DrawableHeight > 0)
            {
                currentDrawable?.Draw(canvas);
            }
            if (TraceEnabled)
            {
                var info = string.Format(ThisAssembly.Strings.SvgImageView.DrawInfo, _svgId);
                var paint = new TextPaint { Color = Color.Wheat, TextSize = 24, StrokeWidth = 4 };
                var layout = new StaticLayout(info, paint, (int)canvas.Width, Layout.Alignment.AlignNormal, 1.0f, 0.0f, false);
                canvas.Save();
                var clipBounds = new Rect();
                canvas.GetClipBounds(clipBounds);
                canvas.Translate(clipBounds.Left + 10, clipBounds.Top + 20);
                layout.Draw(canvas);
                canvas.Restore();
            }
        }


        /// <summary>
        /// -1 tells parent layouts that this view has no text baseline to align to.
        /// </summary>
        public override int Baseline => -1;

        /// <summary>
        /// Redraws only when the new value changes the status OnDraw would choose; after a draw,
        /// pressing a view with no selected drawable posts nothing.
        /// </summary>
        public override bool Pressed
        {
            set
            {
                if (Pressed != value)
                {
                    Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.Pressed, _svgId, value));
                    base.Pressed = value;
                    if (CheckCurrentStatus() != _lastDrawableStatus)
                        PostInvalidate();
                }
            }
            get
            {

                return base.Pressed;
            }
        }

        /// <summary>
        /// Always posts a redraw, although activation does not feed into CheckCurrentStatus.
        /// </summary>
        public override bool Activated
        {
            set
            {
                base.Activated = value;
                PostInvalidate();
            }
            get
            {
                return base.Activated;
            }
        }

        /// <summary>
        /// Same rule as Pressed, with IsSelectionEnabled as the gate inside CheckCurrentStatus.
        /// </summary>
        public override bool Selected
        {
            set
            {
                if (Selected != value)
                {
                    Logger?.LogTrace(string.Format(ThisAssembly.Strings.SvgImageView.Selected, _svgId, value));
                    base.Selected = value;
                    if (CheckCurrentStatus() != _lastDrawableStatus)
                        PostInvalidate();
                }
            }
            get
            {
                return base.Selected;
            }
        }

        /// <summary>
        /// On explicit disposal, any pending load is cancelled so its posted callback does nothing,
        /// and Disposed is raised for IComponent listeners before the base view is released.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _loadTaskCancellationTokenSource.Cancel();
                Disposed?.Invoke(this, EventArgs.Empty);
            }
            base.Dispose(disposing);
        }
    }
}
