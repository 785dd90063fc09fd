// Stand-in for Rg.Plugins.Popup's Popup class (platform glue): the back-button routing the Android head calls.
using System;
using System.Linq;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static partial class Popup
    {
        /// <summary>
        /// Gives the back press to the top popup first. When a popup is open the press is consumed
        /// (true) and the popup is closed unless its OnBackButtonPressed handled it; otherwise
        /// <paramref name="backPressedHandler"/> runs and the result is false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var navigation = PopupNavigation.Instance;
            var top = navigation.PopupStack.LastOrDefault();
            if (top != null)
            {
                if (!top.SendBackButtonPressed())
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (navigation.PopupStack.Contains(top))
                            await navigation.RemovePageAsync(top);
                    });
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}
