// Stand-in for SignaturePad.Forms' SignaturePadView (package not served by the registry): keeps the strokes
// drawn on it and renders them to a real PNG or JPEG image; a blank pad gives no image, as the package does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SignaturePad.Forms
{
    public enum SignatureImageFormat
    {
        Png,
        Jpeg
    }

    public class SignaturePadView : Grid
    {
        public static readonly BindableProperty StrokeColorProperty = BindableProperty.Create(nameof(StrokeColor), typeof(Color), typeof(SignaturePadView), Color.Black);
        public static readonly BindableProperty StrokeWidthProperty = BindableProperty.Create(nameof(StrokeWidth), typeof(float), typeof(SignaturePadView), 2f);
        public static readonly BindableProperty CaptionTextProperty = BindableProperty.Create(nameof(CaptionText), typeof(string), typeof(SignaturePadView), "Sign above the line");
        public static readonly BindableProperty CaptionTextColorProperty = BindableProperty.Create(nameof(CaptionTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty PromptTextColorProperty = BindableProperty.Create(nameof(PromptTextColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty SignatureLineColorProperty = BindableProperty.Create(nameof(SignatureLineColor), typeof(Color), typeof(SignaturePadView), Color.Gray);
        public static readonly BindableProperty ClearTextProperty = BindableProperty.Create(nameof(ClearText), typeof(string), typeof(SignaturePadView), "Clear");

        readonly object _gate = new object();
        readonly List<Point[]> _strokes = new List<Point[]>();

        public Color StrokeColor { get => (Color)GetValue(StrokeColorProperty); set => SetValue(StrokeColorProperty, value); }
        public float StrokeWidth { get => (float)GetValue(StrokeWidthProperty); set => SetValue(StrokeWidthProperty, value); }
        public string CaptionText { get => (string)GetValue(CaptionTextProperty); set => SetValue(CaptionTextProperty, value); }
        public Color CaptionTextColor { get => (Color)GetValue(CaptionTextColorProperty); set => SetValue(CaptionTextColorProperty, value); }
        public Color PromptTextColor { get => (Color)GetValue(PromptTextColorProperty); set => SetValue(PromptTextColorProperty, value); }
        public Color SignatureLineColor { get => (Color)GetValue(SignatureLineColorProperty); set => SetValue(SignatureLineColorProperty, value); }
        public string ClearText { get => (string)GetValue(ClearTextProperty); set => SetValue(ClearTextProperty, value); }

        /// <summary>Raised when a finger lifts at the end of a stroke.</summary>
        public event EventHandler StrokeCompleted;

        /// <summary>Raised when the pad is cleared.</summary>
        public event EventHandler Cleared;

        /// <summary>True when nothing has been drawn.</summary>
        public bool IsBlank
        {
            get { lock (_gate) return _strokes.Count == 0; }
        }

        /// <summary>The strokes on the pad, each a list of points in pad coordinates.</summary>
        public IEnumerable<IEnumerable<Point>> Strokes
        {
            get { lock (_gate) return _strokes.Select(s => (IEnumerable<Point>)s.ToArray()).ToArray(); }
            set
            {
                lock (_gate)
                {
                    _strokes.Clear();
                    if (value != null)
                        _strokes.AddRange(value.Where(s => s != null).Select(s => s.ToArray()).Where(s => s.Length > 0));
                }
            }
        }

        /// <summary>A stroke drawn by the signer's finger (pad coordinates); raises StrokeCompleted.</summary>
        public void AddStroke(IEnumerable<Point> points)
        {
            var stroke = points?.ToArray() ?? new Point[0];
            if (stroke.Length == 0)
                return;
            lock (_gate) _strokes.Add(stroke);
            StrokeCompleted?.Invoke(this, EventArgs.Empty);
        }

        public void Clear()
        {
            lock (_gate) _strokes.Clear();
            Cleared?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The signature as an encoded image, or null when the pad is blank. With <paramref name="shouldCrop"/>
        /// the image covers only the strokes; otherwise the pad's size.
        /// </summary>
        public Task<Stream> GetImageStreamAsync(SignatureImageFormat format, bool shouldCrop = true, bool keepAspectRatio = true)
        {
            Point[][] strokes;
            lock (_gate) strokes = _strokes.ToArray();
            if (strokes.Length == 0)
                return Task.FromResult<Stream>(null);

            var canvas = SignatureRenderer.Draw(strokes, StrokeWidth, StrokeColor, BackgroundColor, format, shouldCrop, Width, Height);
            byte[] bytes = format == SignatureImageFormat.Png ? ImageEncoders.EncodePng(canvas) : ImageEncoders.EncodeJpeg(canvas);
            return Task.FromResult<Stream>(new MemoryStream(bytes, false));
        }
    }
}
