/*
 * Shows a popup with day, month and year pickers for choosing a date, sized to the host page
 * through padding. The constructor binds a new view model and preselects today's date. Confirming
 * builds a DateTime from the pickers: a valid date is sent through MessagingCenter under
 * "DatePickerDate" and the popup closes, while an invalid one shows a validation label that the
 * selection-changed handler hides again. Each handler reports exceptions through
 * Common.Instance.SendExceptionMail instead of letting them escape.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using DranoZo.Helper;
using DranoZo.Resx;
using DranoZo.ServiceMessages;
using DranoZo.ViewModels;
using System;
using System.Linq;
using Xamarin.Forms;

namespace DranoZo.ViewPages
{
    public partial class DateDropDownPickerPopUp : PopupPage
    {
        readonly string _strModuleName = "DateDropDownPickerPopup";
        public DateDropDownPickerPopUp(int pageWidth, int pageHeight)
        {
            try
            {
                InitializeComponent();
                lblDate.Text = AppResources.MsgSelectValidDate;
                lblDate.IsVisible = false;
                _pageWidth = pageWidth;
                _pageHeight = pageHeight;
                // The frame takes 88% of the width and the rest is split between the two sides.
                // With pageWidth 400 the frame is 352, so each side gets 24.
                var frameWidth = (_pageWidth * 0.88);
                var width = (_pageWidth - frameWidth) / 2;

                // The top and bottom padding are each half of 60% of the height: with pageHeight
                // 800 that is 480 / 2 = 240.
                var frameHeight = _pageHeight * 0.6;
                var height = frameHeight / 2;

                ParentLayout.Padding = new Thickness(width, height, width, height);


                _viewModel = new DateDropDownPickerPopUpViewModel();
                BindingContext = _viewModel;
                // This runs after the view model is bound, because SetTodayDate looks up today's
                // values in its item lists.
                SetTodayDate();
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }


        async void SetTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                bool isvarify = false;
                // Day and month come from the picker indexes, so the lists are taken to start at
                // day 1 and January. An unselected picker (index -1) yields 0 and fails the check
                // below.
                int day = this.DayPicker.SelectedIndex + 1;
                int month = this.MonthPicker.SelectedIndex + 1;
                var year_s = (string)YearPicker.SelectedItem;
                var year = Common.Instance.ConvertStringToInt(year_s);
                DateTime dt = DateTime.MinValue;
                if (year > 0 && month > 0 && day > 0)
                {
                    // Impossible dates such as 31 April or 29 February in a non-leap year make the
                    // constructor throw. The exception is swallowed here, so isvarify stays false
                    // and the label is shown instead.
                    try
                    {
                        dt = new DateTime(year, month, day);
                        isvarify = true;
                    }
                    catch (Exception)
                    {

                    }
                }
                if (isvarify)
                {
                    // The message is sent before the popup is popped, so subscribers get the date
                    // in IntentMessage.Result while the popup is still open.
                    MessagingCenter.Send<IntentMessage>(new IntentMessage { Result = dt }, "DatePickerDate");
                    await PopupNavigation.Instance.PopAsync(true);
                }
                else
                {
                    lblDate.IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void DatePicker_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            try
            {
                if (lblDate.IsVisible)
                {
                    lblDate.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        async void CancelTapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        /// <summary>
        /// This only acts when isDatepicker is false and all three parts are positive; otherwise
        /// SelectedDate is reset to DateTime.MinValue.
        /// </summary>
        private void SetPickerOnChangeEvent(bool isDatepicker)
        {
            try
            {
                var day_s = "";
                int day = 0;
                day_s = (string)DayPicker.SelectedItem;
                day = Common.Instance.ConvertStringToInt(day_s);
                // day_s is reused here to hold the year text.
                day_s = (string)YearPicker.SelectedItem;
                var year = Common.Instance.ConvertStringToInt(day_s);
                var month = MonthPicker.SelectedIndex + 1;
                if (year > 0 && month > 0 && day > 0 && isDatepicker == false)
                {

                    var daysInMonth = DateTime.DaysInMonth(year, month);
                    // The day list is rebuilt only when its size differs from the month length,
                    // and then the last day is selected. For example, moving from March 2023 to
                    // February 2023 gives 28 items, "1" to "28", with index 27 selected.
                    if (daysInMonth != _viewModel.DayItems?.Count)
                    {
                        _viewModel.DayItems = new System.Collections.ObjectModel.ObservableCollection<string>(Enumerable.Range(1, daysInMonth).Select(d => d.ToString()));
                        this.DayPicker.SelectedIndex = _viewModel.DayItems.Count - 1;
                    }
                    // For February the last day of the month is used. Other months use the day
                    // that was read before any rebuild.
                    if (month == 2)
                    {
                        _viewModel.SelectedDate = new DateTime(year, month, daysInMonth);
                    }
                    else
                    {
                        _viewModel.SelectedDate = new DateTime(year, month, day);
                    }


                }
                else
                {
                    _viewModel.SelectedDate = DateTime.MinValue;
                }
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
        }

        private void SetTodayDate()
        {
            try
            {
                _isDeafultDateSet = true;
                _viewModel.SelectedDate = DateTime.Now;
                var dt = DateTime.Now;
                // Day and year are matched by their text, and the month by its name in the current
                // culture. A value that is not in its list gives an index of -1, which leaves that
                // picker without a selection.
                var day = _viewModel.DayItems.IndexOf(string.Format("{0}", dt.Day));
                var month = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetMonthName(dt.Month);
                var monthIndex = _viewModel.MonthItems.IndexOf(month);
                var year = _viewModel.YearItems.IndexOf(string.Format("{0}", dt.Year));



                this.DayPicker.SelectedIndex = day;
                this.MonthPicker.SelectedIndex = monthIndex;
                this.YearPicker.SelectedIndex = year;
            }
            catch (Exception ex)
            {
                Common.Instance.SendExceptionMail(_strModuleName, ex);
            }
            finally
            {
                // The finally block clears the flag even when the lookups throw.
                _isDeafultDateSet = false;
            }
        }

        int _pageWidth;
        int _pageHeight;
        System.Collections.Generic.List<string> MonkeyList;
        public DateDropDownPickerPopUpViewModel _viewModel;
        bool _isDeafultDateSet;
    }
}
