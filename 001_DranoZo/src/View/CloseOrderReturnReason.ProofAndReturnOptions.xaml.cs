/*
 * Code-behind for the part of the close-order page that handles the contactless delivery proof
 * photo, switches which return reasons are visible, and closes an order the retailer has
 * cancelled. The photo handlers and LoadContactLessProofImage share one image name,
 * "{OrderID}_contactlessdeliveryproof", and toggle BtnTakePhoto and ImgContainer so that only one
 * of them is shown. On a retailer cancel, CloseOrderEventOnRetailerCancel sends a close_order
 * event and then a delivered event. When the delivered event succeeds,
 * DeliveryDeliveredEventSuccessResponseAction saves the job locally, stops location tracking and
 * navigates to MenuPage. _semaphoreSlim, _currentOrder, _jobViewModel, _selectedReason and
 * _strModuleName are shared page state.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DranoZo.Helper;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.View
{
    public partial class CloseOrderReturnReason : ContentPage
    {
        /// <summary>
        /// Takes a proof photo through the view model and shows it in place of the take-photo
        /// button. Taps are serialized by _semaphoreSlim, and the button is disabled until the
        /// finally block runs.
        /// </summary>
        async void BtnTakePhoto_Clicked(object sender, EventArgs e)
        {
            // A second tap waits here until the first tap's finally block releases the semaphore.
            await _semaphoreSlim.WaitAsync();
            try
            {
                BtnTakePhoto.IsEnabled = false;
                // Returning here still passes through the finally block, so the button is
                // re-enabled and the semaphore is released.
                if (String.IsNullOrEmpty(_selectedReason) && _jobViewModel == null)
                    return;

                // For example, OrderID 42 gives "42_contactlessdeliveryproof", the same name
                // LoadContactLessProofImage searches for in the photo table.
                string proofImageName = string.Format("{0}_{1}", _currentOrder.OrderID, "contactlessdeliveryproof");
                if (MainThread.IsMainThread)
                {
                    // The camera call is awaited before the loading overlay appears, so the
                    // overlay covers only the UI swap after capture.
                    ImageSource img = await _jobViewModel.ContactLessProofFromCameraAsync(proofImageName, _currentOrder.JobID, Convert.ToString(_currentOrder.OrderID));
                    UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                    // A null image means nothing was captured, so the button stays visible and
                    // only the overlay is hidden.
                    if (img != null)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ImgDeliveryProof.Source = img;
                        });

                        ImgContainer.IsVisible = true;
                        BtnTakePhoto.IsVisible = false;
                        // Holds the loading overlay for 500 ms after the image source is queued,
                        // before it is hidden.
                        await Task.Delay(500);
                    }
                    UserDialogs.Instance.HideLoading();
                }
                else
                {
                    // The posted lambda is not awaited, so this method's finally block runs as
                    // soon as the work is queued. Exceptions thrown inside the lambda do not reach
                    // the catch below.
                    MainThread.BeginInvokeOnMainThread(async () =>
                    {
                        ImageSource img = await _jobViewModel.ContactLessProofFromCameraAsync(proofImageName, _currentOrder.JobID, Convert.ToString(_currentOrder.OrderID));
                        UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
                        if (img != null)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                ImgDeliveryProof.Source = img;
                            });

                            ImgContainer.IsVisible = true;
                            BtnTakePhoto.IsVisible = false;
                            await Task.Delay(500);
                        }
                        UserDialogs.Instance.HideLoading();
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are reported with the module name and this handler's label instead of
                // being shown to the driver.
                Common.Instance.SendExceptionMail(_strModuleName + ":Event-BtnTakePhoto_Clicked", ex);
            }
            finally
            {
                BtnTakePhoto.IsEnabled = true;
                _semaphoreSlim.Release();
            }
        }

        /// <summary>
        /// Removes the stored proof for the current order using the same "contactlessdeliveryproof"
        /// key, then shows the take-photo button again.
        /// </summary>
        async void CloseButton_Tapped(object sender, EventArgs e)
        {
            try
            {
                UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);

                // When the view model or order is null, nothing is deleted, but the UI is still
                // reset below.
                if (_jobViewModel != null && _currentOrder != null)
                    await _jobViewModel.DeleteContactLessDeliveryProof("contactlessdeliveryproof", _currentOrder);

                ImgContainer.IsVisible = false;
                BtnTakePhoto.IsVisible = true;
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex) 
            {
                // On failure only the overlay is hidden, so the image and button keep whatever
                // visibility they had.
                UserDialogs.Instance.HideLoading();
            }
        }

        #region Local methods
        /// <summary>
        /// Show earnings PopUp & push MenuPage page
        /// </summary>
        /// <param name="eventResponse"></param>
        /// <param name="jvm"></param>
        async Task DeliveryDeliveredEventSuccessResponseAction(ViewModels.ResponseViewModel<ViewModels.JobEventResponseViewModel> eventResponse, ViewModels.JobViewModel jvm)
        {
            // A null CurrentDriver is treated as a non-contractor driver.
            bool IsContractorDriver = App.CurrentDriver != null ? App.CurrentDriver.IsContractorDriver : false;
            var driverFees = await Common.Instance.LoadDeliveryFees(eventResponse, jvm.JobId);

            //Delivery earning calculation
            if (!IsContractorDriver && driverFees != null)
            {
                UserDialogs.Instance.HideLoading();
                await Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderProofPage", jvm.ListOfOrders, true, true, true, false);
                // The popup push is posted to the main thread and not awaited, so the steps below
                // continue right away.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    var popUp = new ViewPages.DeliveryEarningsPage(driverFees);
                    await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(popUp, false);
                });
                UserDialogs.Instance.ShowLoading(Resx.AppResources.MsgPbLoading);
            }

            // Runs for every driver, including those who already passed through the earnings
            // branch above.
            await Common.Instance.SetOngoingDeliveryDetails(jvm, "OrderProofPage", jvm.ListOfOrders,true,true,true,false);

            // The status is set on the view model before conversion, so the locally saved job is
            // stored as delivered.
            jvm.JobStatus = "delivered";
            var job = App.Database.Job.ConvertJobToJobViewModel(jvm);
            // Blocks on the database insert. The returned count is not used.
            int k = App.Database.Job.InsertAsync(job).Result;

            // The beacon timer receives the final order status before it is stopped.
            Services.UpdateDriverLocationBeconTimer.Instance.UpdatedOrderEventStatusData(jvm);
            Services.UpdateDriverLocationBeconTimer.Instance.StopLocationBeconTimer();

            await App.Current.MainPage.Navigation.PushAsync(new MenuPage());
        }

        /// <summary>
        /// Switches between three layouts. CancelByRetailer takes precedence over
        /// isLeavePackageOption. In the retailer-cancel layout, BtnTakePhoto, ImgContainer and
        /// StackAgeVerification are left as they were.
        /// </summary>
        void SetReturnOptionsView(bool isLeavePackageOption, bool CancelByRetailer)
        {
            try
            {
                if (CancelByRetailer)
                {
                    lblLeftatPackageTitle.IsVisible = true;
                    // In the retailer-cancel layout the title label shows the dispose instruction,
                    // and the slide control is the only completion action.
                    lblLeftatPackageTitle.Text = Resx.AppResources.RetailerCancelAndDisposeInstruction;
                    btnCloseOrder.IsVisible = false;
                    SlideToCompleteOrderButton.IsVisible = true;
                    StackPackageDamage.IsVisible = false;
                    StackPackageContents.IsVisible = false;
                    StackLeftatfrontDesk.IsVisible = false;
                    StackCustomerUnreachable.IsVisible = false;
                    StackLeftatdoor.IsVisible = false;
                    StackLeftWithSomeoneElse.IsVisible = false;
                }
                else
                {
                    // The title text is set here even in the branch that hides the label, so it is
                    // correct whenever the label is shown later.
                    lblLeftatPackageTitle.Text = Resx.AppResources.LeftPackageTitle;
                    if (isLeavePackageOption)
                    {
                        // Clears any earlier reason, so the driver must pick one of the three
                        // leave-package options.
                        _selectedReason = string.Empty;
                        lblLeftatPackageTitle.IsVisible = true;
                        StackLeftatdoor.IsVisible = true;
                        StackLeftatfrontDesk.IsVisible = true;
                        StackLeftWithSomeoneElse.IsVisible = true;
                        SlideToCompleteOrderButton.IsVisible = true;
                        lblDeliveryUnattentedTakePhoto.IsVisible = true;
                        ImgContainer.IsVisible = false;
                        BtnTakePhoto.IsVisible = true;

                        StackCustomerUnreachable.IsVisible = false;
                        StackPackageContents.IsVisible = false;
                        StackPackageDamage.IsVisible = false;
                        btnCloseOrder.IsVisible = false;
                        StackAgeVerification.IsVisible = false;
                    }
                    else
                    {
                        // Non-leave reasons use btnCloseOrder instead of the slide control, and
                        // the photo controls are hidden. StackAgeVerification is not changed in
                        // this branch.
                        StackCustomerUnreachable.IsVisible = true;
                        StackPackageContents.IsVisible = true;
                        StackPackageDamage.IsVisible = true;
                        btnCloseOrder.IsVisible = true;

                        lblLeftatPackageTitle.IsVisible = false;
                        StackLeftatdoor.IsVisible = false;
                        StackLeftatfrontDesk.IsVisible = false;
                        StackLeftWithSomeoneElse.IsVisible = false;
                        SlideToCompleteOrderButton.IsVisible = false;
                        BtnTakePhoto.IsVisible = false;
                        ImgContainer.IsVisible = false;

                    }

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Closes the current order as "RetailerCancel" and then sends a job-level delivered event.
        /// Every failure path hides the loading overlay and shows an alert when a main page exists.
        /// </summary>
        async Task CloseOrderEventOnRetailerCancel()
        {
            try
            {
                Location location = await Helper.Geolocalisation.GeoEssentials.Instance.GetDriverCurrentLocation(false);

                // Without a location fix, both coordinates are sent as the string "0".
                var lat = location == null ? "0" : Convert.ToString(location.Latitude);
                var lon = location == null ? "0" : Convert.ToString(location.Longitude);
                var submittedAt = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                var onCloseOrderResponse = await Services.RestService.Instance.JobEvents_ResponseAsync(
                    "close_order", _jobId, App.CurrentDriver.Driverid, _currentOrder.OrderID,
                    "RetailerCancel", submittedAt, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _currentOrder, _jobViewModel, false);

                // The delivered event is sent only after close_order reports success.
                if (onCloseOrderResponse.Status)
                {
                    // A fresh timestamp gives the delivered event its own submission time.
                    submittedAt = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

                    var onDeliveryResponse = await Services.RestService.Instance.JobEvents_ResponseAsync(
                       "delivered", _jobId, App.CurrentDriver.Driverid, 0,
                       "RetailerCancel", submittedAt, App.CurrentDriver.DriverToken, lat, lon, "", "", "", _currentOrder, _jobViewModel, false);

                    // A null response gets the generic cannot-connect alert.
                    if (onDeliveryResponse != null)
                    {
                        if (onDeliveryResponse.Status)
                        {
                            await DeliveryDeliveredEventSuccessResponseAction(onDeliveryResponse, _jobViewModel);
                        }
                        else
                        {
                            string strErrormessage = string.Empty;
                            // Error text comes from the Errors list when it has entries, and
                            // otherwise from KeyMessage.
                            if ((onDeliveryResponse.Errors != null && onDeliveryResponse.Errors.Count > 0))
                            {
                                strErrormessage = Common.Instance.GetValueFromKeyError(onDeliveryResponse.Errors);
                            }
                            else
                            {
                                strErrormessage = Common.Instance.GetValueFromKeyMessage(onDeliveryResponse.KeyMessage);
                            }
                            UserDialogs.Instance.HideLoading();
                            // A null or empty resolved message falls back to the generic
                            // cannot-connect alert under the alert title.
                            if (strErrormessage != null && strErrormessage != string.Empty)
                            {
                                if (Xamarin.Forms.Application.Current.MainPage != null)
                                {
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleError,
                                        strErrormessage, Resx.AppResources.Ok);
                                }
                            }
                            else
                            {
                                if (Xamarin.Forms.Application.Current.MainPage != null)
                                {
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert,
                                        Resx.AppResources.cannotConnectToServer, Resx.AppResources.Ok);
                                }

                            }
                        }
                    }
                    else
                    {
                        if (Xamarin.Forms.Application.Current.MainPage != null)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert,
                                Resx.AppResources.cannotConnectToServer, Resx.AppResources.Ok);
                        }

                    }

                }
                else
                {
                    // Builds the close_order failure message the same way as the delivered failure
                    // above: Errors first, then KeyMessage.
                    string strErrormessage = string.Empty;
                    if ((onCloseOrderResponse.Errors != null && onCloseOrderResponse.Errors.Count > 0))
                    {
                        strErrormessage = Common.Instance.GetValueFromKeyError(onCloseOrderResponse.Errors);
                    }
                    else
                    {
                        strErrormessage = Common.Instance.GetValueFromKeyMessage(onCloseOrderResponse.KeyMessage);
                    }

                    UserDialogs.Instance.HideLoading();
                    if (strErrormessage != null && strErrormessage != string.Empty)
                    {
                        if (Xamarin.Forms.Application.Current.MainPage != null)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleError,
                                strErrormessage, Resx.AppResources.Ok);
                        }
                    }
                    else
                    {
                        if (Xamarin.Forms.Application.Current.MainPage != null)
                        {
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert,
                                Resx.AppResources.cannotConnectToServer, Resx.AppResources.Ok);
                        }

                    }

                }


            }
            catch (Exception ex)
            {
                // Any exception, including one from the location lookup or either event call, is
                // reported and then shown as the generic connection alert.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName + ":CloseOrderEventOnRetailerCancel", ex);
                if (Xamarin.Forms.Application.Current.MainPage != null)
                {
                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert(Resx.AppResources.TitleAlert,
                        Resx.AppResources.cannotConnectToServer, Resx.AppResources.Ok);
                }
            }
        }

        /// <summary>
        /// Returns the job's legal drinking age when it is positive, otherwise 21. For example, 18
        /// gives 18, while 0, a negative value or a null jvm gives 21.
        /// </summary>
        int GetLeagalDrinkingAge(ViewModels.JobViewModel jvm)
        {
            int age = 21;
            try
            {
                // With jvm null, the null-conditional gives null and the comparison is false. With
                // Settings null, an exception is thrown and caught below, which also leaves 21.
                if (jvm?.Settings.LegalDrinkingAge > 0)
                {
                    age = jvm.Settings.LegalDrinkingAge;
                }
            }
            catch (Exception ex)
            {
                age = 21;
            }
            return age;
        }

        #endregion
        /// <summary>
        /// Restores a previously captured proof image from the local photo table, so that returning
        /// to the page shows the photo instead of the take-photo button.
        /// </summary>
        void LoadContactLessProofImage()
        {
            try
            {
                if (_currentOrder != null)
                {
                    string imageName = string.Format("{0}_{1}", _currentOrder.OrderID, "contactlessdeliveryproof");
                    // Blocks on loading every photo row and then scans them in memory.
                    var list = App.Database.Photo.GetDataAsync().Result;
                    byte[] ByteData = null;
                    foreach (var item in list)
                    {
                        // Loads bytes from the first row whose System_Name matches, then stops the
                        // scan.
                        if (item.System_Name == imageName)
                        {
                            if (item != null)
                            {
                                ByteData = DependencyService.Get<IImageResize>(DependencyFetchTarget.GlobalInstance).GetBytes(item.ImagePath).Result;

                                break;
                            }
                        }
                    }
                    if (ByteData != null)
                    {
                        // The stream factory makes a new MemoryStream over the same bytes on each
                        // call, so the image can be reloaded without reading the file again.
                        ImgDeliveryProof.Source = ImageSource.FromStream(() =>
                        {
                            return new MemoryStream(ByteData);
                        });
                        ImgContainer.IsVisible = true;
                        BtnTakePhoto.IsVisible = false;

                    }
                    else
                    {
                        BtnTakePhoto.IsVisible = true;
                        ImgContainer.IsVisible = false;

                    }

                }
                else
                {
                    BtnTakePhoto.IsVisible = true;
                    // With no current order, ImgDeliveryProof is hidden here rather than
                    // ImgContainer.
                    ImgDeliveryProof.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported with only the module name and are not shown to the
                // driver.
                Helper.Common.Instance.SendExceptionMail(_strModuleName, ex);
            }


        }

        /// <summary>
        /// Shows age verification when ContainsAlcohol is "yes" in any letter case, and hides it
        /// for any other non-empty value.
        /// </summary>
        void SetAlcoholCheckView()
        {
            // A null order or an empty ContainsAlcohol leaves StackAgeVerification as it is.
            if (_currentOrder != null && !string.IsNullOrEmpty(_currentOrder.ContainsAlcohol))
            {
                if (_currentOrder.ContainsAlcohol.ToLower().Equals("yes"))
                {
                    StackAgeVerification.IsVisible = true;
                }
                else
                {
                    StackAgeVerification.IsVisible = false;
                }
            }
        }
    }
}
