/*
 * Produces an Android Bitmap for a Forms ImageSource. An SvgImageSource is rendered directly, and
 * a FileImageSource whose path starts with a prefix from the string table is wrapped into an
 * SvgImageSource. Any other file is passed to the standard FileImageSourceHandler. Svg rendering
 * goes through SvgFactory.GetBitmap with the source's size, fill mode and optional color mapping.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Graphics;
using Text.Lookup;
using XamSvg.Shared.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace XamSvg.XamForms.Droid
{
    /// <summary>
    ///     <see cref="IImageSourceHandler" /> for loading native images from Svg-Images.
    /// </summary>
    public sealed class SvgImageSourceHandler : IImageSourceHandler
    {
        static SvgImageSourceHandler()
        {
            // Initializes the svg library before any image is loaded.
            Setup.InitSvgLib();
        }

        /// <inheritdoc/>
        public async Task<Bitmap> LoadImageAsync(ImageSource imagesource, Context context,
            CancellationToken cancelationToken = new CancellationToken())
        {
            // in Forms the assets are defined as FileImageSource, repackaging them to be an SvgImageSource when able to
            var fileSource = imagesource as FileImageSource;
            SvgImageSource source;
            // A missing or blank file path means the source is not a usable file, so it must be an
            // SvgImageSource or null is returned.
            if (string.IsNullOrWhiteSpace(fileSource?.File))
            {
                source = imagesource as SvgImageSource;
                if (source == null) return null;
            }
            else if (fileSource.File.StartsWith(StringTable.GetString37()))
            {
                // The file path itself becomes the svg of the wrapped source; the other settings
                // keep SvgImageSource's defaults.
                source = new SvgImageSource(fileSource.File);
            }
            else
            {
                return await new FileImageSourceHandler().LoadImageAsync(imagesource, context, cancelationToken);
            }

            // A blank ColorMapping passes null, so no color mapping is applied.
            var colorMapping = string.IsNullOrWhiteSpace(source.ColorMapping) ? null : SvgColorMapperFactory.FromString(source.ColorMapping);
            // Width and Height are truncated by the int cast, for example 24.9 becomes 24.
            return SvgFactory.GetBitmap(context, source.Svg, (int)source.Width, (int)source.Height, cancelationToken, colorMapping,
                source.FillMode);
        }
    }
}
