/*
 * Helpers that sync the edit profile page's pickers with the view model. One selects the vehicle
 * color entry matching the localized color name; the other maps a time zone picker selection back
 * to the view model's list. Both swallow exceptions.
 */
using System;
using Xamarin.Forms;
using DranoZo.Helper;
using DranoZo.ViewModels;
using System.Linq;
using global::Xamarin.Essentials;

namespace DranoZo.View
{
    public partial class EditProfilePage : ContentPage
    {
        /// <summary>
        /// Maps _viewModel.Color to a resource key, then to its localized text, and selects the
        /// first item containing that text. If nothing matches, the text is empty, or a step
        /// throws, the selection is unchanged.
        /// </summary>
        private void SetVehicleColortoPicker()
        {
            try
            {
                int pickerIndex = 0;
                if (pickerVehicleColor.Items != null && pickerVehicleColor.Items.Count > 0)
                {
                    string resxName = Common.Instance.GetResxNameByValue(_viewModel.Color);

                    var colorText = Common.Instance.GetValueFromResourceKey(resxName);
                    
                    foreach (var item in pickerVehicleColor.Items)
                    {
                        // The match is by substring, so the earliest item containing colorText
                        // wins.
                        if (item != null && !string.IsNullOrEmpty(colorText) && Convert.ToString(item).Contains(colorText))
                        {
                            pickerVehicleColor.SelectedIndex = pickerIndex;
                            break;
                        }
                        // This counter advances alongside the foreach, so it holds the index of
                        // the matched item.
                        pickerIndex++;
                    }
                }
            }
            catch (Exception )
            {
            }
        }
        /// <summary>
        /// Returns the selected time zone's name, or empty when the selection is index 0 or below,
        /// or when the lookup throws.
        /// </summary>
        private string GetSelectedTimeZoneName(Picker picker)
        {
            string TimeZoneName = string.Empty;
            try
            {
            if (picker != null && picker.SelectedIndex > 0)
            {
                // Picker item 0 has no list entry, so picker item 3 reads TimeZoneList[2].
                int index = picker.SelectedIndex - 1;
                if (_viewModel.TimeZoneList?.Count >= index)
                {
                    TimeZoneName = _viewModel.TimeZoneList[index].TimeZoneName;
                }
            }
            else
            {
                TimeZoneName = string.Empty;
            }
            }
            catch (Exception)
            {
                TimeZoneName = string.Empty;
            }
            return TimeZoneName;
        }
    }
}
