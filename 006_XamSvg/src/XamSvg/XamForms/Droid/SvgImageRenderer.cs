/*
 * Android view that renders a Forms SvgImage element by mirroring the element's properties onto
 * the base SvgImageView. Binding happens through IVisualElementRenderer.SetElement, which goes
 * through the Element setter into SetElement. There the old element is unhooked, and the new
 * element's values are pushed by UpdateSvg before its PropertyChanged is handled by
 * SvgImageOnPropertyChanged. Each svg change also measures the svg and writes that size back to
 * the element. Click handling is subscribed only while the element is enabled, not input
 * transparent and HasClicked is true, with _isClickable recording whether OnClick is currently
 * hooked.
 */
using System;
using System.ComponentModel;
using System.Threading;
using Android.Content;
using Android.Views;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Text.Lookup;
using XamSvg.Abstractions.Utils;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using IVisualElementRenderer = Xamarin.Forms.Platform.Android.IVisualElementRenderer;
using VisualElementTracker = Xamarin.Forms.Platform.Android.VisualElementTracker;
using View = Android.Views.View;

namespace XamSvg.XamForms.Droid
{
    /// <summary>
    ///     Renders a <see cref="SvgImage" /> on an <see cref="global::Android.Widget.ImageView" />.
    /// </summary>
    public sealed class SvgImageRenderer : SvgImageView, IVisualElementRenderer, IEffectControlProvider
    {
        /// <summary>
        /// True exactly while OnClick is subscribed to Click; only AddClick and RemoveClick change
        /// it, so the handler can never be attached twice.
        /// </summary>
        private bool _isClickable;
        private readonly ILogger _logger;
        /// <summary>
        /// Backing field of Element; null until the first SetElement and again after unbinding,
        /// which is why OnClick uses a null-conditional call.
        /// </summary>
        private SvgImage _svgElement;

        /// <summary>
        /// Created lazily for the first non-null element, reused for any later element, and
        /// disposed only in Dispose.
        /// </summary>
        private VisualElementTracker _tracker;
        /// <summary>
        /// Holds the view's own LabelFor, captured on the first SetLabelFor call, so a later call
        /// with a null id can restore it.
        /// </summary>
        private int? _currentLabelFor;

        /// <summary>
        /// Runs before any renderer instance exists, so the svg library is initialized before the
        /// base SvgImageView is constructed.
        /// </summary>
        static SvgImageRenderer()
        {
            Setup.InitSvgLib();
        }

        public SvgImageRenderer(Context context) : base(context)
        {
            // we fetch the logger on our own to avoid filling the Forms.Log if no logging service is used
            ILogger logger = DependencyService.Get<ILogger<SvgImage>>();
            // Falls back to NullLogger so every later LogTrace call works without null checks.
            _logger = logger ?? NullLogger.Instance;
            _logger.LogTrace(StringTable.GetString41());
        }

        /// <summary>
        /// Initialize Forms to be also handle <see cref="SvgImage"/> elements.
        /// </summary>
        public static void InitializeForms()
        {
            Setup.InitSvgLib();
            Forms.SetFlags(StringTable.GetString42());
        }

        protected override void OnAttachedToWindow()
        {
            // Re-evaluates the click subscription at every attach, so it matches the element's
            // state at that moment.
            UpdateClickable();

            base.OnAttachedToWindow();
        }

        private void UpdateClickable()
        {
            // Example: an enabled element with HasClicked true but InputTransparent set gives
            // false, so a hooked OnClick is removed.
            var isClickable = _svgElement != null && !_svgElement.InputTransparent && _svgElement.IsEnabled && _svgElement.HasClicked;
            // Acts only when the wanted state differs from the current one; when both match,
            // nothing changes, so repeated calls are harmless.
            switch (_isClickable)
            {
                case true when !isClickable:
                    RemoveClick();
                    break;
                case false when isClickable:
                    AddClick();
                    break;
            }
        }

        private void AddClick()
        {
            if (!_isClickable)
            {
                _isClickable = true;
                Click += OnClick;
            }
        }

        private void RemoveClick()
        {
            // Guard keeps Click -= from running when nothing was subscribed and keeps _isClickable
            // consistent.
            if (!_isClickable) return;
            Click -= OnClick;
            _isClickable = false;
        }

        private void OnClick(object sender, EventArgs e)
        {
            Element?.RaiseClicked();
        }

        private SvgImage Element
        {
            get => _svgElement;
            set
            {
                // Assigning the same instance is ignored, so SetElement does not run again and
                // double-subscribe PropertyChanged.
                if (_svgElement == value) return;
                var oldElement = _svgElement;
                _svgElement = value;
                SetElement(new ElementChangedEventArgs<SvgImage>(oldElement, _svgElement));
            }
        }

        private void SetElement(ElementChangedEventArgs<SvgImage> changed)
        {
            _logger.LogTrace($"ElementChanged to {changed.NewElement?.ImageIndex}; new is set: {changed.NewElement != null}; old is set: {changed.OldElement != null})");
            // Listeners are notified first, before the old element is unhooked and the new one is
            // pushed onto the view.
            ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(changed.OldElement, changed.NewElement));

            // old is set
            if (changed.OldElement != null)
            {
                RemoveClick();
                changed.OldElement.PropertyChanged -= SvgImageOnPropertyChanged;

                if (changed.NewElement == null)
                {
                    // When the element is unbound with no replacement, its internal size is reset
                    // to zero.
                    changed.OldElement.SetSizeInternal(Size.Zero, StringTable.GetString44());
                }
            }

            // new is set
            if (changed.NewElement != null)
            {
                // Makes sure the Android view has an id before it is tracked.
                this.EnsureId();

                if (_tracker == null)
                {
                    _tracker = new VisualElementTracker(this);
                }

                // Pushes all current values before subscribing, so the handler only reacts to
                // later changes.
                UpdateSvg();
                changed.NewElement.PropertyChanged += SvgImageOnPropertyChanged;
            }

            // Moves effect registration from the old element to the new one; either side may be
            // null.
            EffectUtilities.RegisterEffectControlProvider(this, changed.OldElement, changed.NewElement);
        }

        private void SvgImageOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Every change is forwarded to ElementPropertyChanged before this renderer reacts to
            // it.
            ElementPropertyChanged?.Invoke(this, e);

            if (e.PropertyName == SvgImage.VisibleSizeProperty.PropertyName)
            {
                _logger.LogTrace($"Visible size changed to {_svgElement.VisibleSize.Width}x{_svgElement.VisibleSize.Height} with svg: {_svgElement.Svg}");
            } 
            else if (e.PropertyName == SvgImage.SvgProperty.PropertyName)
            {
                _logger.LogTrace($"Svg for {_svgElement.Width}x{_svgElement.Height} changed to: {_svgElement.Svg}");
                // Same order as UpdateSvg: the element's size is computed from the new svg,
                // animation starts, and only then is the svg handed to the view.
                UpdateSvgSize(_svgElement.Svg, CancellationToken.None);
                _svgElement.StartAnimationIfAnimated();
                base.Svg = _svgElement.Svg;
            }
            else if (e.PropertyName == SvgImage.ColorMappingProperty.PropertyName)
            {
                base.ColorMapping = _svgElement.ColorMapping;
            }
            else if (e.PropertyName == SvgImage.ColorMappingSelectedProperty.PropertyName)
            {
                base.ColorMappingSelected = _svgElement.ColorMappingSelected;
            }
            else if (e.PropertyName == VisualElement.InputTransparentProperty.PropertyName ||
                     e.PropertyName == VisualElement.IsEnabledProperty.PropertyName ||
                     e.PropertyName == SvgImage.ClickedProperty.PropertyName)
            {
                // All three properties feed the clickable condition in UpdateClickable, so any of
                // them can add or remove the click handler.
                UpdateClickable();
            }
            else if (e.PropertyName == SvgImage.FillModeProperty.PropertyName)
            {
                base.FillMode = _svgElement.FillMode;
            }
            else if (e.PropertyName == SvgImage.IsSelectedProperty.PropertyName)
            {
                Selected = _svgElement.IsSelected;
            }
            else if (e.PropertyName == SvgImage.IsHighlightEnabledProperty.PropertyName)
            {
                base.IsHighlightOnPressedEnabled = _svgElement.IsHighlightEnabled;
                // These flags only change drawing, so Invalidate forces a redraw with the new
                // value.
                Invalidate();
            }
            else if (e.PropertyName == SvgImage.IsSelectionEnabledProperty.PropertyName)
            {
                base.IsSelectionEnabled = _svgElement.IsSelectionEnabled;
                Invalidate();
            }
            else if (e.PropertyName == SvgImage.ViewportTransformProperty.PropertyName)
            {
                base.ViewportTransform = _svgElement.ViewportTransform;
                Invalidate();
            }
            else if (e.PropertyName == SvgImage.IsLoadAsyncProperty.PropertyName)
            {
                base.IsLoadAsync = _svgElement.IsLoadAsync;
            }
            else if (e.PropertyName == VisualElement.AutomationIdProperty.PropertyName)
            {
                // AutomationId is mirrored to ContentDescription, as in UpdateSvg.
                ContentDescription = Element.AutomationId;
            }
        }

        /// <summary>
        /// Updates the rendered for the <see cref="_svgElement"/>.
        /// </summary>
        private void UpdateSvg()
        {
            // Copies every mirrored property in one pass; _svgElement must be non-null here, which
            // SetElement ensures.
            _logger.LogTrace("Updating Svg on native image view to: " + _svgElement.Svg);
            ContentDescription = _svgElement.AutomationId;
            base.ColorMapping = _svgElement.ColorMapping;
            base.ColorMappingSelected = _svgElement.ColorMappingSelected;
            Selected = _svgElement.IsSelected;
            base.FillMode = _svgElement.FillMode;

            base.ViewportTransform = _svgElement.ViewportTransform;
            base.IsLoadAsync = _svgElement.IsLoadAsync;
            base.IsHighlightOnPressedEnabled = _svgElement.IsHighlightEnabled;
            base.IsSelectionEnabled = _svgElement.IsSelectionEnabled;
            UpdateSvgSize(_svgElement.Svg, CancellationToken.None);
            _svgElement.StartAnimationIfAnimated();
            // Svg is assigned after the other properties, so the view already has the mapping,
            // fill mode and transform when it receives the svg.
            base.Svg = _svgElement.Svg;

            // Runs last so the click state follows the newly bound element.
            UpdateClickable();
        }

        /// <summary>
        /// Updates the <see cref="SvgImage.Size"/> of the element.
        /// </summary>
        private void UpdateSvgSize(String svg, CancellationToken cancellationToken)
        {
            // Bounds are requested with zero width and height in Scale mode, and the result
            // becomes the element's Size.
            var size = SvgFactory.GetBounds(Context, svg, 0, 0, SvgFillMode.Scale, cancellationToken);
            _svgElement.SetSizeInternal(new Size(size.Width, size.Height), StringTable.GetString49());
        }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal: unhooks the click handler and property listener and
            // disposes the tracker; base disposal always runs.
            if (disposing)
            {
                RemoveClick();
                if (_svgElement != null)
                {
                    _svgElement.PropertyChanged -= SvgImageOnPropertyChanged;
                }
                _tracker?.Dispose();
            }
            base.Dispose(disposing);
        }

        SizeRequest IVisualElementRenderer.GetDesiredSize(int widthConstraint, int heightConstraint)
        {
            // Measures with the given constraints and reports the measured size as the request,
            // with a zero minimum size.
            Measure(widthConstraint, heightConstraint);
            return new SizeRequest(new Size(MeasuredWidth, MeasuredHeight), default(Size));
        }

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            // Anything that is not an SvgImage, including null, throws instead of binding.
            Element = element as SvgImage ?? throw new ArgumentException(StringTable.GetString50());
        }

        void IVisualElementRenderer.SetLabelFor(int? id)
        {
            // Example: the view's LabelFor is 12 and a first call passes 5, so 12 is stored and
            // LabelFor becomes 5; a later call with null restores 12.
            if (_currentLabelFor == null)
            {
                _currentLabelFor = LabelFor;
            }

            LabelFor = (int)(id ?? _currentLabelFor);
        }

        /// <summary>
        /// No-op until an element has been bound and the tracker exists.
        /// </summary>
        void IVisualElementRenderer.UpdateLayout() => _tracker?.UpdateLayout();

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        public event EventHandler<PropertyChangedEventArgs> ElementPropertyChanged;

        VisualElement IVisualElementRenderer.Element => Element;

        VisualElementTracker IVisualElementRenderer.Tracker => _tracker;

        public View View => this;

        /// <summary>
        /// Null because the renderer is a single view with no child group.
        /// </summary>
        public ViewGroup ViewGroup => null;

        /// <inheritdoc />
        public override bool OnTouchEvent(MotionEvent e)
        {
            return base.OnTouchEvent(e);
        }

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            // A new host is built for each effect, giving this view as control and no container
            // group.
            new EffectHost(this).RegisterEffect(effect);
        }

        private class EffectHost : IEffectControlProvider
        {
            private readonly View _container;
            private readonly ViewGroup _viewGroup;

            public EffectHost(View container, ViewGroup viewGroup = null)
            {
                _container = container;
                _viewGroup = viewGroup;
            }

            public void RegisterEffect(Effect effect)
            {
                var platformEffect = effect as PlatformEffect;
                // Effects that are not PlatformEffect are ignored.
                if (platformEffect == null)
                {
                    return;
                }
                platformEffect.SetControl(_container);
                // Always null here, because the renderer creates EffectHost without a ViewGroup.
                platformEffect.SetContainer(_viewGroup);
            }
        }
    }
}
