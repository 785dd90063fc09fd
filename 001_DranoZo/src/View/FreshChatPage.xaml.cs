/*
 * Shows a chat web page whose URL is passed to the constructor, with a loading overlay while the
 * page appears. One tap recognizer on the container and the close button runs Close. Close pops
 * the page either from the main page's navigation stack or as a modal, depending on platform, iOS
 * version and ClassId. Each step catches its own exceptions and mails them through Common.Instance
 * instead of letting them crash the page.
 */
using System;
using DranoZo.Resx;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoZo.DependencyServices;
using DranoZo.Helper;
using DranoZo.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FreshChatPage : ContentPage
    {
        public readonly string _strModuleName = "FreshChatPage";
        public FreshChatPage(string strUrl)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(FreshChatPage),
                    "FreshChatPage loading Url : " + strUrl, "", false);
                // InitializeComponent must run before LoadChatView and the gesture setup, because
                // freshChatWebViewWithScrollview, freshChatContainer and CloseButton are created
                // from the XAML.
                InitializeComponent();
                LoadChatView(strUrl);
                // The same recognizer is shared, so a tap on either the container or the close
                // button closes the page.
                var closeTap = new TapGestureRecognizer();
                closeTap.Tapped += Close;
                freshChatContainer.GestureRecognizers.Add(closeTap);
                CloseButton.GestureRecognizers.Add(closeTap);
                App.EventTrackereventTracker.SendScreenName("Fresh Chat", _strModuleName);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }
        protected override async void OnAppearing()
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(OnAppearing), "OnAppearing event called", "", false);
                base.OnAppearing();
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // The overlay stays for a fixed 1100 ms and does not follow the web view's actual
                // loading.
                await Task.Delay(1100);
                await Task.Yield();
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }
            catch (Exception iOnAppearing)
            {
                Common.Instance.SendExceptionMail(_strModuleName, iOnAppearing);
            }

        }
        protected override async void OnDisappearing()
        {
            try
            {
                base.OnDisappearing();
            }
            catch (Exception exO)
            {
                Common.Instance.SendExceptionMail(_strModuleName, exO);
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the back press as handled, so the hardware back button does not
            // leave the page and only Close dismisses it.
            return true;
        }

        public void LoadChatView(string url)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, nameof(LoadChatView), "Url : " + url, "", false);
                freshChatWebViewWithScrollview.Source = url;
            }
            catch (Exception eLoadChatView)
            {
                Common.Instance.SendExceptionMail(_strModuleName, eLoadChatView);
            }
        }

        async void Close(object sender, EventArgs e)
        {
            try
            {
                // The pop has to match how the page was shown. On iOS, PopAsync runs only when
                // GetIOSVersionIsHigher is true and ClassId equals "FreshChatPage". Every other
                // case uses PopModalAsync.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var isIos11AndAbove = DependencyService.Get<IDeviceInformation>().GetIOSVersionIsHigher();
                    if (isIos11AndAbove && ClassId == nameof(FreshChatPage))
                    {
                        await Application.Current.MainPage.Navigation.PopAsync();
                    }
                    else
                    {
                        await App.Inavigation.PopModalAsync();
                    }
                }
                else
                {
                    await App.Inavigation.PopModalAsync();
                }
            }
            catch (Exception eIssueWithOrder)
            {
                // If the pop fails, the exception is mailed and the page stays open.
                Common.Instance.SendExceptionMail(_strModuleName, eIssueWithOrder);
            }

        }

    }
}
