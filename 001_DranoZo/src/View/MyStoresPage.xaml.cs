/*
 * Lets a driver pick delivery areas for a region and submit them to the server. On appearing, the
 * page loads the region's areas from the server, or from the local database if the server gives
 * none, and pre-marks any area ids passed in as a comma-separated string. Tick taps move an area
 * between the unselected list (`_vm.ListOfArea`) and the selected list (`_vm.SelectedArea`) and
 * write the new flag to the local `Area` table. The search bar filters unselected areas by name or
 * zip prefix. Proceed checks the selection count against the configured limit, posts the areas,
 * shows a result popup, then after five seconds replaces the app's root page with the menu or the
 * login page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using DranoZo.ViewModels;
using DranoZo.Services;
using Newtonsoft.Json;
using DranoZo.Resx;
using DranoZo.Helper;
using DranoZo.Models;
using Rg.Plugins.Popup.Services;
using ImageCircle.Forms.Plugin.Abstractions;
using CarouselView.FormsPlugin.Abstractions;

namespace DranoZo.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyStoresPage : ContentPage
    {
        /// <summary>
        /// Module tag passed as the first argument to every `WriteDriverActionLog` and
        /// `SendExceptionMail` call on this page.
        /// </summary>
        readonly string _strModuleName = "MyStoresPage";

        private SignUpPageViewModel _vm;
        /// <summary>
        /// Starts as a popup built with an empty result; `ProccedButton_Clicked` replaces it with
        /// one built from the server result before `StartTimer` removes it.
        /// </summary>
        MyStorePopUp popupImage = new MyStorePopUp("");
        /// <summary>
        /// Holds the server's `Result` string from the last successful area update; it chooses the
        /// text the popup is built with.
        /// </summary>
        string result;

        string DriverId = "";

        /// <summary>
        /// Region whose areas are fetched and which is stamped onto every loaded area's `Regionid`.
        /// </summary>
        private int _driverSelectedRegionId;
        string _userName = string.Empty;
        string _password = string.Empty;
        string[] _arrayFountainAreaIds;
        /// <summary>
        /// Rebuilt on each `LoadAreaList` call; collects the loaded areas whose ids were in
        /// `_arrayFountainAreaIds`.
        /// </summary>
        List<AreaViewModel> _fountainSelectedAreaList;

        /// <summary>
        /// `userName` and `password` are kept only so `StartTimer` can log the driver in after
        /// submission; if either is empty, the app goes to the login page instead.
        /// </summary>
        public MyStoresPage(string DriverId, int driverSelectedRegionId, string userName = "", string password = "", string fountainSelectedAreaIds = "")
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "MyStoresPage", "MyStoresPage Loading with parameters : ", "DriverID : " + DriverId + "DriverSelectedRegionId : " + driverSelectedRegionId.ToString());

            InitializeComponent();
            this.DriverId = DriverId;

            _driverSelectedRegionId = driverSelectedRegionId;
            _vm = new ViewModels.SignUpPageViewModel();
            this.BindingContext = _vm;

            _userName = userName;
            _password = password;
            // A null string leaves the array null, so no area is pre-marked. The default empty
            // string splits into a one-element array holding "", which matches only an area whose
            // `Areaid` is "". For example, "12,15" gives ["12","15"].
            if (fountainSelectedAreaIds != null)
                _arrayFountainAreaIds = fountainSelectedAreaIds.Split(',');
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            Common.Instance.WriteDriverActionLog(_strModuleName, "OnAppearing", "OnAppearing event called");

            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);

            this.Title = AppResources.MyStoreMyDeliveryArea;
            btnProceed.Text = AppResources.MyStoreProceed;

            SearchBar.Placeholder = AppResources.MyStoreSearchPlacehoder;

            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            // Binds the lists before loading, so the view model's collections are shown as soon as
            // they fill.
            ListViewStore.ItemsSource = _vm.ListOfArea;
            ListViewSelectedStore.ItemsSource = _vm.SelectedArea;

            await LoadAreaList();

            // The load is tried once more if the first attempt left `Area` null or empty; with no
            // second success, the page stays empty.
            if (_vm.Area == null || _vm.Area.Count < 1)
            {
                await LoadAreaList();
            }

            // When pre-marked or earlier selections exist, the selected list is shown in place of
            // the full list.
            if (_vm.SelectedArea != null && _vm.SelectedArea.Count > 0)
            {
                ListViewStore.IsVisible = false;
                ListViewSelectedStore.IsVisible = true;
            }

            UserDialogs.Instance.HideLoading();

        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // The posted action is empty, and returning true consumes the hardware back press, so
            // the driver cannot leave this page with the back button.
            Device.BeginInvokeOnMainThread(() =>
            {
            });

            return true;
        }

        async Task LoadAreaList()
        {
            _fountainSelectedAreaList = new List<AreaViewModel>();
            AreaViewModel areavm = new AreaViewModel();
            // The server result is tried first; a null or empty list falls back to the areas
            // stored locally for the same region.
            List<AreaViewModel> areaLst = await areavm.GetAreaByRegionAndSaveToLocalDb(_driverSelectedRegionId);
            if (areaLst == null || areaLst.Count < 1)
            {
                areaLst = areavm.GetAreaViewModelListFromLocalDb(_driverSelectedRegionId);
                Common.Instance.WriteDriverActionLog(_strModuleName, "LoadAreaList",
                    "Get area list AreaList : " + JsonConvert.SerializeObject(areaLst));
            }

            // Even a null result assigns an empty list to `Area`, so later code such as the search
            // filter sees no areas rather than stale ones.
            if (areaLst == null)
            {
                _vm.Area = new List<AreaViewModel>();
            }
            else
            {
                //Mark areas already selected by the fountain app
                foreach (AreaViewModel areaModel in areaLst)
                {
                    areaModel.Regionid = _driverSelectedRegionId;
                    // Ids are compared as exact strings, with no trimming, so "12, 15" would not
                    // match an area id of "15" because of the leading space.
                    if (_arrayFountainAreaIds != null && _arrayFountainAreaIds.Contains(areaModel.Areaid))
                    {
                        areaModel.IsSelected = "true";
                        _fountainSelectedAreaList.Add(areaModel);
                    }
                }
                _vm.Area = areaLst;
            }

            //Add to selected list the areaid's specified by fountainapp
            if (_fountainSelectedAreaList != null && _fountainSelectedAreaList.Count > 0)
            {
                // `SelectedArea` is created here only if the view model has none; the list view is
                // rebound because it was bound to the old null value in `OnAppearing`.
                if (_vm.SelectedArea == null)
                {
                    _vm.SelectedArea = new ObservableCollection<AreaViewModel>();
                    ListViewSelectedStore.ItemsSource = _vm.SelectedArea;
                }
                foreach (var item in _fountainSelectedAreaList)
                {
                    _vm.SelectedArea.Add(item);
                }
            }
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SearchBar_TextChanged", "Search Bar Text Changed");
            try
            {
                var searchBar = sender as SearchBar;
                var searchStr = "";
                // A non-empty query shows the filtered list; clearing the query hides it and shows
                // the selected list again.
                if (!string.IsNullOrEmpty(searchBar.Text))
                {
                    searchStr = searchBar.Text.ToLower();
                    ListViewStore.IsVisible = true;
                }
                else
                {
                    ListViewStore.IsVisible = false;
                    ListViewSelectedStore.IsVisible = true;
                }
                if (_vm.Area != null)
                {
                    // An area matches when its lower-cased name starts with the query or any of
                    // its zip codes starts with it, and its `IsSelected` contains "false".
                    // Searching "mock" matches "MockArea_1", while "222" matches it through zip
                    // 22222. Zip codes are not lower-cased before the comparison.
                    var result = _vm.Area.Where(x => (x.AreaName.ToLower().StartsWith(searchStr) && x.IsSelected.ToLower().Contains("false")) || (x.Areazip.Where(z => z.Zipcode.StartsWith(searchStr)).ToList().Count > 0 && x.IsSelected.ToLower().Contains("false"))).ToList();
                    // Areas with no zip carrying a non-empty `ZipId` are dropped. This replaces
                    // the list view's `ItemsSource` (first bound to `ListOfArea`) with a new,
                    // separate list.
                    ListViewStore.ItemsSource = result.Where(x => (x.Areazip.Where(z => !string.IsNullOrEmpty(z.ZipId)).ToList().Count > 0)).ToList();
                }
            }
            catch (Exception ex)
            {
                // Any failure in filtering, such as a null `AreaName` or `Areazip`, is mailed and
                // the list keeps its previous items.
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        void ListViewStore_ItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "ListViewStore_ItemTapped", "Store List Item Tapped");
            try
            {
                // Clearing the selection removes the highlight and lets the same row raise the
                // event again, since it fires only when the selection changes.
                ListViewStore.SelectedItem = null;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }

        void ListViewSelectionStore_ItemTapped(object sender, SelectedItemChangedEventArgs e)
        {
            ListViewSelectedStore.SelectedItem = null;
        }

        /// <summary>
        /// Runs after the result popup is pushed. It waits five seconds so the popup stays visible,
        /// removes it, and then replaces the whole app root, which discards this page's navigation
        /// stack.
        /// </summary>
        async Task StartTimer()
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "StartTimer", "Start timer and get driver details");

            UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
            if (EssentialHelper.Instance.IsNetworkAvailable())
            {
                await Task.Delay(5000);
                await PopupNavigation.Instance.RemovePageAsync(popupImage);
                NavigationPage pg = null;
                LoginPageViewModel _loginvm = new LoginPageViewModel();
                if (!string.IsNullOrEmpty(_userName) && !string.IsNullOrEmpty(_password))
                {
                    // A successful login with the stored credentials sets the current driver and
                    // marks the driver as registered through `IsFountainRegisterDriver` before
                    // opening the menu; a failed login opens the login page.
                    App.CurrentDriver = await _loginvm.LoginAndGetDriverDetails(_userName, _password);
                    if (App.CurrentDriver != null)
                    {
                        App.IsFountainRegisterDriver = true;
                        pg = new NavigationPage(new MenuPage());
                    }
                    else
                    {
                        pg = new NavigationPage(new LoginPage());
                    }
                }
                else
                {
                    pg = new NavigationPage(new LoginPage());
                }
                UserDialogs.Instance.HideLoading();
                Application.Current.MainPage = pg;
            }
            else
            {
                // Without network the popup is not removed and no navigation happens; only an
                // alert is shown.
                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Handles the Search Button On Click
        /// </summary>
        void Handle_SearchButtonPressed(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "Handle_SearchButtonPressed", "Search Button Pressed");
                // Broadcasts "Search" with this page as sender; nothing in this file subscribes to
                // it.
                MessagingCenter.Send(this, "Search");
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        void Tick_Tapped(object sender, EventArgs e)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "Tick_Tapped", "Tick Tapped");
            // The tick image's `BindingContext` is the row's `AreaViewModel`; a sender that is not
            // an `Image` throws, because the cast is direct.
            Image img = (Image)sender;
            if (_vm != null)
            {
                var selectedItem = img.BindingContext as AreaViewModel;
                if (selectedItem != null)
                {
                    // Only an unselected area is moved, so a second tap on an already selected
                    // area does nothing.
                    if (selectedItem.IsSelected.ToLower().Equals("false"))
                    {
                        selectedItem.IsSelected = "true";
                        _vm.ListOfArea.Remove(selectedItem);
                        _vm.SelectedArea.Add(selectedItem);

                        var area = new Area();
                        area.IsSelected = selectedItem.IsSelected;
                        // An empty id is stored as 0; a non-numeric id makes `long.Parse` throw,
                        // and this handler has no catch.
                        area.AreaID = String.IsNullOrEmpty(selectedItem.Areaid) ? 0 : long.Parse(selectedItem.Areaid);
                        area.AreaName = selectedItem.AreaName;
                        area.Description = selectedItem.Description;
                        // `.Result` makes the tap handler wait synchronously for the local
                        // database update before returning.
                        var result = App.Database.Area.UpdateAsync(area).Result;
                    }
                }
            }
        }

        void SelectedTick_Tapped(object sender, EventArgs e)
        {
            Common.Instance.WriteDriverActionLog(_strModuleName, "SelectedTick_Tapped", "Selected Tick Tapped");
            Image img = (Image)sender;
            if (_vm != null)
            {
                var selectedItem = img.BindingContext as AreaViewModel;
                if (selectedItem != null)
                {
                    // The mirror of `Tick_Tapped`: it moves a selected area back to the unselected
                    // list and stores "false" locally.
                    if (selectedItem.IsSelected.ToLower().Equals("true"))
                    {
                        selectedItem.IsSelected = "false";
                        _vm.SelectedArea.Remove(selectedItem);
                        _vm.ListOfArea.Add(selectedItem);

                        var areaItem = new Area();
                        areaItem.IsSelected = selectedItem.IsSelected;
                        areaItem.AreaID = String.IsNullOrEmpty(selectedItem.Areaid) ? 0 : long.Parse(selectedItem.Areaid);
                        areaItem.AreaName = selectedItem.AreaName;
                        areaItem.Description = selectedItem.Description;
                        var result = App.Database.Area.UpdateAsync(areaItem).Result;
                    }
                }
            }
        }

        async void ProccedButton_Clicked(object sender, EventArgs e)
        {
            try
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "ProccedButton_Clicked", "Proceed Button Clicked by driver");
                // With no selected areas the button does nothing and shows no message.
                if (_vm.SelectedArea != null && _vm.SelectedArea.Count > 0)
                {
                    if (App.AppConfigSetting != null)
                    {
                        // The limit is inclusive: with `AreaSelectionCount` 3, three areas are
                        // sent and four trigger the alert at the `DisplayAlert` call in the `else`
                        // branch below.
                        if (_vm.SelectedArea.Count <= App.AppConfigSetting.AreaSelectionCount)
                        {

                            if (EssentialHelper.Instance.IsNetworkAvailable())
                            {
                                UserDialogs.Instance.ShowLoading(AppResources.MsgPbLoading);
                                // Used only for the log line; concatenating the list gives its
                                // type name, not the areas.
                                var requestParams = DriverId + _vm.SelectedArea.ToList();
                                Common.Instance.WriteDriverActionLog(_strModuleName, "ProccedButton_Clicked",
                                "baseUrl/Area/UpdateDriverAreas",
                                "requestparams:" + requestParams);

                                var response = await RestService.Instance.UpdateDriverAreas(DriverId, _vm.SelectedArea.ToList());
                                // A null response is reported with the same internet error message
                                // used when no network is found.
                                if (response != null)
                                {
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "ProccedButton_Clicked",
                                        "baseUrl/Area/UpdateDriverAreas",
                                        "Response:" + JsonConvert.SerializeObject(response));

                                    if (response.Status)
                                    {
                                        ListViewStore.IsVisible = false;
                                        // The alert text comes from looking up `KeyMessage`, while
                                        // the raw `Message` is only logged and decides whether an
                                        // alert is shown.
                                        if (!string.IsNullOrEmpty(response.Message))
                                        {
                                            Common.Instance.WriteDriverActionLog(_strModuleName, AppResources.SignupActionLog, response.Message);
                                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, Common.Instance.GetValueFromKeyMessage(response.KeyMessage), AppResources.Ok);
                                        }

                                        UserDialogs.Instance.HideLoading();
                                        result = response.Result;
                                        // Both branches build the popup from the same result and
                                        // run `StartTimer`, so "pending" and any other result
                                        // currently take the same path.
                                        if (result == "pending")
                                        {
                                            popupImage = new MyStorePopUp(result);
                                            await PopupNavigation.Instance.PushAsync(popupImage, false);

                                            await StartTimer();
                                        }
                                        else
                                        {
                                            popupImage = new MyStorePopUp(result);
                                            await PopupNavigation.Instance.PushAsync(popupImage, false);

                                            await StartTimer();
                                        }
                                    }
                                    else
                                    {
                                        UserDialogs.Instance.HideLoading();
                                        // On a failed status the errors are mapped to display
                                        // text, and the page stays open so the driver can change
                                        // the selection and retry.
                                        await Application.Current.MainPage.DisplayAlert(AppResources.TitleError, Common.Instance.GetValueFromKeyError(response.Errors), AppResources.Ok);
                                    }

                                    // The summary is logged for both success and failure, after
                                    // any popup and navigation have already run.
                                    var loggingDataObject = "Status:" + response.Status + ":: " + "Result:" + response.Result + "Message:" + response.Message;
                                    Common.Instance.WriteDriverActionLog(_strModuleName, "ProccedButton_Clicked",
                                        "baseUrl/Area/UpdateDriverAreas", loggingDataObject);
                                }
                                else
                                {
                                    await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                                    UserDialogs.Instance.HideLoading();
                                }
                            }
                            else
                            {
                                await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, AppResources.InterneterrorMsg, AppResources.Ok);
                                UserDialogs.Instance.HideLoading();
                            }
                        }

                        else
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.TitleAlert, "You have permission select " + App.AppConfigSetting.AreaSelectionCount + " areas", AppResources.Ok);
                        }

                    }
                    else
                        await Common.Instance.UpdateConfigSettingsAsync();
                }
            }
            catch (Exception ex)
            {
                // Hides the loading dialog so an exception does not leave the UI blocked behind
                // it.
                UserDialogs.Instance.HideLoading();
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }

        }


        /// <summary>
        /// Does the same move-and-save as `Tick_Tapped`, but takes the area directly instead of
        /// reading it from a tapped image.
        /// </summary>
        void SelectAreaTick(AreaViewModel item)
        {
            if (item != null)
            {
                Common.Instance.WriteDriverActionLog(_strModuleName, "SelectAreaTick", "Area : " + JsonConvert.SerializeObject(item));

                if (item.IsSelected.ToLower().Equals("false"))
                {
                    item.IsSelected = "true";
                    _vm.ListOfArea.Remove(item);
                    _vm.SelectedArea.Add(item);

                    var area = new Area();
                    area.IsSelected = item.IsSelected;
                    area.AreaID = String.IsNullOrEmpty(item.Areaid) ? 0 : long.Parse(item.Areaid);
                    area.AreaName = item.AreaName;
                    area.Description = item.Description;
                    var result = App.Database.Area.UpdateAsync(area).Result;
                }
            }
        }

        /// <summary>
        /// Builds three fixed rural areas in region 6 with ids 1020 to 1022, each with two zips
        /// whose `ZipId`s are "1" and "2", so every area passes the search filter's zip-id check.
        /// </summary>
        async Task<List<AreaViewModel>> LoadMockData()
        {
            List<AreaViewModel> result = new List<AreaViewModel>();
            var ArrayAreaZips1 = new AreaZip() { AreaId = "1020", ZipId = "1", Zipcode = "11111" };
            var ArrayAreaZips2 = new AreaZip() { AreaId = "1020", ZipId = "2", Zipcode = "22222" };
            var ArrayAreaZips3 = new AreaZip() { AreaId = "1021", ZipId = "1", Zipcode = "33333" };
            var ArrayAreaZips4 = new AreaZip() { AreaId = "1021", ZipId = "2", Zipcode = "44444" };
            var ArrayAreaZips5 = new AreaZip() { AreaId = "1022", ZipId = "1", Zipcode = "55555" };
            var ArrayAreaZips6 = new AreaZip() { AreaId = "1022", ZipId = "2", Zipcode = "66666" };

            var areaListZip1 = new List<AreaZip>() { ArrayAreaZips1, ArrayAreaZips2 };
            var areaListZip2 = new List<AreaZip>() { ArrayAreaZips3, ArrayAreaZips4 };
            var areaListZip3 = new List<AreaZip>() { ArrayAreaZips5, ArrayAreaZips6 };

            var areaModel = new AreaViewModel()
            {
                Areaid = "1020",
                AreaName = "MockArea_1",
                Areatype = "Rural",
                Areazip = areaListZip1,
                IsSelected = "false",
                IsSelectedBgColor = false,
                Regionid = 6
            };

            var areaModel2 = new AreaViewModel()
            {
                Areaid = "1021",
                AreaName = "MockArea_2",
                Areatype = "Rural",
                Areazip = areaListZip2,
                IsSelected = "false",
                IsSelectedBgColor = false,
                Regionid = 6
            };

            var areaModel3 = new AreaViewModel()
            {
                Areaid = "1022",
                AreaName = "MockArea_3",
                Areatype = "Rural",
                Areazip = areaListZip3,
                IsSelected = "false",
                IsSelectedBgColor = false,
                Regionid = 6
            };
            result.Add(areaModel);
            result.Add(areaModel2);
            result.Add(areaModel3);

            // The short delay keeps the method truly asynchronous, like the real loader it
            // mirrors.
            await Task.Delay(100);
            return result;
        }
    }
}
