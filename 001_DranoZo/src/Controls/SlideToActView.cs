using System;
using Xamarin.Forms;

namespace DranoZo.Controls
{
    /// <summary>
    /// Slide-to-confirm bar: the TrackBar fills the control, the FillBar grows behind the Thumb
    /// as it is dragged, and SlideCompleted is raised when the thumb is let go at the far end.
    /// The thumb then returns to the start.
    /// </summary>
    public class SlideToActView : AbsoluteLayout
    {
        public static readonly BindableProperty ThumbProperty = BindableProperty.Create(nameof(Thumb), typeof(Xamarin.Forms.View), typeof(SlideToActView), propertyChanged: OnPartChanged);
        public static readonly BindableProperty TrackBarProperty = BindableProperty.Create(nameof(TrackBar), typeof(Xamarin.Forms.View), typeof(SlideToActView), propertyChanged: OnPartChanged);
        public static readonly BindableProperty FillBarProperty = BindableProperty.Create(nameof(FillBar), typeof(Xamarin.Forms.View), typeof(SlideToActView), propertyChanged: OnPartChanged);

        public event EventHandler SlideCompleted;

        double _thumbX, _panStartX, _panX;

        public SlideToActView()
        {
            var pan = new PanGestureRecognizer();
            pan.PanUpdated += OnPanUpdated;
            GestureRecognizers.Add(pan);
            SizeChanged += (s, e) => PlaceParts();
        }

        public Xamarin.Forms.View Thumb { get => (Xamarin.Forms.View)GetValue(ThumbProperty); set => SetValue(ThumbProperty, value); }
        public Xamarin.Forms.View TrackBar { get => (Xamarin.Forms.View)GetValue(TrackBarProperty); set => SetValue(TrackBarProperty, value); }
        public Xamarin.Forms.View FillBar { get => (Xamarin.Forms.View)GetValue(FillBarProperty); set => SetValue(FillBarProperty, value); }

        double ThumbWidth => Height > 0 ? Height : HeightRequest > 0 ? HeightRequest : 0;
        double MaxThumbX => Math.Max(Width - ThumbWidth, 0);

        static void OnPartChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var slider = (SlideToActView)bindable;
            // Track below fill below thumb, whatever order the parts are set in.
            slider.Children.Clear();
            foreach (var part in new[] { slider.TrackBar, slider.FillBar, slider.Thumb })
                if (part != null)
                    slider.Children.Add(part);
            slider.PlaceParts();
        }

        void PlaceParts()
        {
            if (TrackBar != null)
                SetLayoutBounds(TrackBar, new Rectangle(0, 0, Math.Max(Width, 0), ThumbWidth));
            if (FillBar != null)
                SetLayoutBounds(FillBar, new Rectangle(0, 0, _thumbX + ThumbWidth, ThumbWidth));
            if (Thumb != null)
                SetLayoutBounds(Thumb, new Rectangle(_thumbX, 0, ThumbWidth, ThumbWidth));
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    _panStartX = _thumbX;
                    _panX = 0;
                    break;
                case GestureStatus.Running:
                    _panX = e.TotalX;
                    _thumbX = Math.Min(Math.Max(_panStartX + e.TotalX, 0), MaxThumbX);
                    PlaceParts();
                    break;
                case GestureStatus.Completed:
                case GestureStatus.Canceled:
                    // Before the first layout the width is unknown; a slide to the right then counts.
                    bool reachedEnd = e.StatusType == GestureStatus.Completed && _panX > 0 && (Width <= 0 || _thumbX >= MaxThumbX - 1);
                    _thumbX = 0;
                    PlaceParts();
                    if (reachedEnd)
                        SlideCompleted?.Invoke(this, EventArgs.Empty);
                    break;
            }
        }
    }
}
