using Acr.UserDialogs;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System;
using System.Linq;
using Xamarin.Essentials;
using DranoZo.Resx;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EarningNotePopup : PopupPage
    {
        #region "Constants"

        private const string _strModuleName = "EarningNotePopup";

        #endregion
        public EarningNotePopup()
        {
            InitializeComponent();
            popUpTitle.Text = AppResources.EarningNoteTitle;
            popUpInfoPara1.Text = AppResources.EarningNoteInfoDetails;
            var formattedString = new FormattedString();
            formattedString.Spans.Add(new Span { Text = AppResources.EarningNoteForMoreInformation + " " });
            // Only this span carries the tap recognizer, so just the "here" text acts as the link.
            var supportLinkSpan = new Span { Text = AppResources.Here, TextColor = Color.White, TextDecorations = TextDecorations.Underline };
            supportLinkSpan.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    OpenEarningSupoortUrl();
                })
            });
            formattedString.Spans.Add(supportLinkSpan);
            popUpInfoPara2.FormattedText = formattedString;
            // The screen is reported under the localized title, so the tracked name differs by
            // language.
            App.eventTracker.SendScreenName(popUpTitle.Text, _strModuleName);
        }

        /// <summary>
        /// Load UI to reset margin from top
        /// </summary>
        private void LoadUI()
        {
            try
            {
                //get the header height of the current page from he main application page.
                double height = Application.Current.MainPage.Height * 0.18;
                // Use the header height as the padding, so the main container can be just below the header
                parentLayout.Padding = new Thickness(0, height, 0, 0);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// OpenEarningSupoortUrl
        /// </summary>
        private async void OpenEarningSupoortUrl()
        {
            try
            {
                // Config Settings Object set value after first api called.
                // Check if config setting not return valid object then sync config setting.
                if (App.AppConfigSetting != null && !string.IsNullOrEmpty(App.AppConfigSetting.EarningNoteSupportUrl))
                {
                    // Throws UriFormatException on a non-absolute URL; the catch reports it by
                    // mail instead of crashing.
                    await Launcher.OpenAsync(new Uri(App.AppConfigSetting.EarningNoteSupportUrl));
                }
                else
                {
                    // When the support URL is not yet known, this tap only refreshes the settings
                    // and does not open anything; the user must tap again once the URL is loaded.
                    UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                    try
                    {
                        await Common.Instance.UpdateConfigSettingsAsync();
                    }
                    finally
                    {
                        // Runs even if the refresh throws, so the loading indicator is always
                        // hidden.
                        UserDialogs.Instance.HideLoading();
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private async void imgClose_Tapped(object sender, EventArgs e)
        {
            // The null-conditional makes a null stack compare false and skip the pop.
            if (PopupNavigation.Instance.PopupStack?.Count > 0)
            {
                // The close tap only pops when this popup's ClassId (set in XAML) matches the
                // module name, so renaming one without the other leaves the popup undismissable.
                if (PopupNavigation.Instance.PopupStack.Any(p => p.ClassId == _strModuleName))
                {
                    await PopupNavigation.Instance.PopAsync();
                }
            }
        }
    }
}
