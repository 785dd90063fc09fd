/*
 * Holds a driver's notification settings as an observable collection for a settings page to bind
 * to. The constructor copies a supplied list into NotificationSettingsItems, whose setter hands a
 * new value to SetProperty only when it is a different instance. Errors during construction are
 * mailed rather than thrown. LoadMockData can instead fill the collection with four fixed sample
 * entries.
 */
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.Validation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DranoZo.ViewModels
{
	public class SettingViewPageViewModel : ValidatableBase
	{
		#region " Binding Properties "
		private ObservableCollection<DriverNotificationSettings> _notificationSettingsItems;
		public ObservableCollection<DriverNotificationSettings> NotificationSettingsItems
		{
			get
			{
				return _notificationSettingsItems;
			}
			set
			{
				// Reference comparison: reassigning the same instance is skipped, but a new
				// collection with identical items still goes through SetProperty.
				if (!ReferenceEquals(_notificationSettingsItems, value))
				{
					SetProperty(ref _notificationSettingsItems, value);
				}
			}
		}
		#endregion

		#region "Variable Declarations"
		private readonly string _strModuleName = "SettingViewPageViewModel";
		#endregion

		#region "Constructor"
		public SettingViewPageViewModel(List<DriverNotificationSettings> notificationSettings)
		{
			try
			{
				// A null or empty list fails this check, leaving NotificationSettingsItems null
				// rather than an empty collection.
				if (notificationSettings?.Count > 0)
				{
					// Items are copied into a new collection, so later adds or removes on the
					// passed list do not appear here.
					NotificationSettingsItems = new ObservableCollection<DriverNotificationSettings>(notificationSettings);
				}
			}
			catch (Exception ex)
			{
				// The exception is reported and swallowed, so construction still succeeds,
				// possibly with a null collection.
				Common.Instance.SendExceptionMail(_strModuleName, ex);
			}
		}
		#endregion

		#region "Methods"
		/// <summary>
		/// Each sample reads App.CurrentDriver.Driverid, so a current driver must be set; only the
		/// first entry has IsReadOnly false.
		/// </summary>
		private void LoadMockData()
		{
			var list = new List<DriverNotificationSettings>();
			list.Add(new DriverNotificationSettings
			{
				Title = "Banking and Payments",
				Key = "BankingNotify",
				IsEnabled = true,
				Description = "(Notification related to Banks and Debitcards , additional information required at various stage)",
				IsReadOnly = false,
				DriverId = App.CurrentDriver.Driverid
			});

			list.Add(new DriverNotificationSettings
			{
				Title = "Delivery Availabilty",
				Key = "peekNotify",
				IsEnabled = false,
				Description = "(Booking slot available, New delivery notifications)",
				IsReadOnly = true,
				DriverId = App.CurrentDriver.Driverid
			});

			list.Add(new DriverNotificationSettings
			{
				Title = "Bonus and offers",
				Key = "BulkNotify",
				IsEnabled = true,
				Description = "(Additional bonus and offers on Deliveries)",
				IsReadOnly = true,
				DriverId = App.CurrentDriver.Driverid
			});

			list.Add(new DriverNotificationSettings
			{
				Title = "Global Notification",
				Key = "SMSNotify",
				IsEnabled = false,
				Description = "(Slot availaibility and Genral Information)",
				IsReadOnly = true,
				DriverId = App.CurrentDriver.Driverid
			});

			// Replaces whatever collection the constructor assigned.
			NotificationSettingsItems = new ObservableCollection<DriverNotificationSettings>(list);
		}
		#endregion
	}
}
