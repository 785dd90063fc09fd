/*
 * Adapts parsed SVG elements to Android graphics: a shader element that exposes a bitmap, a
 * builder that records drawing into a Picture, and a paint state that maps fill, stroke, color and
 * opacity settings onto one reused Paint. The paint state keeps one fill gradient and one stroke
 * gradient, and turns a gradient into a shader only when bounds are supplied.
 */
using Android.Graphics;
using System.Xml;
using System.Collections.Generic;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using XamSvg.Shared.Elements;
using System.Threading;
using XamSvg.Shared;
namespace Drawing
{
	internal interface IPaintTarget
	{
		void Apply(Paint paint);
	}
	internal class ShaderBase : SvgElement
	{
		public Bitmap Bitmap
		{
			get
			{
				// Until parsing succeeds the bitmap is hidden and null is returned.
				if (!base.ParseSucceeded)
				{
					return null;
				}
				return ap;
			}
		}
		public ShaderBase(int width, int height) : base()
		{
			an = width;
			ao = height;
		}
		public override void End()
		{
		}
	}
	internal class SvgDocumentBuilder : SvgElement
	{
		public override void Parse(XmlReader xmlReader, CancellationToken cancel)
		{
			// A new Picture is created before the base parse runs, so each parse records into a
			// fresh picture.
			aq = new Picture();
			base.Parse(xmlReader, cancel);
		}
		public override void Begin()
		{
			// Adding 0.5 before the int cast rounds positive sizes to the nearest pixel, e.g. 99.6
			// becomes 100.
			au = aq.BeginRecording((int)(this.a.Width + 0.5f), (int)(this.a.Height + 0.5f));
			PclRectangleF pclRect = this.a;
			// Shifts drawing so the rectangle's top-left lands at the origin, e.g. Left 10, Top 5
			// translates by -10, -5.
			if ((pclRect.Left != 0f) || (pclRect.Top != 0f))
			{
				au.Translate(-pclRect.Left, -pclRect.Top);
			}
		}
		public override void End()
		{
			aq.EndRecording();
		}
	}
	internal partial class PaintState : PaintStyleBase
	{
		public PaintState(XamSvg.ISvgColorMapper colorMapper) : base(colorMapper)
		{
			dh = new Paint();
			dm = (float)1.0;
		}
		public Paint GetPaint()
		{
			return dh;
		}
		protected override void ApplyFillMode(bool fill)
		{
			var style = fill ? Paint.Style.Fill : Paint.Style.Stroke;
			// Reset wipes the previous shader, color and width, so anti-aliasing and style must be
			// set again afterwards.
			dh.Reset();
			dh.AntiAlias = true;
			dh.SetStyle(style);
			if (fill)
			{
				di = null;
			}
			else
			{
				dj = null;
			}
		}
		protected override void AssignGradient(ShaderBase givenPaint, bool fill)
		{
			var paint = (GradientShader)givenPaint;
			paint.A(base.A);
			if (fill)
			{
				di = paint;
			}
			else
			{
				dj = paint;
			}
		}
		public void ApplyFillGradient(PclRectangleF bounds)
		{
			// Does nothing when no fill gradient has been assigned.
			if (di != null)
			{
				dh.SetShader(di.CreateShader(bounds));
			}
		}
		public void ApplyStrokeGradient(PclRectangleF bounds)
		{
			if (dj != null)
			{
				dh.SetShader(dj.CreateShader(bounds));
			}
		}
		/// <summary>
		/// These arrays are indexed by the enums' integer values, so their order must match those
		/// values.
		/// </summary>
		protected static Paint.Cap[] dk = new Paint.Cap[]{Paint.Cap.Round, Paint.Cap.Square, Paint.Cap.Butt};
		protected static Paint.Join[] dl = new Paint.Join[]{Paint.Join.Miter, Paint.Join.Round, Paint.Join.Bevel};
		protected override void ApplyStrokeSettings(float? strokeWidth, CapStyle? strokeLineCap, JoinStyle? strokeLineJoin)
		{
			if (strokeWidth.HasValue)
			{
				dh.StrokeWidth = (float)strokeWidth.Value;
			}
			if (strokeLineCap.HasValue)
			{
				dh.StrokeCap = dk[(int)strokeLineCap.Value];
			}
			if (strokeLineJoin.HasValue)
			{
				dh.StrokeJoin = dl[(int)strokeLineJoin.Value];
			}
		}
		protected override void ApplyColor(CxColor cxColor, bool fill)
		{
			Color androidColor = new Color((int)cxColor);
			dh.Color = androidColor;
			// The color's own alpha is scaled by the stored opacity, e.g. 200 × 0.5 gives 100.
			dh.Alpha = (int)(androidColor.A * dm);
		}
		protected override void ApplyOpacity(float alpha)
		{
			// The opacity is stored so that later color changes keep it; 0.5 gives alpha 127 after
			// truncation.
			dm = alpha;
			dh.Alpha = (int)(alpha * 255f);
		}
		protected override ShaderBase CreateGradient(string defString, bool fill, Dictionary<string, string> defProps)
		{
			return new GradientShader(defString, fill, defProps);
		}
		public BlurPaintEffect CreatePropertyMap(Dictionary<string, string> attrs)
		{
			return new BlurPaintEffect(attrs);
		}
	}
}
