/*
 * Draws a recorded SVG Picture as an Android Drawable, scaled into its bounds by a fill mode and
 * optionally mirrored for right-to-left layout. Bound changes, ForcedSize and FillMode each rerun
 * ComputeBounds, which caches the offset and scaled size that Draw reads. Draw uses the pressed
 * picture when the state is pressed or focused and one exists. Before API 28 on
 * hardware-accelerated canvases it renders through a temporary bitmap; otherwise it draws straight
 * onto the canvas.
 */
using System;
using System.Drawing;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Microsoft.Extensions.Logging;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using Bitmap = Android.Graphics.Bitmap;
using Color = Android.Graphics.Color;
using Debug = System.Diagnostics.Debug;
using Size = System.Drawing.Size;

namespace XamSvg
{
	/// <summary>
	/// Implements an Android.Graphics.Drawable backed by a Picture
	/// </summary>
	public class SvgPictureDrawable : Drawable
	{
		// A serial number generator, to tell instances apart in traces.
		static int _serialNumberGenerator = 1;
		
		private readonly ILogger _log = Config.NativeLogger;
		private readonly Paint _paint = new Paint();
		private readonly int _serial = _serialNumberGenerator++;

		/// <summary>
		/// Null until SetBounds or OnBoundsChange runs; Draw skips drawing while it is null or
		/// empty.
		/// </summary>
		private Rect _bounds;
		private readonly Matrix _matrix = new Matrix();
		private readonly RectF _svgBounds;

		private int _x, _y;
		private float _scaledWidth, _scaledHeight;
		private bool _autoMirrored;
		private Size? _forcedSize;
		private SvgFillMode _fillMode;
		private bool _traceEnabled;
		private int _svgId;
		private bool _isPressed;
		private LayoutDirections _layoutDirection;

		public SvgPictureDrawable(Picture pic, RectF svgBounds, Picture picPressed = null)
		{
			Picture = pic;
			PicturePressed = picPressed;
			_svgBounds = svgBounds;
		}

		[Android.Runtime.Preserve(Conditional = true)]
		protected SvgPictureDrawable(IntPtr ptr, Android.Runtime.JniHandleOwnership owner) : base(ptr, owner) { }

		/// <summary>
		/// Null unless TraceEnabled, so every Log?. call here is skipped when tracing is off.
		/// </summary>
		private ILogger Log => TraceEnabled ? _log : null;

		public bool TraceEnabled
		{
			get { return _traceEnabled; }
			set { _traceEnabled = value; }
		}

		public int SvgId
		{
			get { return _svgId; }
			set { _svgId = value; }
		}

		public Picture Picture { get; }

		public Picture PicturePressed { get; }

		public bool IsPressed
		{
			get { return _isPressed; }
			private set { _isPressed = value; }
		}

		public override bool AutoMirrored
		{
			get { return _autoMirrored; }
			set { _autoMirrored = value; }
		}

		public LayoutDirections MyLayoutDirection
		{
			get { return _layoutDirection; }
			set { _layoutDirection = value; }
		}

		public Size? ForcedSize
		{
			get { return _forcedSize; }
			set
			{
				_forcedSize = value;
				// Recomputed at once so the next Draw uses the new size; FillMode does the same.
				this.ComputeBounds();
			}
		}

		public SvgFillMode FillMode
		{
			get { return _fillMode; }
			set
			{
				_fillMode = value;
				this.ComputeBounds();
			}
		}

		private void ComputeBounds()
		{
			// The area to fill comes from ForcedSize when set, else the current bounds, else 0;
			// the offset still uses the bounds' left and top.
			var width = (float)(this.ForcedSize?.Width ?? _bounds?.Width() ?? 0);
			var height = (float)(this.ForcedSize?.Height ?? _bounds?.Height() ?? 0);
			if (this.FillMode != SvgFillMode.Fill)
			{
				var w = Math.Round(_svgBounds?.Width() ?? 0);
				var h = Math.Round(_svgBounds?.Height() ?? 0);
				// The rounded SVG size is passed by ref, and the results are read back from w and
				// h.
				DimensionExtensions.Scale(ref w, ref h, width, height, this.FillMode);
				this._scaledWidth = (float)w;
				this._scaledHeight = (float)h;
				// Centres the scaled picture, rounding the half-gap; e.g. bounds at left 10 with
				// width 200 and a scaled width of 100 give x = 10 + (int)(50 + 0.5) = 60.
				this._x = (_bounds?.Left ?? 0) + (int)((width - this._scaledWidth) / 2.0f + 0.5f);
				this._y = (_bounds?.Top ?? 0) + (int)((height - this._scaledHeight) / 2.0f + 0.5f);
			}
			else
			{
				this._x = _bounds?.Left ?? 0;
				this._y = _bounds?.Top ?? 0;
				this._scaledWidth = width;
				this._scaledHeight = height;
			}
		}

		public override void Draw(Canvas canvas)
		{
			if (_bounds == null || _bounds.IsEmpty || Picture == null)
				return;

			// Mirroring needs both AutoMirrored and an Rtl value in MyLayoutDirection.
			var autoMirror = this._autoMirrored && (MyLayoutDirection == LayoutDirections.Rtl);

			Log?.LogTrace("Resource ID: {SvgId}, Svg Serial: {Serial} - Draw invoked, fillMode {FillMode}, width {Width}, height {Height}, x {X}, y {Y}, w {SvgWidth}, h {SvgHeight}, rtlMirror {RtlMirror}, autoMirrored {AutoMirrored}, layoutDirection {LayoutDirection}", SvgId, _serial, this.FillMode, this._scaledWidth, this._scaledHeight, this._x, this._y, this._svgBounds.Width(), this._svgBounds.Height(), autoMirror, this._autoMirrored, this.MyLayoutDirection);

			// RestoreToCount at the end undoes the mirroring matrix concatenated below.
			var saveCount = canvas.Save ();

			if (autoMirror)
			{
				// Reset clears the previous draw's matrix; with the scale applied first and the
				// translation after, x maps to width - x, flipping the image within the bounds
				// width.
				this._matrix.Reset();
				this._matrix.PostTranslate(_bounds.Width(), 0);
				this._matrix.PreScale(-1, 1);
				canvas.Concat(this._matrix);
			}

			//HACK: on hardware-accelerated canvases before Android P the picture is
			// rendered through a bitmap, otherwise it is drawn straight onto the canvas.
			if (canvas.IsHardwareAccelerated && (int) Build.VERSION.SdkInt < 28) //Build.VERSION_CODES.P
			{
				Log?.LogTrace("Resource ID: {SvgId}, Svg Serial: {Serial} - Bitmap rendering", SvgId, _serial);
				// The bitmap takes the floored scaled size, and the picture is drawn at its origin
				// before the bitmap is placed at (_x, _y).
				using (var tmpBm = Bitmap.CreateBitmap((int) Math.Floor(this._scaledWidth), (int) Math.Floor(this._scaledHeight), Bitmap.Config.Argb8888))
				{
					tmpBm.Density = canvas.Density;
					using (var picCanvas = new Canvas(tmpBm))
					{
						picCanvas.DrawColor(Color.Transparent);

						var bounds = new Rect(0, 0, (int) Math.Floor(this._scaledWidth), (int) Math.Floor(this._scaledHeight));
						// Falls back to the normal picture when no pressed picture was given.
						var thisPicture = IsPressed && PicturePressed != null ? PicturePressed : Picture;
						picCanvas.DrawPicture(thisPicture, bounds);
					}

					// Drawing through _paint applies the alpha and color filter set by SetAlpha
					// and SetColorFilter.
					canvas.DrawBitmap(tmpBm, this._x, this._y, this._paint);
					tmpBm.Recycle();
				}
			}
			else
			{
				canvas.DrawColor(Color.Transparent);
				var bounds = new Rect(this._x, this._y, (int) Math.Floor(this._x + this._scaledWidth), (int) Math.Floor(this._y + this._scaledHeight));
				var thisPicture = IsPressed && PicturePressed != null ? PicturePressed : Picture;
				canvas.DrawPicture(thisPicture, bounds);
			}

			canvas.RestoreToCount(saveCount);
		}

		public override void SetBounds(int left, int top, int right, int bottom)
		{
			this.Log?.LogTrace("Resource ID: {SvgId}, Svg Serial: {Serial} - SetBounds, left {Left}, top {Top}, right {Right}, bottom {Bottom}", SvgId, _serial, left, top, right, bottom);
			// base.SetBounds may call OnBoundsChange, which also stores bounds and recomputes; the
			// Rect stored here afterwards is the one kept.
			base.SetBounds(left, top, right, bottom);
			var newBounds = new Rect(left, top, right, bottom);
			this._bounds = newBounds;
			this.ComputeBounds();
		}

		protected override void OnBoundsChange(Rect bounds)
		{
			this.Log?.LogTrace("Resource ID: {SvgId}, Svg Serial: {Serial} - OnBoundsChange, left {Left}, top {Top}, right {Right}, bottom {Bottom}", SvgId, _serial, bounds.Left, bounds.Top, bounds.Right, bounds.Bottom);
			this._bounds = bounds;
			this.ComputeBounds();
		}

		public override bool IsStateful => true;

		public override int Opacity => -3 /*PixelFormat.TRANSLUCENT*/;

		public override int IntrinsicWidth
		{
			get
			{
				var padding = new Rect();
				this.GetPadding(padding);
				// Rounds to the nearest pixel before adding padding, e.g. a width of 24.6 gives
				// (int)(25.1) = 25.
				return (int) (0.5f + (this.ForcedSize?.Width ?? this._svgBounds.Width())) + padding.Width();
			}
		}

		public override int IntrinsicHeight
		{
			get
			{
				var padding = new Rect();
				this.GetPadding(padding);
				return (int) (0.5f + (this.ForcedSize?.Height ?? this._svgBounds.Height())) + padding.Height();
			}
		}

		public override void SetColorFilter(ColorFilter cf) => _paint.SetColorFilter(cf);
		public override void SetAlpha(int alpha) => _paint.Alpha = alpha;

		protected override bool OnStateChange(int[] states)
		{
			// Focused counts the same as pressed, so a focused drawable also shows the pressed
			// picture.
			var pressed = states.Any(c => c == 16842919 /*android.R.attr.state_pressed*/ || c == 16842908 /*android.R.attr.state_focused*/);
			// Returns false without invalidating when the state is unchanged, so repeated state
			// updates cause no redraw.
			if (pressed == IsPressed)
				return false;

			IsPressed = pressed;
			InvalidateSelf();

			return true;
		}
	}
}
