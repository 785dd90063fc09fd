// Stand-in for Rg.Plugins.Popup's PopupNavigation: the static entry point to the popup stack.
using System.Collections.Generic;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; set; } = new PopupNavigationImpl();

        /// <summary>Older static form of <c>Instance.PopupStack</c>, still used by the app.</summary>
        public static IReadOnlyList<PopupPage> PopupStack => Instance.PopupStack;
    }
}
