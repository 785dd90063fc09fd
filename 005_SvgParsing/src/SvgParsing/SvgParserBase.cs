/*
 * Walks an SVG-style XML stream with an XmlReader. Each start tag becomes an attribute dictionary
 * and is dispatched on its local name, and each end tag goes to CloseElement. A stack of
 * ParseFrame objects, seeded by Parse with a base frame, tracks group nesting together with CSS
 * rules pushed by style elements, so closing a group pops exactly what it added. Three flags (the
 * top frame's skipped state plus hidden and ignored blocks) suppress the shape handlers while
 * still letting structural elements through. Shape, group and text elements are wrapped in an
 * ElementContext and handed to abstract hooks for subclasses, bracketed by handler.A and handler.B
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Xml;
using XamSvg;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;

namespace SvgParsing
{
	internal abstract class SvgParserBase : ISvgHandler
	{
		/// <summary>
		/// The top frame is the current group scope. CreateContext takes its parent from Peek, so
		/// the stack must not be empty while elements are read, which the frame pushed by Parse
		/// ensures.
		/// </summary>
		private readonly Stack<ParseFrame> m_dictStack = new Stack<ParseFrame>();
		/// <summary>
		/// Passed to every ElementContext created here, so rules pushed by a style element stay in
		/// it until the enclosing group frame pops them.
		/// </summary>
		private readonly CssParser m_cssParser = new CssParser();

		private ISvgColorMapper m_colorMapper;
		public ISvgColorMapper GetColorMapper() => m_colorMapper;
		public void SetColorMapper(ISvgColorMapper colorMapper) => m_colorMapper = colorMapper;

		private IMatrix m_customMatrix;
		public IMatrix GetTransform() => m_customMatrix;
		public void SetTransform(IMatrix matrix) => m_customMatrix = matrix;

		private bool m_ParseSucceeded;
		public bool ParseSucceeded { get => m_ParseSucceeded; set => m_ParseSucceeded = value; }

		private bool m_documentEnd;
		public bool IsDocumentEnd() => m_documentEnd;
		public void SetDocumentEnd(bool documentEnd) => m_documentEnd = documentEnd;

		/// <summary>
		/// Mirrors the top frame's b() value and is recomputed by UpdateSkippedContext after every
		/// push and pop of a group frame.
		/// </summary>
		protected bool inSkippedContext;
		protected PclRectangleF rootBounds;
		protected PclRectangleF elementBounds;
		protected GradientDefinition currentShape;
		protected PaintDefinition currentPaint;
		protected SvgShapeBuilder shapeFactory;
		protected ElementHandler handler;
		/// <summary>
		/// These are plain booleans, not counters: a nested block of the same kind clears the flag
		/// at its own closing tag.
		/// </summary>
		private bool inHiddenBlock;
		private bool inIgnoredBlock;

		public PclRectangleF GetElementBounds() => elementBounds;

		/// <summary>
		/// Only seeds the stack with a parentless base frame holding one attribute pair; it reads
		/// no XML itself, so it has to run before ReadElements, whose CreateContext calls Peek on
		/// this stack.
		/// </summary>
		public virtual void Parse(XmlReader xmlReader, CancellationToken cancel)
		{
			var attributes = new Dictionary<string, string>();
			attributes.Add(Strings.StringTable.GetString49(), Strings.StringTable.GetString50());

			var dictWrapper2 = new ElementContext(null, attributes, false, m_cssParser);

			m_dictStack.Push(new ParseFrame(null, dictWrapper2, false));
		}

		protected void ReadElements(XmlReader reader, CancellationToken cancel)
		{
			// The method also recurses for the overlay fragment below, so a true from OpenElement
			// ends only the current level of reading, not the outer one.
			while (reader.Read())
			{
				if (cancel.IsCancellationRequested)
				{
					// Checked once per node, so cancellation lands between nodes and surfaces as
					// an OperationCanceledException.
					cancel.ThrowIfCancellationRequested();
				}

				if (reader.NodeType == XmlNodeType.Element)
				{
					// Keys are qualified attribute names from reader.Name, so prefixed attributes
					// keep their prefix.
					Dictionary<string, string> attributes = new Dictionary<string, string>();

					if (reader.MoveToFirstAttribute())
					{
						do
						{
							attributes.Add(reader.Name, reader.Value);
						}
						while (reader.MoveToNextAttribute());
					}
					// Returns the reader from the last attribute to the element node, so LocalName
					// and IsEmptyElement in OpenElement describe the element and not an attribute.
					reader.MoveToElement();

					if (OpenElement(reader.LocalName, attributes, reader))
					{
						// Stops reading at this level once the root element has set the
						// document-end state.
						return;
					}
				}
				else if (reader.NodeType == XmlNodeType.EndElement)
				{
					// When n.A() is true, the closing tag matches the root name and the document
					// has not ended, a second XML fragment is built from a format string and read
					// with the same dispatch before the root's own CloseElement runs.
					if (n.A() && reader.LocalName.Equals(Strings.StringTable.GetString51()) && !IsDocumentEnd())
					{
						// Example: a bounds height of 248 gives 248 / 2 / 124 = 1. Invariant
						// culture keeps the decimal separator a dot in the formatted text.
						float scale = GetElementBounds().Height / 2f / 124f;
						StringReader overlayText = new StringReader(
							string.Format(
								CultureInfo.InvariantCulture,
								Strings.StringTable.GetString52(),
								scale, GetElementBounds().Left, GetElementBounds().Top)
						);

						XmlReaderSettings settings = new XmlReaderSettings();
						settings.IgnoreComments = true;
						settings.IgnoreWhitespace = true;
						settings.CheckCharacters = false;
						settings.Async = true;

						// The fragment shares this parser's stack, flags and handler, so its
						// elements land in the current frame.
						using (XmlReader overlayReader = XmlReader.Create(overlayText, settings))
						{
							ReadElements(overlayReader, cancel);
						}
					}
					// Runs for every end tag, including the root, after any fragment has been
					// read.
					CloseElement(reader.LocalName, reader.Name);
				}
			}
		}

		/// <summary>
		/// Returns true only when the root element was read and left the document-end state set;
		/// every other path returns false. Names compare case-insensitively, and the shape branches
		/// run only outside skipped, hidden and ignored contexts.
		/// </summary>
		private bool OpenElement(string name, Dictionary<string, string> attributes, XmlReader reader)
		{
			if (name.Equals(Strings.StringTable.GetString51(), StringComparison.OrdinalIgnoreCase))
			{
				ReadRootElement(attributes);

				if (IsDocumentEnd())
				{
					return true;
				}
			}
			else if (name.Equals(Strings.StringTable.GetString53(), StringComparison.OrdinalIgnoreCase))
			{
				// XmlReader reports no EndElement for an empty element, so a block is entered only
				// for non-empty tags, keeping it paired with the CloseElement that leaves it.
				if (!reader.IsEmptyElement)
				{
					EnterIgnoredBlock(attributes);
				}
			}
			else if (name.Equals(Strings.StringTable.GetString54(), StringComparison.OrdinalIgnoreCase))
			{
				if (!reader.IsEmptyElement)
				{
					EnterHiddenBlock(attributes);
				}
			}
			else if (name.Equals(Strings.StringTable.GetString55(), StringComparison.OrdinalIgnoreCase))
			{
				// Same pairing rule: a frame pushed for an empty group would never be popped,
				// because no end tag would follow.
				if (!reader.IsEmptyElement)
				{
					OpenGroupFrame(attributes);
				}
			}
			else if (name.Equals(Strings.StringTable.GetString56(), StringComparison.OrdinalIgnoreCase))
			{
				OnSymbolOpen(attributes);
			}
			else if (name.Equals(Strings.StringTable.GetString57(), StringComparison.OrdinalIgnoreCase))
			{
				ReadFirstGradient(attributes);
			}
			else if (name.Equals(Strings.StringTable.GetString58(), StringComparison.OrdinalIgnoreCase))
			{
				ReadSecondGradient(attributes);
			}
			else if (name.Equals(Strings.StringTable.GetString59(), StringComparison.OrdinalIgnoreCase))
			{
				ReadGradientStop(attributes);
			}
			else if (name.Equals(Strings.StringTable.GetString60(), StringComparison.OrdinalIgnoreCase))
			{
				ReadPaint(attributes);
			}
			else if (name.Equals(Strings.StringTable.GetString2(), StringComparison.OrdinalIgnoreCase))
			{
				if (!reader.IsEmptyElement)
				{
					// Advances to the first child; if it is text or CDATA, its value is the
					// stylesheet. The outer loop continues from this node, so the style's end tag
					// is still seen.
					reader.Read();

					if (reader.NodeType == XmlNodeType.Text
						|| reader.NodeType == XmlNodeType.CDATA)
					{
						AddStyleSheet(attributes, reader.Value);
					}
				}
			}
			else if (name.Equals(Strings.StringTable.GetString61(), StringComparison.OrdinalIgnoreCase))
			{
				OnSvgOpen(attributes);
			}
			else if (!inSkippedContext && !inHiddenBlock && !inIgnoredBlock)
			{
				if (name.Equals(Strings.StringTable.GetString62(), StringComparison.OrdinalIgnoreCase))
				{
					HandleText(attributes);
				}
				else if (name.Equals(Strings.StringTable.GetString63(), StringComparison.OrdinalIgnoreCase))
				{
					HandlePoly(attributes);
				}
				else if (name.Equals(Strings.StringTable.GetString64(), StringComparison.OrdinalIgnoreCase))
				{
					HandleLine(attributes);
				}
				else if (name.Equals(Strings.StringTable.GetString65(), StringComparison.OrdinalIgnoreCase))
				{
					HandleEllipse(attributes);
				}
				else if (name.Equals(Strings.StringTable.GetString66(), StringComparison.OrdinalIgnoreCase))
				{
					HandleCircle(attributes);
				}
				else if (name.Equals(Strings.StringTable.GetString67(), StringComparison.OrdinalIgnoreCase))
				{
					HandleRect(attributes);
				}
				else if (name.Equals(Strings.StringTable.GetString68(), StringComparison.OrdinalIgnoreCase))
				{
					HandleGroup(attributes);
				}
			}
			return false;
		}

		/// <summary>
		/// The count from Push is added to the top frame's C() value, and CloseGroupFrame later
		/// hands that value to PopCount, so a style element's rules live until its enclosing frame
		/// closes.
		/// </summary>
		private void AddStyleSheet(Dictionary<string, string> attributes, string styleText)
		{
			int count = m_cssParser.Push(styleText);
			ParseFrame frame = m_dictStack.Peek();
			frame.A(frame.C() + count);
		}

		protected virtual void CloseElement(string localName, string name)
		{
			if (localName.Equals(Strings.StringTable.GetString51()))
			{
				handler.a();
			}
			else if (localName.Equals(Strings.StringTable.GetString55()))
			{
				CloseGroupFrame();
			}
			else if (localName.Equals(Strings.StringTable.GetString54()))
			{
				LeaveHiddenBlock();
			}
			else if (localName.Equals(Strings.StringTable.GetString53()))
			{
				LeaveIgnoredBlock();
			}
		}

		private void EnterHiddenBlock(Dictionary<string, string> attributes)
		{
			inHiddenBlock = true;
		}

		private void LeaveHiddenBlock()
		{
			inHiddenBlock = false;
		}

		private void EnterIgnoredBlock(Dictionary<string, string> attributes)
		{
			inIgnoredBlock = true;
		}

		private void LeaveIgnoredBlock()
		{
			inIgnoredBlock = false;
		}

		/// <summary>
		/// Derives the root bounds. The viewBox supplies x, y, width and height, missing parts fall
		/// back to separate attributes, and a zero size in both directions becomes 100 by 100.
		/// </summary>
		private void ReadRootElement(Dictionary<string, string> attributes)
		{
			float? x = null;
			float? y = null;
			float? width = null;
			float? height = null;

			string viewBox = AttributeReader.A(attributes, Strings.StringTable.GetString69(), null);
			if (!string.IsNullOrWhiteSpace(viewBox))
			{
				// With a limit of four, extra values stay inside the fourth part: "0 0 10 20 30"
				// gives "20 30", which fails to parse and leaves height to the attribute fallback.
				string[] parts = viewBox.Split(new char[] { ' ', ',', '\t', '\n', '\r' }, 4, StringSplitOptions.RemoveEmptyEntries);
				if (parts != null && parts.Length == 4)
				{
					if (float.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
					{
						x = value;
					}
					if (float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					{
						y = value;
					}
					if (float.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					{
						width = value;
					}
					if (float.TryParse(parts[3], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					{
						height = value;
					}
				}
			}

			// A viewBox origin wins over the position attributes, which default to 0.
			float left = x ?? AttributeReader.A(attributes, Strings.StringTable.GetString70(), 0);
			float top = y ?? AttributeReader.A(attributes, Strings.StringTable.GetString71(), 0);

			// A size taken from the viewBox is kept even when it is 0; only a missing or negative
			// one consults the width or height attribute.
			if (width == null || width < 0)
			{
				AttributeReader.A(attributes, Strings.StringTable.GetString72(), null, out width);
			}
			if (height == null || height < 0)
			{
				AttributeReader.A(attributes, Strings.StringTable.GetString73(), null, out height);
			}
			// Comparisons with null are false, so a size that is still missing stays null here and
			// becomes 0 just below.
			if (width < 0)
			{
				width = 0;
			}
			if (height < 0)
			{
				height = 0;
			}

			float finalWidth = width ?? 0;
			float finalHeight = height ?? 0;

			// The default applies only when both sizes are zero: viewBox "0 0 0 50" keeps width 0
			// and height 50.
			if (finalWidth < Single.Epsilon && finalHeight < Single.Epsilon)
			{
				finalWidth = 100f;
				finalHeight = 100f;
			}

			elementBounds = new PclRectangleF(left, top, finalWidth, finalHeight);
			// The custom matrix, if set, transforms the final rectangle, so GetElementBounds and
			// the overlay scale both see the transformed bounds.
			if (GetTransform() != null)
			{
				elementBounds = GetTransform().TransformRect(elementBounds);
			}

			if (!IsDocumentEnd())
			{
				handler.A();
			}
		}

		/// <summary>
		/// handler.A runs before the push, and its result is stored in the frame so CloseGroupFrame
		/// knows whether to call handler.B. The parent is null when the stack is empty.
		/// </summary>
		private void OpenGroupFrame(Dictionary<string, string> attributes)
		{
			bool hasClass = handler.A(attributes);
			ParseFrame parent = m_dictStack.Count > 0 ? m_dictStack.Peek() : null;
			m_dictStack.Push(new ParseFrame(parent, CreateContext(attributes, true), hasClass));
			UpdateSkippedContext();
		}

		private void CloseGroupFrame()
		{
			// Pops the frame pushed by OpenGroupFrame and calls handler.B if the frame's stored
			// flag is set. It then pops the frame's C() count of CSS rules and recomputes the
			// skipped state from the new top frame.
			ParseFrame frame = m_dictStack.Pop();

			if (frame.B())
			{
				handler.B();
			}

			if (frame.C() != 0)
			{
				m_cssParser.PopCount(frame.C());
			}

			UpdateSkippedContext();
		}

		private void UpdateSkippedContext()
		{
			// An empty stack counts as not skipped.
			inSkippedContext = m_dictStack.Count != 0 && m_dictStack.Peek().b();
		}

		/// <summary>
		/// Uses the top frame's A() as the parent context; Peek throws InvalidOperationException on
		/// an empty stack.
		/// </summary>
		private ElementContext CreateContext(Dictionary<string, string> attributes, bool isGroup = false)
		{
			return new ElementContext(m_dictStack.Peek().A(), attributes, isGroup, m_cssParser);
		}

		private void ReadPaint(Dictionary<string, string> attributes)
		{
			currentPaint = shapeFactory.ReadPaintById(attributes);
		}

		private void ReadFirstGradient(Dictionary<string, string> attributes)
		{
			currentShape = shapeFactory.ReadGradientById(attributes, true);
		}

		private void ReadSecondGradient(Dictionary<string, string> attributes)
		{
			currentShape = shapeFactory.ReadGradientById(attributes, false);
		}

		private void ReadGradientStop(Dictionary<string, string> attributes)
		{
			GradientStop stop = shapeFactory.ReadGradientStop(CreateContext(attributes, false));
			// A stop outside any gradient, or inside one without an id, leaves currentShape null,
			// and the stop is then dropped.
			currentShape?.A(stop);
		}

		private void OnSymbolOpen(Dictionary<string, string> attributes)
		{
		}

		/// <summary>
		/// As in the handlers below, handler.B runs after the hook only when handler.A returned
		/// true, keeping the two calls paired per element. Here handler.A runs before the context
		/// is created rather than after.
		/// </summary>
		private void HandleGroup(Dictionary<string, string> attributes)
		{
			bool hasClass = handler.A(attributes);

			ElementContext dictW2 = CreateContext(attributes);
			OnGroupOpen(dictW2);

			if (hasClass)
			{
				handler.B();
			}
		}

		private void HandleRect(Dictionary<string, string> attributes)
		{
			ElementContext dictW2 = CreateContext(attributes);
			bool hasClass = handler.A(attributes);
			OnRectOpen(dictW2);
			if (hasClass)
			{
				handler.B();
			}
		}

		private void HandleCircle(Dictionary<string, string> attributes)
		{
			ElementContext dictW2 = CreateContext(attributes);
			bool hasClass = handler.A(attributes);
			OnCircleOpen(dictW2);
			if (hasClass)
			{
				handler.B();
			}
		}

		private void HandleEllipse(Dictionary<string, string> attributes)
		{
			ElementContext dictW2 = CreateContext(attributes);
			bool hasClass = handler.A(attributes);
			OnEllipseOpen(dictW2);
			if (hasClass)
			{
				handler.B();
			}
		}

		private void HandleLine(Dictionary<string, string> attributes)
		{
			ElementContext dictW2 = CreateContext(attributes);
			bool hasClass = handler.A(attributes);
			OnLineOpen(dictW2);
			if (hasClass)
			{
				handler.B();
			}
		}

		private void HandlePoly(Dictionary<string, string> attributes)
		{
			ElementContext dictW2 = CreateContext(attributes);
			bool hasClass = handler.A(attributes);
			OnPolyOpen(dictW2);
			if (hasClass)
			{
				handler.B();
			}
		}

		private void HandleText(Dictionary<string, string> attributes)
		{
			ElementContext dictW2 = CreateContext(attributes);
			bool hasClass = handler.A(attributes);

			OnTextOpen(dictW2);

			if (hasClass)
			{
				handler.B();
			}
		}

		/// <summary>
		/// Called for its matched element with the raw attributes and no context, whatever the
		/// skipped or hidden state.
		/// </summary>
		protected abstract void OnSvgOpen(Dictionary<string, string> attributes);

		protected abstract void OnGroupOpen(ElementContext context);

		protected abstract void OnRectOpen(ElementContext context);

		protected abstract void OnCircleOpen(ElementContext context);

		protected abstract void OnEllipseOpen(ElementContext context);

		protected abstract void OnLineOpen(ElementContext context);

		protected abstract void OnPolyOpen(ElementContext context);

		protected abstract void OnTextOpen(ElementContext context);
	}
}
