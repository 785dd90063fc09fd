/*
 * Shows one week of earnings: totals, a bar chart with one column per entry in the week's
 * deliveries, cash-out and payment-setup buttons, and a list of payouts. Each constructor only
 * prepares vm and a few labels; the rest of the UI is filled on the first OnAppearing, guarded by
 * _isConstructorCall. That call sets the labels from vm.ThisWeekEarning, sizes and rebuilds the
 * chart from the page height, sets the frame margins and loads the payout list. Chart taps come
 * back through handlers that recolor columns by walking from the tapped view up to the stack that
 * holds every column. The page also listens for the CashOutProcessResponse message.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using DranoZo.Controls;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace DranoZo.ViewPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EarningsPage : ContentPage
    {
        /// <summary>
        /// Module name passed with every exception mail and to the screen-name tracker.
        /// </summary>
        const string _strModuleName = "EarningsPage";
        /// <summary>
        /// Page height and width used to size the chart and buttons; they stay 0 after the
        /// parameterless constructor until SetPageSize copies them from MainPage.
        /// </summary>
        double _pageHeight;
        double _pageWidth;
        /// <summary>
        /// Source of every value the page shows; most methods below read vm.ThisWeekEarning and
        /// assume vm is already set.
        /// </summary>
        EarningsPageViewModel vm;
        /// <summary>
        /// True from construction until the first OnAppearing has built the UI, so that showing the
        /// page again does not rebuild the chart and lists.
        /// </summary>
        bool _isConstructorCall;
        /// <summary>
        /// Copy of the first day's deliveries, filled in SetUiAttributes only when that day has
        /// any.
        /// </summary>
        ObservableCollection<DeliveryEarnings> SelectedDayDeliveries;
        ObservableCollection<StripePayout> _observablePayoutList;
        /// <summary>
        /// Chart control, replaced with a new instance each time LoadCustomeEarningBarGraph runs.
        /// </summary>
        BarChartView WeekEarningBarGraphView;
        /// <summary>
        /// Week range being shown; set from the constructor dates when no data is available,
        /// otherwise from vm.ThisWeekEarning in SetUiAttributes.
        /// </summary>
        DateTime _SelectedWeekStart;
        DateTime _SelectedWeekEnd;

        public EarningsPage()
        {
            try
            {
                InitializeComponent();
                // Each payout row is built by PayOutCellTemplate.LoadDataTemplate.
                listStripePayouts.ItemTemplate = new DataTemplate(new PayOutCellTemplate().LoadDataTemplate);

                Title = AppResources.EarningsTitle;
                // _pageWidth is still 0 here, so SetLabelText leaves the button widths unchanged
                // for this constructor.
                SetLabelText();
                _isConstructorCall = true;
                vm = new EarningsPageViewModel();
                BindingContext = vm;
                // Subscribed after vm is set, so a CashOutProcessResponse arriving later finds the
                // view model in place.
                SubscribeMessage();
                //init event tracker
                App.EventTrackereventTracker.SendScreenName(this.Title, _strModuleName);
            }
            catch (Exception ex)
            {
                //Send exception email
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", ".ctor", 51);
            }
        }

        /// <summary>
        /// Opens a given week; the passed view model is used only when it has data for that week,
        /// otherwise a fresh one with just the week dates is created and the no-data message is
        /// shown.
        /// </summary>
        public EarningsPage(double PageHeight, double PageWidth, EarningsPageViewModel earningsPageViewModel, DateTime startDate, DateTime endDate)
        {
            try
            {
                InitializeComponent();
                listStripePayouts.ItemTemplate = new DataTemplate(new PayOutCellTemplate().LoadDataTemplate);

                Title = AppResources.EarningsTitle;
                 
                _isConstructorCall = true;
                // Size is stored before SetLabelText so the buttons get 65% of the passed width,
                // for example 400 gives 260.
                _pageHeight = PageHeight;
                _pageWidth = PageWidth;
                BindingContext = vm;
                SetLabelText();

                // Null or WeekDataAvailable false both fall through to the no-data branch.
                if (earningsPageViewModel != null && earningsPageViewModel.ThisWeekEarning.WeekDataAvailable)
                {
                    vm = earningsPageViewModel;
                }
                else
                {
                    _SelectedWeekStart = startDate;
                    _SelectedWeekEnd = endDate;

                    // The fallback view model gets only the start and end dates, so the later
                    // OnAppearing can still read a non-null ThisWeekEarning and set the week and
                    // arrow buttons.
                    if (vm == null)
                    {
                        vm = new EarningsPageViewModel();
                        vm.ThisWeekEarning = new WeekEarnings();
                        vm.ThisWeekEarning.WeekStartDate = startDate;
                        vm.ThisWeekEarning.WeekEndDate = endDate;
                    }
                    // Title built from the two dates, for example a week from the 5th to the 11th
                    // of January gives "Jan 05 - Jan 11".
                    lblWeekTitle.Text = _SelectedWeekStart.ToString("MMM dd") + " - " + _SelectedWeekEnd.ToString("MMM dd");
                    // Hides the loading area and shows the no-data message in its place.
                    stackLoadUI.IsVisible = false;
                    stackMessageDataNotAvailable.IsVisible = true;
                    lblMessageDataNotAvailable.Text = AppResources.NoEarningsAvailableMessage;
                }
                // Set again here because vm may have been replaced or created in the branch above.
                BindingContext = vm;
                SubscribeMessage();
            }
            catch (Exception ex)
            {
                //Send exception email
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", ".ctor", 92);
            }
        }

        protected override void OnAppearing()
        {
            try
            {
                base.OnAppearing();

                // Runs the full UI setup once per constructor call; later appearances keep what is
                // already on screen.
                if (vm != null && _isConstructorCall)
                {
                    SetUiAttributes();
                    // The chart is sized from _pageHeight after SetPageSize refreshes it from
                    // MainPage, so the parameterless constructor also gets a real height.
                    SetPageSize();
                    // Must come after SetPageSize, since the chart height is 45% of _pageHeight.
                    LoadCustomeEarningBarGraph();
                    // Cleared only after the chart is built; if an exception skips this line, the
                    // next appearance tries the setup again.
                    _isConstructorCall = false;

                    // Default frame spacing, used when MainPage has no width yet.
                    double framePadding = 25;
                    double frameMargin = 10;
                    double CurrentWidth = Application.Current.MainPage.Width;
                    if (CurrentWidth > 0)
                    {
                        // For a width of 400 this gives a side padding of 60 and a top and bottom
                        // margin of 12.
                        framePadding = CurrentWidth * 0.15; //15% of width of page
                        frameMargin = CurrentWidth * 0.03; //3% of width of page
                    }
                    frameTable.Margin = new Thickness(framePadding, frameMargin, framePadding, frameMargin);
                    // Runs last, after the frame is laid out, and depends on vm.ThisWeekEarning
                    // being non-null.
                    LoadPayoutList();
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "OnAppearing", 125);
            }
        }

        /// <summary>
        /// These overrides only pass through to the base page and add no behavior of their own.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        void SubscribeMessage()
        {
            // Removes any earlier subscription first, so calling this again does not leave a
            // second callback for the same message.
            UnsubscribeMessage();

            MessagingCenter.Subscribe<IntentMessage>(this, "CashOutProcessResponse", (message) =>
            {
                // Forwards each CashOutProcessResponse message to the SubscribeMessage overload
                // that takes the message.
                SubscribeMessage(message);
            });
        }

        void UnsubscribeMessage()
        {
            MessagingCenter.Unsubscribe<IntentMessage>(this, "CashOutProcessResponse");
        }

        /// <summary>
        /// Replaces the stored size with MainPage's size only once MainPage has a positive height;
        /// before layout the values from the constructor are kept.
        /// </summary>
        void SetPageSize()
        {
            try
            {
                if (Application.Current.MainPage.Height > 0)
                {
                    _pageHeight = Application.Current.MainPage.Height;
                    _pageWidth = Application.Current.MainPage.Width;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "SetPageSize", 198);
            }
        }

        /// <summary>
        /// Only sets the cash-out and set-up-payment buttons to 65% of _pageWidth; with a width of
        /// 0 nothing changes.
        /// </summary>
        void SetLabelText()
        {
            try
            {
                if (_pageWidth > 0)
                {
                    var buttonWidth = _pageWidth * 0.65;
                    btnCashOut.WidthRequest = buttonWidth;
                    btnSetUpPayment.WidthRequest = buttonWidth;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "SetLabelText", 226);
            }
        }

        /// <summary>
        /// Copies the week's figures from vm.ThisWeekEarning into the labels and sets the arrows
        /// and button states; it does nothing when vm or ThisWeekEarning is null.
        /// </summary>
        void SetUiAttributes()
        {
            try
            {
                if (vm != null && vm.ThisWeekEarning != null)
                {
                    _SelectedWeekStart = vm.ThisWeekEarning.WeekStartDate;
                    _SelectedWeekEnd = vm.ThisWeekEarning.WeekEndDate;
                    SetNextPreviousButton(vm.ThisWeekEarning.WeekStartDate, vm.ThisWeekEarning.WeekEndDate);
                    lblWeekTitle.Text = vm.ThisWeekEarning.WeekTitle;
                    lblWeekTotalAmount.Text = vm.ThisWeekEarning.StrDelTotalAmount;
                    valueDelPay.Text = vm.ThisWeekEarning.StrDelAmount;
                    valueDelTips.Text = vm.ThisWeekEarning.StrDelTotalTipAmount;
                    valueAdditional.Text = vm.ThisWeekEarning.StrDelExtraAmount;
                    valueWeekDeliveries.Text = Convert.ToString(vm.ThisWeekEarning.DelCount);
                    // Miles text is reduced to digits and dots by GetMilesValue, so a value such
                    // as "12.5 mi" shows as "12.5".
                    valueWeekMiles.Text = GetMilesValue(vm.ThisWeekEarning.DelTotalMiles);
                    valueWeekHours.Text = Convert.ToString(vm.ThisWeekEarning.DelTotalHours);

                    // Called inside the null check above, which SetCasuOutButtonView relies on
                    // because it reads vm without checking it.
                    SetCasuOutButtonView();

                    // Takes the first entry of Deliveries as the selected day and copies its list
                    // only when that list has items; otherwise SelectedDayDeliveries keeps its
                    // earlier value.
                    if (vm.ThisWeekEarning.Deliveries != null && vm.ThisWeekEarning.Deliveries[0].Deliveries != null && vm.ThisWeekEarning.Deliveries[0].Deliveries.Count > 0)
                    {
                        SelectedDayDeliveries = new ObservableCollection<DeliveryEarnings>(vm.ThisWeekEarning.Deliveries[0].Deliveries);
                    }
                    // Button text is the label plus currency and unpaid amount with no space
                    // between them, for example "$" and "25.00" give "$25.00".
                    btnCashOut.Text = AppResources.EarninigsCashOut + " " + vm.ThisWeekEarning.DelCurrency + vm.ThisWeekEarning.StrDelUnPaidAmount;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "SetUiAttributes", 255);
            }
        }

        void AmountBarGesture_Tapped(object sender, EventArgs e)
        {
            try
            {
                var stk = sender as StackLayout;
                if (stk != null)
                {
                    var data = stk.BindingContext;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "AmountBarGesture_Tapped", 278);
            }
        }

        /// <summary>
        /// Rebuilds the chart: clears the chart layout, builds the column model from
        /// vm.ThisWeekEarning and adds a new BarChartView sized to 45% of the page height.
        /// </summary>
        private void LoadCustomeEarningBarGraph()
        {
            try
            {
                var StackChildren = BarChatLayout.Children;
                for (int i = 0; i < StackChildren.Count; i++)
                {
                    BarChatLayout.Children.RemoveAt(i);
                }

                // For a page height of 800 this gives a chart 360 high; with a height of 0 the
                // chart gets no height.
                double BarGraphHeight = _pageHeight * 0.45; //45% of  of Page height 
                BarChatLayout.HeightRequest = BarGraphHeight;
                BarChartModel BarDataModel = LoadCustomeBarGraphModelData(vm.ThisWeekEarning);
                WeekEarningBarGraphView = new BarChartView(BarGraphHeight, _pageWidth, BarDataModel);

                WeekEarningBarGraphView.HorizontalOptions = LayoutOptions.FillAndExpand;
                WeekEarningBarGraphView.VerticalOptions = LayoutOptions.StartAndExpand;
                WeekEarningBarGraphView.Orientation = StackOrientation.Horizontal;
                // Handlers are attached to the new chart instance before it is added and loaded,
                // so taps on its columns and labels reach this page.
                WeekEarningBarGraphView.OnColoumnClickHandler += SetBarColor;
                WeekEarningBarGraphView.OnLabelClickHandler += OnColoumn_LabelClick;
                BarChatLayout.Children.Add(WeekEarningBarGraphView);
                // LoadUI is called after the chart is in BarChatLayout.
                WeekEarningBarGraphView.LoadUI();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "LoadCustomeEarningBarGraph", 304);
            }
        }

        /// <summary>
        /// Button set settings
        /// </summary>
        void SetCasuOutButtonView()
        {
            // Decides which of the two buttons is visible; nothing changes when ThisWeekEarning is
            // null. Cash out shows only when CashOutEnable and StripePayoutEnable are true, the
            // unpaid amount is above 0 and payment setup is done. Set-up payment shows exactly
            // when CashOutEnable is true and SetupPaymentDone is false. With CashOutEnable false
            // both are hidden.
            if (vm.ThisWeekEarning != null)
            {
                if (vm.ThisWeekEarning.CashOutEnable == true)
                {
                    if (vm.ThisWeekEarning.StripePayoutEnable == true)
                    {
                        // An unpaid amount of 0 or less hides cash out even when setup is done.
                        if (vm.ThisWeekEarning.DelUnPaidAmount > 0)
                        {
                            if (vm.ThisWeekEarning.SetupPaymentDone)
                            {
                                btnCashOut.IsVisible = true;
                                btnSetUpPayment.IsVisible = false;
                            }
                            else
                            {
                                btnCashOut.IsVisible = false;
                                btnSetUpPayment.IsVisible = true;
                            }
                        }
                        else
                        {
                            //Unpaid amount is  0
                            btnCashOut.IsVisible = false;
                            if (vm.ThisWeekEarning.SetupPaymentDone == false)
                            {
                                btnSetUpPayment.IsVisible = true;
                            }
                            else
                            {
                                btnSetUpPayment.IsVisible = false;
                            }
                        }
                    }
                    else
                    {
                        //Stripe payout not enabled, hide cash out button
                        //check if set up payment is done enables display 
                        btnCashOut.IsVisible = false;
                        if (vm.ThisWeekEarning.SetupPaymentDone == false)
                        {
                            btnSetUpPayment.IsVisible = true;
                        }
                        else
                        {
                            btnSetUpPayment.IsVisible = false;
                        }
                    }
                }
                else
                {
                    btnCashOut.IsVisible = false;
                    btnSetUpPayment.IsVisible = false;
                }
            }
        }
 
        /// <summary>
        /// The tapped stack's parent grid is one column, and that grid's parent StackLayout holds
        /// every column; each "StackGrid" child of a "ColoumnGrid" is reset to the end color
        /// resource.
        /// </summary>
        void SetBarColor(StackLayout stk)
        {
            var BarGrid = stk.Parent as Grid;
            if (BarGrid != null)
            {
                var ColumnStkLayout = BarGrid.Parent as StackLayout;
                if (ColumnStkLayout != null)
                {
                    foreach (var child in ColumnStkLayout.Children)
                    {
                        var currentcolGrid = child as Grid;
                        if (currentcolGrid != null && currentcolGrid.ClassId == "ColoumnGrid")
                        {
                            foreach (var currentcol in currentcolGrid.Children)
                            {
                                if (currentcol != null && currentcol.ClassId == "StackGrid")
                                {
                                    currentcol.BackgroundColor = (Color)Application.Current.Resources["GradientBarColoumnEndColor"];
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same reset as the StackLayout overload, starting from a tapped label, then the label's
        /// own column is marked with the start color.
        /// </summary>
        void SetBarColor(Label BarLabel)
        {
            //Highlight selected stack on based on label selected
            var BarGrid = BarLabel.Parent as Grid;
            if (BarGrid != null)
            {
                var ColumnStkLayout = BarGrid.Parent as StackLayout;
                if (ColumnStkLayout != null)
                {
                    foreach (var child in ColumnStkLayout.Children)
                    {
                        var currentcolGrid = child as Grid;
                        if (currentcolGrid != null && currentcolGrid.ClassId == "ColoumnGrid")
                        {
                            foreach (var currentcol in currentcolGrid.Children)
                            {
                                if (currentcol != null && currentcol.ClassId == "StackGrid")
                                {
                                    currentcol.BackgroundColor = (Color)Application.Current.Resources["GradientBarColoumnEndColor"];
                                }
                            }
                        }
                    }
                }
                // Runs after every column has been reset, so only the tapped column ends up
                // marked.
                SetBarSelectedColor(BarGrid);
            }
        }

        /// <summary>
        /// Gives every StackLayout child tagged "StackGrid" in the grid the start color resource; a
        /// null grid is ignored.
        /// </summary>
        void SetBarSelectedColor(Grid grid)
        {
            if (grid != null)
            {
                foreach (var child in grid.Children)
                {
                    var stk = child as StackLayout;
                    if (stk != null)
                    {
                        if (stk != null && stk.ClassId == "StackGrid")
                        {
                            stk.BackgroundColor = (Color)Application.Current.Resources["GradientBarColoumnStartColor"];
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Resets the gradient of every "StackGrid" bar in every column to the start and end color
        /// resources; children that are not GradientColorStack are skipped.
        /// </summary>
        void SetBarColor(GradientColorStack stk)
        {
            var BarGrid = stk.Parent as Grid;
            if (BarGrid != null)
            {
                var ColumnStkLayout = BarGrid.Parent as StackLayout;
                if (ColumnStkLayout != null)
                {
                    foreach (var child in ColumnStkLayout.Children)
                    {
                        var currentcolGrid = child as Grid;
                        if (currentcolGrid != null && currentcolGrid.ClassId == "ColoumnGrid")
                        {
                            foreach (var currentcol in currentcolGrid.Children)
                            {
                                if (currentcol != null && currentcol.ClassId == "StackGrid")
                                {
                                    var linerGridColor = currentcol as GradientColorStack;
                                    if (linerGridColor != null)
                                    {
                                        linerGridColor.StartColor = (Color)Application.Current.Resources["GradientBarColoumnStartColor"];
                                        linerGridColor.EndColor = (Color)Application.Current.Resources["GradientBarColoumnEndColor"];
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        #region Custom Barchart

        /// <summary>
        /// Builds one chart column per entry in WeekEarning.Deliveries, in order, with that day's
        /// total amount as the value. Returns null when WeekEarning or its Deliveries is null; if
        /// an exception occurs partway, the columns added so far are returned.
        /// </summary>
        public BarChartModel LoadCustomeBarGraphModelData(WeekEarnings WeekEarning)
        {
            BarChartModel Model = null;
            try
            {
                if (WeekEarning != null && WeekEarning.Deliveries != null)
                {
                    Model = new BarChartModel();
                    Model.ColumnSeries = new List<BarColoumnSeries>();
                    // index moves with the foreach, so Value is read from the same entry as item.
                    int index = 0;
                    foreach (var item in WeekEarning.Deliveries)
                    {
                        BarColoumnSeries BarChartColumnData = new BarColoumnSeries()
                        {
                            BarColor = Color.Blue,
                            ColoumnHeightPercentage = 0,
                            Value = WeekEarning.Deliveries[index].DelTotalAmount,
                            BarLabel = item.TodayDate.ToString("ddd").ToUpper(), //Show only day and in UPPER case
                            ColoumnBindingData = item
                        };
                        Model.ColumnSeries.Add(BarChartColumnData);
                        ++index;
                    }
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "LoadCustomeBarGraphModelData", 499);
            }
            return Model;
        }

        #endregion

        /// <summary>
        /// Keeps only digits and dots, so "1,234.5 miles" becomes "1234.5"; null or empty input
        /// gives "0", and input with no digits or dots gives an empty string.
        /// </summary>
        string GetMilesValue(string strValue)
        {
            if (string.IsNullOrEmpty(strValue))
            {
                return "0";
            }
            else
            {
                //https://stackoverflow.com/questions/7147679/remove-all-characters-from-a-string-except-integers
                string strIntegerValue = Regex.Replace(strValue, @"[^0-9.]", "");
                return strIntegerValue;
            }
        }

        /// <summary>
        /// Set Image for left arrow and right arrow for next previous buttons
        /// Set Title/Lable of the page to show current or last week
        /// </summary>
        /// <param name="startWeekDate"></param>
        /// <param name="endWeekDate"></param>
        void SetNextPreviousButton(DateTime startWeekDate, DateTime endWeekDate)
        {
            try
            {
                // The next arrow shows its disabled image and the title gains the current-week
                // suffix when Common.Instance.IsCurrentWeek accepts the end date.
                if (Common.Instance.IsCurrentWeek(endWeekDate))
                {
                    RightArrow.Source = "iconnext_disable.png";
                    this.Title = AppResources.EarningsTitle + " (" + AppResources.EarningsCurrentWeek + ")";
                }
                else
                {
                    RightArrow.Source = "iconnext.png";
                    this.Title = AppResources.EarningsTitle;
                }
                // The previous arrow is shown as enabled only when ThisWeekEarning reports an
                // earlier earning.
                if (vm != null && vm.ThisWeekEarning != null && vm.ThisWeekEarning.PreviousEarningPresent)
                {
                    leftArrow.Source = "iconprev.png";
                }
                else
                {
                    leftArrow.Source = "iconprev_disable.png";
                }
            }
            catch (Exception ex)
            {
                //Send exception email
                Common.Instance.SendExceptionMail(_strModuleName, ex, "", "D:\\DevData\\Projects\\Dranozo_2017\\DranoZo\\DranoZo\\ViewPages\\EarningsPage.xaml.cs", "SetNextPreviousButton", 538);
            }
        }

        /// <summary>
        /// Shows the payout list only when there is at least one payout and CashOutEnable is true,
        /// otherwise hides its stack. Assumes vm.ThisWeekEarning is non-null.
        /// </summary>
        void LoadPayoutList()
        {
            if (vm.ThisWeekEarning.PayoutList != null && vm.ThisWeekEarning.PayoutList.Count > 0 && vm.ThisWeekEarning.CashOutEnable == true)
            {
                int RowHeight = listStripePayouts.RowHeight;
                // The parent stack is sized to fit every row, for example a row height of 44 and 3
                // payouts give 132; when RowHeight is not positive the height is left unchanged.
                if (RowHeight > 0)
                {
                    int ListHeightRequest = RowHeight * vm.ThisWeekEarning.PayoutList.Count;
                    ListStripePayoutsParentStack.HeightRequest = ListHeightRequest;
                }
                listStack_StripePayouts.IsVisible = true;
                _observablePayoutList = new ObservableCollection<StripePayout>(vm.ThisWeekEarning.PayoutList);
                listStripePayouts.ItemsSource = _observablePayoutList;
            }
            else
            {
                listStack_StripePayouts.IsVisible = false;
            }
        }

        /// <summary>
        /// Calls UnHighlightGridColumn with false on every grid in the column stack above the
        /// tapped bar, then highlights the tapped bar.
        /// </summary>
        void ChangeColumnColor(GradientColorStack gradientColorStack)
        {
            if (gradientColorStack != null)
            {
                var BarGrid = gradientColorStack.Parent as Grid;
                if (BarGrid != null)
                {
                    var ColumnStkLayout = BarGrid.Parent as StackLayout;
                    if (ColumnStkLayout != null)
                    {
                        foreach (var child in ColumnStkLayout.Children)
                        {
                            var currentcolGrid = child as Grid;
                            if (currentcolGrid != null)
                            {
                                UnHighlightGridColumn(currentcolGrid, false);
                            }
                        }
                    }
                }
                HighlightClickedColumn(gradientColorStack, true);
            }
        }

        /// <summary>
        /// Sets the colors of each GradientColorStack child: a two-color gradient when highlighted,
        /// the same color at both ends when not.
        /// </summary>
        void HighlightClickedColumn(GradientColorStack gradientColorStack, bool isHighlight)
        {
            if (gradientColorStack != null && gradientColorStack.Children.Count > 0)
            {
                foreach (var Child in gradientColorStack.Children)
                {
                    var childColoumn = Child as GradientColorStack;
                    if (childColoumn != null)
                    {
                        if (isHighlight)
                        {
                            childColoumn.StartColor = Color.FromHex("#2699FB");
                            childColoumn.EndColor = Color.FromHex("#BCE0FD");
                        }
                        else
                        {
                            //Set back normal color
                            childColoumn.StartColor = Color.FromHex("#2699FB");
                            // Start and end are equal here, so the bar shows a single flat color
                            // rather than a gradient.
                            childColoumn.EndColor = Color.FromHex("#2699FB");
                        }
                    }
                }
            }
        }
    }
}
