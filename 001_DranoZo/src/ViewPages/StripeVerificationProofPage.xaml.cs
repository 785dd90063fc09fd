/*
 * Shows a captured identity-proof photo, lets the driver retake it, and uploads the stored photo
 * to a Stripe verification endpoint for the account id given to the constructor. Retake captures a
 * new photo under the driver's "{Driverid}_StripeProof" name and shows it in the preview. Submit
 * finds that photo in the local photo table by name, reads its bytes through the platform image
 * service, and uploads them. A success, a cancel after an error, or an unreadable photo resets the
 * app root to a new menu page. Exceptions in the constructor and both button handlers are reported
 * through the exception mail under this page's module name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.Services;
using DranoZo.View;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StripeVerificationProofPage : ContentPage {
        /// <summary>
        /// Tag passed with the screen-tracking call and with every exception mail sent from this
        /// page.
        /// </summary>
        string _strModuleName = "StripeVerificationProofPage";
        /// <summary>
        /// Set once in the constructor and passed unchanged to the upload in Submit.
        /// </summary>
        string _stripeAccountId = "";
        public StripeVerificationProofPage(ImageSource imageSource, string stripeAccountId) {
            try {
                InitializeComponent();
                NavigationPage.SetBackButtonTitle(this, string.Empty);
                // With the navigation-bar back button hidden, the driver normally leaves this page
                // through one of Submit's outcomes.
                NavigationPage.SetHasBackButton(this, false);
                _stripeAccountId = stripeAccountId;
                // Sizes are fractions of the main page width at construction. For example, a width
                // of 400 gives a 140 by 95.2 logo, a 280 by 160 preview and 40-high buttons.
                // OnSizeAllocated only calls base, so later size changes don't redo this.
                var width = Application.Current.MainPage.Width;
                var dlImageRequiredWidth = width * 0.35;
                DriversLicenseLogo.WidthRequest = dlImageRequiredWidth;
                DriversLicenseLogo.HeightRequest = dlImageRequiredWidth * 0.68;
                ImgDriversLicense.WidthRequest = width * 0.7;
                ImgDriversLicense.HeightRequest = width * 0.4;
                // The logo was already sized from the 35% value above, so reassigning
                // dlImageRequiredWidth here does not change it.
                btnRetake.HeightRequest = dlImageRequiredWidth = width * 0.1;
                btnSubmit.HeightRequest = dlImageRequiredWidth = width * 0.1;
                // A null source leaves the preview with whatever source the XAML gives it.
                if (imageSource != null) {
                    ImgDriversLicense.Source = imageSource;
                }
                App.EventTrackereventTracker.SendScreenName("Stripe Verification Proof", _strModuleName);
            } catch (Exception ex) {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }
        protected override void OnAppearing() {
            base.OnAppearing();
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height) {
            base.OnSizeAllocated(width, height);
        }

        /// <summary>
        /// Returns the base result, so the hardware back button is handled as usual even though the
        /// bar button is hidden.
        /// </summary>
        protected override bool OnBackButtonPressed() {

            return base.OnBackButtonPressed();
        }

        async void btnRetake_Clicked(object sender, EventArgs e) {
            try {
                // This name must keep the "{Driverid}_StripeProof" form, because Submit finds the
                // stored photo by matching on it.
                string strFileName = ((App.CurrentDriver == null ? "0" : Convert.ToString(App.CurrentDriver.Driverid)) + "_StripeProof");
                // The capture size is the preview's current rendered size, truncated to whole
                // numbers.
                ImageSource img = await Common.Instance.CatchProofImageAsync(strFileName, (int)ImgDriversLicense.Width, (int)ImgDriversLicense.Height);
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                // A null result means no new photo was taken, and the preview keeps its current
                // image.
                if (img != null) {
                    Device.BeginInvokeOnMainThread(() => {
                        ImgDriversLicense.Source = img;
                    });
                    // Keeps the loading dialog up briefly while the new source is applied on the
                    // main thread.
                    await Task.Delay(500);
                }
                UserDialogs.Instance.HideLoading();
            } catch (Exception ex) {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }

        async void btnSubmit_Clicked(object sender, EventArgs e) {
            try {
                // Submit only proceeds when the preview has a source and a current driver exists.
                // Otherwise the tap shows no message at all.
                if (!string.IsNullOrEmpty(this.ImgDriversLicense.Source == null ? "" : Convert.ToString(this.ImgDriversLicense.Source)))
                {
                    if (App.CurrentDriver != null) {
                        if (EssentialHelper.Instance.IsNetworkAvailable()) {
                            // Same name that Retake builds. There is no "0" fallback here because
                            // the driver was checked as non-null above.
                            string strFileName = string.Format("{0}_{1}", App.CurrentDriver.Driverid, "StripeProof");
                            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                            string imageNaem = "";
                            // Waits synchronously on the database task to get every stored photo.
                            List<Photo> imgList = App.Database.Photo.GetDataAsync().Result;
                            byte[] imgbyte = null;
                            Photo selectedImage = null;
                            // Each match replaces the previous one, so the last matching photo in
                            // list order is the one uploaded. Once a match exists, its bytes are
                            // read again on every later pass.
                            foreach (var img in imgList) {
                                if (IsProofFor(img.System_Name, strFileName)) {
                                    selectedImage = img;
                                    imageNaem = img.System_Name;
                                }
                                if (selectedImage != null) {
                                    imgbyte = DependencyService.Get<IImageResize>().GetBytes(selectedImage.ImagePath).Result;
                                } else {
                                    // Until a match is found, the byte array is left empty.
                                    imgbyte = new byte[] { };
                                }
                            }
                            // Null bytes (no stored photos) or fewer than two bytes count as no
                            // usable image. The driver is then told to try again and is sent to
                            // the menu.
                            if (imgbyte != null && imgbyte.Length > 1) {
                                var result = await RestService.Instance.UploadStripeVerificationProof(imgbyte, imageNaem, App.CurrentDriver, _stripeAccountId);
                                if (result != null) {
                                    string strResult = string.Empty;
                                    if (result.Status) {
                                        strResult = result.Message;
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strResult, AppResources.Ok);
                                        // Replaces the whole navigation stack with a new menu
                                        // root, so back navigation cannot return to this page.
                                        Application.Current.MainPage = new NavigationPage(new MenuPage()) {
                                            BarBackgroundColor = Color.FromHex("#1B75BC"),
                                            BarTextColor = Color.FromHex("#FFFFFF")
                                        };
                                        UserDialogs.Instance.HideLoading();
                                    } else {
                                        // Error text is taken first from Errors, then from
                                        // KeyMessage, then from Message. If the chosen text is
                                        // empty, the cannot-connect message is shown instead.
                                        if (result.Errors != null && result.Errors.Count > 0) {
                                            strResult = Common.Instance.GetValueFromKeyError(result.Errors);
                                        }
                                        else if (result.KeyMessage != null && result.KeyMessage.Count > 0) {
                                            strResult = Common.Instance.GetValueFromKeyMessage(result.KeyMessage);
                                        }
                                        else {
                                            strResult = result.Message;
                                        }
                                        UserDialogs.Instance.HideLoading();
                                        if (string.IsNullOrEmpty(strResult)) {
                                            strResult = AppResources.cannotConnectToServer;
                                        }
                                        var answer = await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, strResult, AppResources.lblTryAgain, AppResources.lblCancel);
                                        // Cancel sends the driver to the menu. Try again leaves
                                        // this page open so the driver can retake or submit again.
                                        if (!answer) {
                                            Application.Current.MainPage = new NavigationPage(new MenuPage()) {
                                                BarBackgroundColor = Color.FromHex("#1B75BC"),
                                                BarTextColor = Color.FromHex("#FFFFFF")
                                            };
                                        }
                                        UserDialogs.Instance.HideLoading();
                                    }
                                } else {
                                    UserDialogs.Instance.HideLoading();
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.cannotConnectToServer, AppResources.Ok);
                                }
                            } else {
                                UserDialogs.Instance.HideLoading();
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.SomethingWentWrongPleaseTryAgain, AppResources.Ok);
                                Application.Current.MainPage = new NavigationPage(new MenuPage()) {
                                    BarBackgroundColor = Color.FromHex("#1B75BC"),
                                    BarTextColor = Color.FromHex("#FFFFFF")
                                };
                            }
                        } else {
                            UserDialogs.Instance.HideLoading();
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.MsgCheckInternet, AppResources.Ok);
                        }
                    }
                }
            } catch (Exception ex) {
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex, "");
            }
        }


        /// <summary>
        /// Returns true if fileName occurs in systemName at the start or right after a non-digit
        /// character. This stops one driver id from matching the tail of a longer id. For example,
        /// with fileName "12_StripeProof", "12_StripeProof.jpg" and "x_12_StripeProof" match, but
        /// "112_StripeProof.jpg" does not, because its only occurrence follows the digit '1'.
        /// </summary>
        private static bool IsProofFor(string systemName, string fileName) {
            int i = systemName.IndexOf(fileName, StringComparison.Ordinal);
            while (i >= 0) {
                if (i == 0 || !char.IsDigit(systemName[i - 1])) {
                    return true;
                }
                // Searches again one character past the rejected occurrence, so later occurrences
                // in the same name are still checked.
                i = systemName.IndexOf(fileName, i + 1, StringComparison.Ordinal);
            }
            return false;
        }

        /// <summary>
        /// Lets a caller replace the preview after the page is built. Unlike the button handlers, a
        /// failure here only hides the loading dialog and sends no exception mail.
        /// </summary>
        public async void SetProofImage(ImageSource imageSource){
            try{
                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                if (imageSource != null) {
                    ImgDriversLicense.Source = imageSource;
                    await Task.Delay(100);
                }
                UserDialogs.Instance.HideLoading();
            } catch (Exception ex){
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
