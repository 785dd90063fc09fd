using Xamarin.Forms;

namespace DranoZo.Controls
{
    /// <summary>
    /// Button whose rounded background the Android renderer picks from its Text or ClassId.
    /// </summary>
    public class RoundedButton : Button
    {
    }
}
