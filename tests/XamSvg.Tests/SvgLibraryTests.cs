using Android.Graphics;
using Xunit;
using XamSvg;
using XamSvg.Internals.Utils;
using XamSvg.Shared;
using XamSvg.Shared.Cross;
using XamSvg.Shared.Utils;
using XamSvg.XamForms;

namespace XamSvg.Tests
{
    // One class, so tests touching the library's static Config never run at the same time.
    public class SvgLibraryTests
    {
        [Fact]
        public void ColorMapperFromStringMapsListedColours()
        {
            var mapper = SvgColorMapperFactory.FromString("FFFFFF=#00FF00;000000=#FF0000");

            Assert.Equal(0xFF00FF00u, (uint)mapper.MapColor(CxColor.FromHtml("#FFFFFF")));
            Assert.Equal(0xFFFF0000u, (uint)mapper.MapColor(CxColor.FromHtml("000")));
        }

        [Fact]
        public void FillModesScaleASizeIntoABox()
        {
            double w = 24, h = 12;
            DimensionExtensions.Scale(ref w, ref h, 100, 100, SvgFillMode.Stretch);
            Assert.Equal((100d, 50d), (w, h));

            w = 24; h = 12;
            DimensionExtensions.Scale(ref w, ref h, 100, 100, SvgFillMode.Cover);
            Assert.Equal((200d, 100d), (w, h));

            var size = new System.Drawing.SizeF(24, 12);
            GraphicsExtensions.Scale(ref size, 0, 0, SvgFillMode.Scale);
            Assert.Equal(new System.Drawing.SizeF(24, 12), size);
        }

        [Fact]
        public void EmbeddedResourceIsFoundThroughConfigByClosestName()
        {
            Config.AddResourceAssembly(typeof(SvgLibraryTests).Assembly);

            var svg = ResourceLoader.GetEmbeddedResourceString(Config.ResourceAssembly, "logo.svg");

            Assert.Contains("id=\"logo\"", svg);
        }

        [Fact]
        public void SvgImageSourceTravelsAsAFileImageSource()
        {
            // A set resource list keeps the source from asking Forms for the app's assemblies.
            Config.AddResourceAssembly(typeof(SvgLibraryTests).Assembly);
            var source = new SvgImageSource { Svg = "logo.svg", Width = 24.5, Height = 32, ColorMapping = "FFFFFF=#00FF00", FillMode = SvgFillMode.Cover };

            var file = source.CreateFileImageSource();
            var back = new SvgImageSource(file);

            Assert.Equal("svgsrc:logo.svg,24.5,32,FFFFFF=#00FF00,Cover", file.File);
            Assert.Equal(SvgFillMode.Cover, back.FillMode);
        }

        [Fact]
        public void AndroidMatrixTransformsPoints()
        {
            var m = new MatrixFactory().Create();
            m.Translate(10, 20);
            m.Scale(2, 3);

            var p = m.TransformPoint(new PclPointF(1, 1));

            Assert.Equal((12f, 23f), (p.X, p.Y));
        }

        [Fact]
        public void SetupMakesAndroidColours()
        {
            Setup.InitSvgLib();
            var color = CxColor.CreateColor();
            color.SetColor(0x80FF0000);

            Assert.Equal(128, ((AndroidColor)color).Color.A);
        }

        [Fact]
        public void PictureDrawableScalesAndCentresThePicture()
        {
            var drawable = new SvgPictureDrawable(new Picture(), new RectF(0, 0, 50, 25)) { FillMode = SvgFillMode.Scale };
            drawable.SetBounds(0, 0, 100, 100);
            var canvas = new Canvas();

            drawable.Draw(canvas);

            Assert.Equal((50, 25), (drawable.IntrinsicWidth, drawable.IntrinsicHeight));
            Assert.Contains("drawPicture " + new Rect(0, 25, 100, 75), canvas.Operations);
        }
    }
}
