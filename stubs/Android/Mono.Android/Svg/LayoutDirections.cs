// Stand-in for Android.Util.LayoutDirections of Xamarin.Android (the layout direction values as
// the SVG library's SvgPictureDrawable reads them). Values are Android's LTR = 0, RTL = 1.
namespace Android.Util
{
    public enum LayoutDirections
    {
        Ltr = 0,
        Rtl = 1,
    }
}
