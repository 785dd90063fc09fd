using System;
using System.Globalization;
using System.Linq;
using Xamarin.Forms;
using XamSvg.Shared.Cross;

namespace XamSvg.XamForms
{
  /// <summary>
  /// Svg image source.
  /// </summary>
  public class SvgImageSource : ImageSource
  {
    /// <summary>
    /// Backing BP for <see cref="Svg"/> property.
    /// </summary>
    public static readonly BindableProperty SvgProperty = BindableProperty.Create(nameof(Svg), typeof(string), typeof(SvgImageSource));

    /// <summary>
    /// Svg document source.
    /// </summary>
    public string Svg { get => (string)GetValue(SvgProperty); set => SetValue(SvgProperty, value); }

    /// <summary>
    /// Backing BP for <see cref="Width"/> property.
    /// </summary>
    public static readonly BindableProperty WidthProperty = BindableProperty.Create(nameof(Width), typeof(double), typeof(SvgImageSource));

    /// <summary>
    /// Width to render vector as.
    /// </summary>
    public double Width { get => (double)GetValue(WidthProperty); set => SetValue(WidthProperty, value); }

    /// <summary>
    /// Backing BP for <see cref="Height"/> property.
    /// </summary>
    public static readonly BindableProperty HeightProperty = BindableProperty.Create(nameof(Height), typeof(double), typeof(SvgImageSource));

    /// <summary>
    /// Height to render vector as.
    /// </summary>
    public double Height { get => (double)GetValue(HeightProperty); set => SetValue(HeightProperty, value); }

    /// <summary>
    /// Backing BP for <see cref="ColorMapping"/> property.
    /// </summary>
    public static readonly BindableProperty ColorMappingProperty = BindableProperty.Create(nameof(ColorMapping), typeof(string), typeof(SvgImageSource));

    /// <summary>
    /// String representation of color to color mapping.
    /// </summary>
    public string ColorMapping { get => (string)GetValue(ColorMappingProperty); set => SetValue(ColorMappingProperty, value); }

    /// <summary>
    /// Backing BP for <see cref="FillMode"/> property.
    /// </summary>
    public static readonly BindableProperty FillModeProperty = BindableProperty.Create(nameof(FillMode), typeof(XamSvg.Shared.Cross.SvgFillMode), typeof(SvgImageSource), default(SvgFillMode));

    /// <summary>
    /// Fill mode.
    /// </summary>
    public XamSvg.Shared.Cross.SvgFillMode FillMode { get => (XamSvg.Shared.Cross.SvgFillMode)GetValue(FillModeProperty); set => SetValue(FillModeProperty, value); }

    public static readonly BindableProperty PreventTintOnIosProperty = BindableProperty.Create(nameof(PreventTintOnIos), typeof(bool), typeof(SvgImageSource), false);

    public bool PreventTintOnIos { get => (bool)GetValue(PreventTintOnIosProperty); set => SetValue(PreventTintOnIosProperty, value); }

    static bool resourceAssembliesAutoAdded = false;

    /// <summary>
    /// Constructor.
    /// </summary>
    [Preserve]
    public SvgImageSource()
	  {
      // Registration happens on construction so embedded drawings resolve before the source is
      // first rendered.
      AddResourceAssemblies();
    }

    /// <summary>
    /// Registers the app's assemblies as resource assemblies, once, if none were configured.
    /// </summary>
    internal static void AddResourceAssemblies()
    {
      // Runs once per process; the flag is set before registering so later constructors skip the
      // scan even when ResourceAssemblies was already configured.
      if(!resourceAssembliesAutoAdded)
      {
        resourceAssembliesAutoAdded = true;
        // A configured ResourceAssemblies list is left untouched, so explicit app setup wins over
        // the automatic scan.
        if(XamSvg.Shared.Config.ResourceAssemblies == null)
        {
          // Keeps only assemblies whose full name does not start with a platform or framework
          // prefix, leaving the app's own assemblies to search for embedded drawings.
          XamSvg.Shared.Config.AddResourceAssembly(Device.GetAssemblies().Where
            (a =>
              !a.FullName.StartsWith("mscorlib") &&
              !a.FullName.StartsWith("System") &&
              !a.FullName.StartsWith("Microsoft") &&
              !a.FullName.StartsWith("Android") &&
              !a.FullName.StartsWith("Mono")
            ).ToArray());
        }
      }
    }

    /// <summary>
    /// Constructor deserializing from <see cref="FileImageSource"/>.
    /// </summary>
    /// <param name="fis"><see cref="FileImageSource"/> file.</param>
    /// <exception cref="ArgumentException">Wrong file.</exception>
    public SvgImageSource(FileImageSource fis)
    {
      if (!fis.File.StartsWith("svgsrc:"))
      {
        throw new ArgumentException("file name doesn't start with \"svgsrc:\"", nameof(fis));
      }

      AddResourceAssemblies();

      // Skips the 7 characters of "svgsrc:". Fewer than five comma-separated fields throws
      // IndexOutOfRangeException; extra commas shift every later field.
      var Dimen = fis.File.Substring(7).Split(',');
      this.Svg = Dimen[0];
      this.Width = double.Parse(Dimen[1], CultureInfo.InvariantCulture);
      this.Height = double.Parse(Dimen[2], CultureInfo.InvariantCulture);
      this.ColorMapping = Dimen[3];
      // Accepts either the enum name or its numeric value, matching what CreateFileImageSource
      // writes for FillMode.
      this.FillMode = (SvgFillMode)Enum.Parse(typeof(SvgFillMode), Dimen[4]);
    }

    /// <summary>
    /// Creates a <see cref="FileImageSource"/> representing the <see cref="SvgImageSource"/>
    /// </summary>
    /// <returns>The <see cref="FileImageSource"/> equivalent of the <see cref="SvgImageSource"/></returns>
    public FileImageSource CreateFileImageSource()
    {
      // A null, empty or whitespace Svg cannot be encoded into a usable file string, so it is
      // rejected here.
      if (string.IsNullOrWhiteSpace(Svg))
      {
        throw new ArgumentNullException(nameof(Svg));
      }

      // The string is "svgsrc:" then Svg, Width, Height, ColorMapping and FillMode joined by
      // commas, read back in that order by the FileImageSource constructor. Invariant culture
      // keeps "1.5" from becoming "1,5", which would add a field. Example:
      // "svgsrc:logo.svg,24,24,,0" style output round-trips only if Svg and ColorMapping hold no
      // commas.
      return (FileImageSource)ImageSource.FromFile(string.Format(CultureInfo.InvariantCulture, "svgsrc:{0},{1},{2},{3},{4}", Svg, Width, Height, ColorMapping, FillMode));
    }
  }
}
