/*
 * XAML markup extension that turns a base image name into a platform path. For "logo", Android
 * gets "logo", iOS gets "logo.png", and UWP gets "Images/logo.png". A null name returns null, and
 * any other platform throws ArgumentOutOfRangeException.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.Controls
{
    /// <summary>
    /// ContentProperty lets the name be written as the extension's positional content, for example
    /// {local:PlatformImage logo}.
    /// </summary>
    [ContentProperty(nameof(SourceImage))]
    public class PlatformImageExtension : IMarkupExtension<string>
    {
        public string SourceImage { get; set; }

        public string ProvideValue(IServiceProvider serviceProvider)
        {
            if (SourceImage == null)
                return null;

            String _source;
            switch (Device.RuntimePlatform)
            {
                case Device.Android:
                    _source = SourceImage;
                    break;
                case Device.iOS:
                    _source = SourceImage + ".png";
                    break;
                case Device.UWP:
                    _source = "Images/" + SourceImage + ".png";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return _source;
        }

        /// <summary>
        /// The non-generic interface forwards to the typed version, so both return the same string.
        /// </summary>
        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
            => ProvideValue(serviceProvider);
    }
}
