/*
 * Resolves fill and stroke for an element from its ElementContext and turns them into calls on
 * abstract hooks that a subclass implements. Paint and gradient definitions are registered by id
 * as the parser meets them and looked up later by reference, so a lookup finds only definitions
 * registered before it. ReadFill and ReadStroke both go through ApplyPaint and ReadPaintValue,
 * which choose between a referenced gradient and a parsed color. Separately, ExpandBounds grows a
 * content rectangle from a sentinel start so that callers can accumulate the extent of drawn
 * points.
 */
using System;
using System.Collections.Generic;
using XamSvg;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;

namespace SvgParsing
{
	internal abstract class SvgShapeBuilder
	{
		/// <summary>
		/// A later registration with the same id replaces the earlier one, since ReadPaintById and
		/// ReadGradientById assign through the indexer.
		/// </summary>
		protected readonly Dictionary<string, GradientDefinition> gradientsById = new Dictionary<string, GradientDefinition>();
		protected readonly Dictionary<string, PaintDefinition> paintsById = new Dictionary<string, PaintDefinition>();

		protected readonly ISvgColorMapper colorMapperRef;
		/// <summary>
		/// Starts with a float.MaxValue origin and a negative size as an empty sentinel;
		/// ExpandBounds and GetContentBounds compare Left and Top against float.MaxValue to tell
		/// whether any point was added.
		/// </summary>
		protected PclRectangleF contentBounds = new PclRectangleF(
			float.MaxValue,
			float.MaxValue,
			-float.MaxValue,
			-float.MaxValue);

		protected SvgShapeBuilder(ISvgColorMapper mapper) => colorMapperRef = mapper;

		protected abstract void SetFlag(bool isFill);

		protected abstract void AddPaint(PaintDefinition paint);

		protected abstract void AddGradient(GradientDefinition gradient, bool isFill);

		protected abstract void SetOpacity(float opacity);

		protected abstract void ApplyColor(CxColor color, bool isFill);

		protected abstract void ApplyGradientSettings(float? width, AlignmentMode? alignment, SideMode? side);

		protected abstract PaintDefinition CreatePaint(string id, Dictionary<string, string> attributes);

		protected abstract GradientDefinition CreateGradient(string id, bool isFirstKind, Dictionary<string, string> attributes);

		/// <summary>
		/// If no point was ever added, Left and Top are still float.MaxValue and every field comes
		/// back as 0, giving an empty rectangle at the origin.
		/// </summary>
		public PclRectangleF GetContentBounds() => new PclRectangleF(
			contentBounds.Left >= float.MaxValue
				? 0 : contentBounds.Left,
			contentBounds.Top >= float.MaxValue
				? 0 : contentBounds.Top,
			contentBounds.Left >= float.MaxValue || contentBounds.Right >= float.MaxValue
				? 0 : contentBounds.Width,
			contentBounds.Top >= float.MaxValue || contentBounds.Bottom >= float.MaxValue
				? 0 : contentBounds.Height);

		/// <summary>
		/// The first point replaces the sentinel origin without touching the size, because Left and
		/// Top are still float.MaxValue at that moment. Later points left of or above the box keep
		/// the far edge by enlarging width or height.
		/// </summary>
		public void ExpandBounds(float x, float y)
		{
			if (x < contentBounds.Left)
			{
				if (contentBounds.Left < float.MaxValue)
				{
					contentBounds.Width = contentBounds.Right - x;
				}
				contentBounds.X = x;
			}
			// Moving X or Y left or up keeps the right and bottom edges; width and height are
			// recomputed from the current origin when a point lies further right or down.
			if (x > contentBounds.Right)
			{
				contentBounds.Width = x - contentBounds.X;
			}
			if (y < contentBounds.Top)
			{
				if (contentBounds.Top < float.MaxValue)
				{
					contentBounds.Height = contentBounds.Bottom - y;
				}
				contentBounds.Y = y;
			}
			if (y > contentBounds.Bottom)
			{
				contentBounds.Height = y - contentBounds.Y;
			}
		}

		public void ExpandBoundsBySize(float x, float y, float width, float height)
		{
			ExpandBounds(x, y);
			// Expands by two opposite corners: x 2, y 3, width 4, height 5 adds (2, 3) and (6, 8).
			ExpandBounds(x + width, y + height);
		}


		protected bool IsFillUrl(ElementContext context)
		{
			return Strings.StringTable.GetString0().Equals(context.A(Strings.StringTable.GetString1(), true));
		}

		protected bool IsStrokeUrl(ElementContext context)
		{
			return Strings.StringTable.GetString0().Equals(context.A(Strings.StringTable.GetString49(), true));
		}

		protected bool IsClipUrl(ElementContext context)
		{
			return Strings.StringTable.GetString0().Equals(context.A(Strings.StringTable.GetString74(), true));
		}

		/// <summary>
		/// Returns false when the attribute chosen by isFill is absent. A paint reference and the
		/// opacity (default 1) are applied before the value is inspected, so they take effect even
		/// when no gradient or color is then found.
		/// </summary>
		private bool ReadPaintValue(ElementContext context, bool isFill)
		{
			string paintValue = context.A(isFill ? Strings.StringTable.GetString49() : Strings.StringTable.GetString74(), true);
			if (paintValue == null)
			{
				return false;
			}

			string paintReference = context.A(Strings.StringTable.GetString60(), true);
			if (paintReference != null && ElementContext.a(paintReference))
			{
				string paintId = ReferenceParser.a(paintReference);

				PaintDefinition paint = FindPaint(paintId);
				if (paint != null)
				{
					AddPaint(paint);
				}
			}
			float opacity = context.A(Strings.StringTable.GetString75(), 1f);
			SetOpacity(opacity);


			// A reference value resolves to a gradient id, and the result is true only if that id
			// was registered; AddGradient is skipped otherwise. Any other value is parsed as a
			// color together with its opacity attribute.
			if (ElementContext.a(paintValue))
			{
				string gradientId = ReferenceParser.a(paintValue);

				if (gradientsById.TryGetValue(gradientId, out GradientDefinition gradient))
				{
					AddGradient(gradient, isFill);
				}
				return (gradient != null);
			}

			string colorOpacity = context.A(isFill ? Strings.StringTable.GetString77() : Strings.StringTable.GetString76(), true);
			CxColor? color = ColorParser.A(paintValue, colorOpacity, colorMapperRef);
			if (color != null)
			{
				ApplyColor((CxColor)color, isFill);
				return true;
			}

			return false;
		}

		public bool ReadFill(ElementContext context)
		{
			if (IsFillUrl(context) || IsStrokeUrl(context))
			{
				return false;
			}

			// SetFlag(true) runs before the attribute check, so the subclass sees the fill flag
			// even when this method returns false.
			SetFlag(true);

			if (context.A(Strings.StringTable.GetString49(), true) == null)
			{
				return false;
			}

			return ApplyPaint(context, true);
		}

		public bool ReadStroke(ElementContext context)
		{
			if (IsFillUrl(context) || IsClipUrl(context))
			{
				return false;
			}

			SetFlag(false);

			return ApplyPaint(context, false);
		}


		private bool ApplyPaint(ElementContext context, bool isFill)
		{
			if (ReadPaintValue(context, isFill))
			{
				// Fill returns as soon as a paint was applied; only strokes go on to read width,
				// alignment and side.
				if (isFill)
				{
					return true;
				}

				AlignmentMode? alignment = null;
				SideMode? side = null;

				// Width defaults to 1, and unrecognised alignment or side strings leave those
				// values null.
				float width = context.A(Strings.StringTable.GetString78(), 1f);

				string alignmentValue = context.A(Strings.StringTable.GetString79(), true);
				if (alignmentValue == Strings.StringTable.GetString80())
				{
					alignment = AlignmentMode.A;
				}
				else if (alignmentValue == Strings.StringTable.GetString81())
				{
					alignment = AlignmentMode.a;
				}
				else if (alignmentValue == Strings.StringTable.GetString82())
				{
					alignment = AlignmentMode.B;
				}

				string sideValue = context.A(Strings.StringTable.GetString83(), true);
				if (sideValue == Strings.StringTable.GetString84())
				{
					side = SideMode.A;
				}
				else if (sideValue == Strings.StringTable.GetString80())
				{
					side = SideMode.a;
				}
				else if (sideValue == Strings.StringTable.GetString85())
				{
					side = SideMode.B;
				}

				// The settings hook runs even for a non-positive width, but success is reported
				// only for a width above 0: a width of "0" passes 0 to ApplyGradientSettings and
				// returns false.
				ApplyGradientSettings(width, alignment, side);
				return (width > 0);
			}
			return false;
		}

		private PaintDefinition FindPaint(string id)
		{
			if (!paintsById.TryGetValue(id, out PaintDefinition paint))
			{
				return null;
			}

			// Before it is returned, the found paint's A() receives the whole registry.
			paint.A(paintsById);
			return paint;
		}


		internal PaintDefinition ReadPaintById(Dictionary<string, string> attributes)
		{
			// A definition without the id attribute is neither created nor registered and null is
			// returned, which leaves the parser's current paint or gradient null.
			string id = AttributeReader.A(attributes, Strings.StringTable.GetString86(), null);
			if (id == null)
			{
				return null;
			}

			PaintDefinition paint = CreatePaint(id, attributes);
			paintsById[id] = paint;
			return paint;
		}

		internal GradientDefinition ReadGradientById(Dictionary<string, string> attributes, bool isFirstKind)
		{
			string id = AttributeReader.A(attributes, Strings.StringTable.GetString86(), null);
			if (id == null)
			{
				return null;
			}

			GradientDefinition gradient = CreateGradient(id, isFirstKind, attributes);
			gradientsById[id] = gradient;
			return gradient;
		}

		internal GradientStop ReadGradientStop(ElementContext context)
		{
			context.A(Strings.StringTable.GetString87(), 0f, out float offset);
			string colorValue = context.A(Strings.StringTable.GetString88(), true);
			string opacityValue = context.A(Strings.StringTable.GetString89(), true);

			// If the color does not parse, the fallback CxColor passed here is used. Its uint
			// conversion is stored with the offset, which defaults to 0.
			CxColor color = ColorParser.A(colorValue, opacityValue, colorMapperRef, new CxColor(255, 0, 0, 0)).Value;

			return new GradientStop(offset, (uint)color);
		}
	}
}
