namespace XamSvg
{
    using Drawing;

    using Android.Graphics;
    using Android.Util;

    using Localization;

    using XamSvg.Internals.Utils;
    using XamSvg.Shared.Cross;
    using XamSvg.Shared.Utils;

    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Xml;

    using System.Threading;

    /// <summary>
    /// Parses and reads SVG resources, producing an object that can be used to render an image of the SVG with Android's vector graphics API.
    /// </summary>
    public class SVGParser
    {
        /// <summary>
        /// Shared by every parse. DTDs are ignored and no resolver is set, so external entities are
        /// never fetched. Comments, whitespace and processing instructions are skipped, and invalid
        /// XML characters do not stop the read.
        /// </summary>
        internal static readonly XmlReaderSettings XmlSettings = new XmlReaderSettings
        {
            DtdProcessing = DtdProcessing.Ignore,
            IgnoreComments = true,
            IgnoreWhitespace = true,
            IgnoreProcessingInstructions = true,
            CheckCharacters = false,
            ValidationType = ValidationType.None,
            XmlResolver = null,
            Async = true,
        };

        /// <summary>
        /// Parses a stream representing an SVG/XML document into an SVG object.
        /// </summary>
        /// <param name="stream">An open SVG/XML document stream.</param>
        /// <param name="colorMapper">Mapper for color transformations.</param>
        /// <param name="viewportTransform">Additional transformation to apply to SVG viewport.</param>
        /// <param name="cancel">Cancellation token.</param>
        /// <returns>A parsed SVG object, or <c>null</c> if a parsing error occurred.</returns>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Fixed by Dispose(bool)")]
        public static Svg ParseSvgFromStream(Stream stream, ISvgColorMapper colorMapper, IMatrix viewportTransform, CancellationToken cancel)
        {
            // A byte order mark selects the encoding, otherwise UTF-8 is used. Disposing the
            // reader also closes the caller's stream.
            using (var sr = new StreamReader(stream, true))
            {
                return ParseSvgFromReader(sr, colorMapper, viewportTransform, cancel);
            }
        }

        /// <summary>
        /// Parses a reader representing an SVG/XML document into an SVG object.
        /// </summary>
        /// <param name="reader">An open SVG/XML document reader.</param>
        /// <param name="colorMapper">Mapper for color transformations.</param>
        /// <param name="viewportTransform">Additional transformation to apply to SVG viewport.</param>
        /// <param name="cancel">Cancellation token.</param>
        /// <returns>A parsed SVG object, or <c>null</c> if a parsing error occurred.</returns>
        public static Svg ParseSvgFromReader(TextReader reader, ISvgColorMapper colorMapper, IMatrix viewportTransform, CancellationToken cancel)
        {
            // The color mapper and viewport transform are set before Initialize feeds the document
            // to the builder.
            var parser = new SvgDocumentBuilder();
            parser.SetColorMapper(colorMapper);
            parser.SetViewportTransform(viewportTransform);
            // False means reading failed, and no picture is built in that case.
            if (SvgStreamReader.Initialize(reader, parser, cancel, XmlSettings))
            {
                return parser.GetPicture();
            }

            // Exception happened during parsing.
            return null;
        }

        /// <summary>
        /// Reads an SVG/XML <see cref="Stream"/> from app resources.
        /// </summary>
        /// <param name="embeddedResource">Embedded resource name.</param>
        /// <returns>A readable SVG/XML <see cref="Stream"/>, or null if resource does not exist or could not be read.</returns>
        public static Stream GetStreamFromEmbeddedResources(string embeddedResource)
        {
            // Only EmbeddedResourceException is turned into null; any other exception reaches the
            // caller.
            try
            {
                return SvgStreamReader.GetStreamFromEmbeddedResources(embeddedResource);
            }
            catch (EmbeddedResourceException e)
            {
                // Something went horribly wrong, let's log it at least and return null.
                // App resources may not be critical for the app functionality.
                Log.Error(StringTable.GetString15(), e.Message);
                return null;
            }
        }
    }
}
