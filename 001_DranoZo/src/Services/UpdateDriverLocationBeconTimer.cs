/*
 * Runs a repeating location beacon for a driver's active job. A singleton holds the job view
 * model, and a timer calls UpdateDriverBeconData, which reads the position, turns each undelivered
 * order's event name into a JobEvent and posts the batch to the server. The public update methods
 * rewrite the per-order OrderStatusEventName values that each tick reads, so the shared
 * _jobViewModel is the state linking them. Geofence checks can switch an order's event name during
 * a tick, and server replies are passed on through MessagingCenter under named keys. When the
 * network is down, or the server reports a failed status other than unauthorized, the events are
 * handed to JobEventsTracker for storage.
 */
using System;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;
using DranoZo.Helper;
using DranoZo.Models;
using DranoZo.ViewModels;
using System.Collections.Generic;
using DranoZo.Helper.Geolocalisation;
using DranoZo.ServiceMessages;
using System.Threading.Tasks;
using System.Linq;
namespace DranoZo.Services
{
	public class UpdateDriverLocationBeconTimer
	{
		#region Declaration 

		const string _strModuleName = nameof (UpdateDriverLocationBeconTimer);
		/// <summary>
		/// Lock object guarding the first creation of the singleton in Instance.
		/// </summary>
		static object _syncRoot = new Object ();

		/// <summary>
		/// Volatile, so a thread that sees a non-null value in the unlocked check also sees a fully
		/// constructed object.
		/// </summary>
		static volatile UpdateDriverLocationBeconTimer _instance;

		/// <summary>
		/// The running repeating timer, or null when stopped; UpdateDriverBeconData checks it so a
		/// tick firing after a stop does nothing.
		/// </summary>
		AlaramHelper _driverLocationBeconTimer {
			get;
			set;
		}

		/// <summary>
		/// Job whose orders each tick reports on; replaced by the public update methods and cleared
		/// on stop.
		/// </summary>
		private JobViewModel _jobViewModel;
		/// <summary>
		/// Beacon interval in seconds: 30 unless the job settings give a positive
		/// EnrouteToPickupBeaconTime.
		/// </summary>
		private double _beconTime = 30;

		private bool _isBeconEnable = true;
		/// <summary>
		/// Copied from the start call; when false, UpdateLocation reads no position and sends
		/// nothing.
		/// </summary>
		bool IsLocationPermissionGranted;

		/// <summary>
		/// This flag and the next go unchanged into the AlaramHelper constructor, together with the
		/// interval and callback.
		/// </summary>
		public bool _isRepetingTimer = true;
		private bool _isInvokeActionFromStart = true;
		Dictionary<string,string> errorProperties = new Dictionary<string, string> ();
		#endregion


		#region Constructor

		public UpdateDriverLocationBeconTimer ()
		{
			errorProperties.Add ("EventBeconTimer :: App version ", App.ReleaseInfo.Version + " || " + App.ReleaseInfo.BuildNumber);
		}

		#endregion


		#region Propety

		/// <summary>
		/// Double-checked locking: the outer check skips the lock once the instance exists, and the
		/// inner check stops two threads that both saw null from each building one.
		/// </summary>
		public static UpdateDriverLocationBeconTimer Instance {
			get {
				if (_instance == null) {
					lock (_syncRoot) {
						if (_instance == null) {
							_instance = new UpdateDriverLocationBeconTimer ();
						}
					}
				}
				return _instance;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// A null job is ignored. The job and permission flag are always replaced, but a new timer
		/// is built only when none is active, so a second call while running changes the data the
		/// next tick reads and leaves the interval already in use untouched.
		/// </summary>
		public void StartLocationBeconTimer (JobViewModel jobViewModel,bool _isLocationPermissionGranted)
		{
			try {
				if (jobViewModel!=null) {
					IsLocationPermissionGranted = _isLocationPermissionGranted;
					_jobViewModel = jobViewModel;
					UpdateBeaconTime ();
					if ((_driverLocationBeconTimer == null || !_driverLocationBeconTimer.IsTimerActive) && _isBeconEnable) {
						_driverLocationBeconTimer = new AlaramHelper (TimeSpan.FromSeconds(_beconTime), UpdateDriverBeconData,
							_isRepetingTimer, _isInvokeActionFromStart);
						_driverLocationBeconTimer.Start ();
						// Sent only when a new timer was created, so listeners get one start
						// message per beacon start.
						MessagingCenter.Send<IntentMessage> (new IntentMessage (), "StartUpdateDriverLocation");
					}
				}

			} catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
		}

		/// <summary>
		/// Does nothing if no timer exists. Clearing _jobViewModel too means CreateEventCollection
		/// returns an empty list until the next start.
		/// </summary>
		public void StopLocationBeconTimer ()
		{
			try {
				if (_driverLocationBeconTimer != null) {
					_driverLocationBeconTimer.Stop ();
					_driverLocationBeconTimer = null;
					_jobViewModel = null;
					MessagingCenter.Send<IntentMessage> (new IntentMessage (), "StopUpdateDriverLocation");
				}
			} catch (Exception) {

			}

		}

		/// <summary>
		/// Maps each order's Status to the event name a tick will report: order_Ongoing and picked
		/// both become enroute_to_delivery, confirmed becomes enroute_to_pickup, ReturnOrder
		/// becomes return_enroute_to_store, and delivered is cleared so IsValidEvent rejects it.
		/// Any other status keeps its current event name. A null job or empty order list leaves the
		/// stored job as it was.
		/// </summary>
		public void UpdatedOrderEventStatusData (JobViewModel jobViewModel)
		{
			try {
				if (jobViewModel != null && jobViewModel.ListOfOrders.Count > 0) {

					foreach (var item in jobViewModel.ListOfOrders) {
						switch (item.Status) {
						case "delivered":
							item.OrderStatusEventName = string.Empty;
							break;

						case "order_Ongoing":
							item.OrderStatusEventName = "enroute_to_delivery";
							break;

						case "picked":
							item.OrderStatusEventName = "enroute_to_delivery";
							break;

						case "ReturnOrder":
							item.OrderStatusEventName = "return_enroute_to_store";
							break;
						case "confirmed":
							item.OrderStatusEventName = "enroute_to_pickup";
							break;
						}

					}
					_jobViewModel = jobViewModel;
				}

			} catch (Exception) {

			}
		}

		/// <summary>
		/// Only ever raises IsReturnAtStore: when isReturnatStore is true and any order is in a
		/// return event, the flag is set, and SkipUnWantedEvent then drops return_enroute_to_store
		/// from later batches. An order with a null event name throws in the loop, and the empty
		/// catch then skips storing the job.
		/// </summary>
		public void UpdateOrderEventAfterReturnAtStore (JobViewModel jobViewModel, bool isReturnatStore)
		{
			try {
				if (jobViewModel != null && jobViewModel.ListOfOrders.Count > 0) {

					foreach (var item in jobViewModel.ListOfOrders) {
						if (isReturnatStore) {
							if (item.OrderStatusEventName.Equals ("return_enroute_to_store") || item.OrderStatusEventName.Equals ("geofence_atReturn")) {
								jobViewModel.IsReturnAtStore = true;
							}
						}
					}
					_jobViewModel = jobViewModel;
				}

			} catch (Exception) {

			}
		}

		public void ChangeAllOrderEventName (JobViewModel jobViewModel, string strEventName)
		{
			try {
				// ToList forces the Select to run, so every order's event name is set in place
				// before the job is stored; a null job throws and is swallowed, leaving
				// _jobViewModel unchanged.
				var newListOfOrder = jobViewModel.ListOfOrders.Select (x => {
					x.OrderStatusEventName = strEventName;
					return x;
				}).ToList ();
				_jobViewModel = jobViewModel;

			} catch (Exception) {

			}
		}

		/// <summary>
		/// Sets the event name on every order with the given ID; when no order matches, none
		/// changes, but the job is still stored.
		/// </summary>
		public void ChangeOrderEventStatusToInGeofence (int oId, JobViewModel jobViewModel, string strEventName)
		{
			try {
				foreach (Orders item in jobViewModel.ListOfOrders.Where (a => a.OrderID == oId)) {
					item.OrderStatusEventName = strEventName;
				}
				_jobViewModel = jobViewModel;

			} catch (Exception) {

			}
		}

		/// <summary>
		/// Clearing the matching order's event name makes IsValidEvent reject it, so that order
		/// stops appearing in beacon batches.
		/// </summary>
		public void UpdateOrderArrivedatCustomerLocation (JobViewModel jobViewModel, int orderId)
		{
			try {
				if (jobViewModel != null && jobViewModel.ListOfOrders.Count > 0) {
					foreach (Orders item in jobViewModel.ListOfOrders.Where (w => w.OrderID == orderId)) {
						item.OrderStatusEventName = string.Empty;
					}
					_jobViewModel = jobViewModel;
				}

			} catch (Exception) {

			}
		}

		/// <summary>
		/// Sends one event at once, outside the timer. A missing position is sent as "0","0", and a
		/// missing driver as ID 0 with an empty token. The geofence argument is "1" only for
		/// enroute_to_pickup, otherwise empty. Returns true only when a response arrives with
		/// Status true; an exception is mailed and gives false.
		/// </summary>
		public async Task<bool> FireEnrouteEvent (string eventName, Orders CurrentOrders, JobViewModel jvm)
		{
			bool result = false;

			try {


				var currentPosition = await GeoEssentials.Instance.GetDriverCurrentLocation ();
				var sourceDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat (DateTime.UtcNow);
				var driverToken = App.CurrentDriver == null ? "" : App.CurrentDriver.DriverToken;
				var Latitude = currentPosition == null ? "0" : currentPosition.Latitude.ToString ();
				var Longitude = currentPosition == null ? "0" : currentPosition.Longitude.ToString ();
				string isGeofenceDefaultValue = "";
				if (eventName.Equals ("enroute_to_pickup")) {
					isGeofenceDefaultValue = "1";
				}
				var responseResult = await RestService.Instance.JobEvents_ResponseAsync (eventName, CurrentOrders.JobID, App.CurrentDriver == null ? 0 : App.CurrentDriver.Driverid, CurrentOrders.OrderID, isGeofenceDefaultValue, sourceDateTime, driverToken, Latitude, Longitude, "", "", "", CurrentOrders, jvm, false);

				if (responseResult != null && responseResult.Status) {
					result = true;
				}

			} catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
			return result;
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Timer callback: the work runs on Task.Run so the callback returns at once, and the null
		/// check skips ticks that fire after StopLocationBeconTimer.
		/// </summary>
		private void UpdateDriverBeconData ()
		{
			try {
				if (_driverLocationBeconTimer != null)
					Task.Run (async () => await UpdateLocation ());
			} catch (Exception) {

			}
		}

		/// <summary>
		/// One beacon tick. Without location permission nothing happens; iOS reuses
		/// App.UserCurrentLocation, and other platforms request a fresh position.
		/// </summary>
		private async Task UpdateLocation (bool IsOrderDetailsUpdate = true)
		{
			try {
				Location currentPosition = null;
				if (IsLocationPermissionGranted) {
					if (Device.RuntimePlatform == Xamarin.Forms.Device.iOS) {
						currentPosition = App.UserCurrentLocation;
					} else {
						currentPosition = await GeoEssentials.Instance.GetLocationForBeconEvent ();
					}
					var LatitudeDefaultValue = currentPosition == null ? "0" : Convert.ToString (currentPosition.Latitude);
					var LongitudeDefaultValue = currentPosition == null ? "0" : Convert.ToString (currentPosition.Longitude);
					// A missing position becomes "0", as does a coordinate of exactly 0; either
					// makes this false, and the server reply is then not processed.
					bool locationCoordinatesFound = !LatitudeDefaultValue.Equals ("0") && !LongitudeDefaultValue.Equals ("0");

					// The geofence checks inside CreateEventCollection may rewrite order event
					// names; CreateEventList runs after it and so sees the rewritten names.
					var eventCollection = CreateEventCollection (LatitudeDefaultValue, LongitudeDefaultValue, currentPosition);

					if (eventCollection != null && eventCollection.Count > 0) {
						// This list applies neither SkipUnWantedEvent nor the duplicate check, so
						// it can hold more events than the batch sent; it is used only for local
						// storage.
						var listOfEvents = CreateEventList (LatitudeDefaultValue, LongitudeDefaultValue, currentPosition);

						if (EssentialHelper.Instance.IsNetworkAvailable ()) {

							#region Api call to send event of driver to server

							var serializedData = JsonConvert.SerializeObject (eventCollection);

							List<JobEventResponseViewModel> eventResponseViewModel = null;
							Common.Instance.WriteOutputLog ("Request of Event list >> " + serializedData);
							var eventResponse = await RestService.Instance.JobEventList_ResponseAsync (App.CurrentDriver.DriverToken, eventCollection);
							// A null reply, or coordinates not found, means nothing is dispatched
							// and nothing is stored for this tick.
							if (eventResponse != null && locationCoordinatesFound) {

								if (eventResponse.Status) {
									eventResponseViewModel = eventResponse.Result;

									// ETA rows are saved from the whole reply before any message
									// is dispatched.
									SaveJouenryEta (eventResponseViewModel);
									if (eventResponseViewModel!=null && eventResponseViewModel.Count > 0) {
										foreach (JobEventResponseViewModel item in eventResponseViewModel) {
											if (item != null) {
												// Null coordinates become empty strings on the reply
												// item itself, which is what cancel messages carry
												// as their Result.
												if (item.Latitude == null) {
													item.Latitude = string.Empty;
												}
												if (item.Longitude == null) {
													item.Longitude = string.Empty;
												}
												OnGoingOrderViewModel _orderData = GetDataFromEventResponse (item);
												IntentMessage intentMessage = new IntentMessage ();

												if (!string.IsNullOrEmpty (item.EventName)) {
													if (_orderData != null) {
														intentMessage.Result = _orderData;
														// An enroute_to_pickup item sends one cancel or
														// pickup-journey message and then ends the whole
														// tick, so items after it in the reply are not
														// dispatched.
														if (item.EventName.Equals ("enroute_to_pickup")) {

															if (_orderData.IsJobCancel || _orderData.IsOrderCancel) {
																intentMessage.Result = item;
																Xamarin.Forms.MessagingCenter.Send<IntentMessage> (intentMessage, "JobCancelOrUpdate");
																return;
															}
															else
															{
																Xamarin.Forms.MessagingCenter.Send<IntentMessage>(intentMessage, "UpdateJobPickupJouerneyInfo");
																return;
															}
														} else if (item.EventName.Equals ("return_enroute_to_store")) {
															Xamarin.Forms.MessagingCenter.Send<IntentMessage> (intentMessage, "ReturnOrderJouerneyInfo");

														} else if (item.EventName.Equals ("enroute_to_delivery") || item.EventName.Equals ("geofence_customer_dropoff")) {

															// Delivery and drop-off items do not end the loop;
															// each sends its own message and the next item is
															// examined.
															if (_orderData.IsJobCancel || _orderData.IsOrderCancel)
															{
																intentMessage.Result = item;
																Xamarin.Forms.MessagingCenter.Send<IntentMessage>(intentMessage, "JobCancelOrUpdate");
															}
															else
															{
																Xamarin.Forms.MessagingCenter.Send<IntentMessage>(intentMessage, "OutForDeliveryJouerneyInfo");
															}
														}
													}
												} else {
													// With no event name, only a cancelled job or order
													// produces a message; _orderData cannot be null here
													// because GetDataFromEventResponse always returns an
													// object.
													if (_orderData.IsJobCancel || _orderData.IsOrderCancel)
													{
														intentMessage.Result = item;
														Xamarin.Forms.MessagingCenter.Send<IntentMessage>(intentMessage, "JobCancelOrUpdate");
													}

												}

											}
										}
										return;
									}

								} else {
									// An unauthorized status only flags the driver for a change of
									// app flow and stores no events; any other failed status
									// stores them.
									if (eventResponse.StatusCode == AppConfig.Statuscode_UnauthorizedUser) {
										App.CurrentDriver.IsAppFlowChanged = true;
									} else {
										JobEventsTracker.Instance.StoreUnFiredEventsAsync (listOfEvents);
										Common.Instance.WriteDriverActionLog (_strModuleName, "Store unfired event in local DB", "Becaon collection API call Response status false", "List of events: " + JsonConvert.SerializeObject (listOfEvents), false);

										return;

									}
								}

							}

							#endregion

						} else {
							// Store this to DB 

							JobEventsTracker.Instance.StoreUnFiredEventsAsync (listOfEvents);

							// The log records that the network was down and whether coordinates
							// were found; the events are stored either way.
							var timedifference = "Internet not available" + "::" + "location Coordinates Found = " + locationCoordinatesFound;
							Common.Instance.WriteDriverActionLog (_strModuleName, "UpdateDriverLocation", timedifference,
							    "lat = " + LatitudeDefaultValue + " :: " + "Longitude = " + LongitudeDefaultValue, false);
						}
					}
				}

			} catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
		}

		/// <summary>
		/// Changes only _beconTime, so the new value applies to a timer created after this call,
		/// not one already running.
		/// </summary>
		private void UpdateBeaconTime ()
		{
			try {
				if (_jobViewModel.Settings!=null && _jobViewModel.Settings.EnrouteToPickupBeaconTime>0) {
					_beconTime = _jobViewModel.Settings.EnrouteToPickupBeaconTime;
				}

			} catch (Exception) {

			}
		}

		/// <summary>
		/// Returns EnrouteToPickupBeaconEnabled for every event name, as the argument is not read;
		/// with no settings, or if reading them throws, beacons stay enabled.
		/// </summary>
		private bool UpdateIsBeaconFlag (string _eventName)
		{
			try {
				if (_jobViewModel.Settings!=null) {
					return _jobViewModel.Settings.EnrouteToPickupBeaconEnabled;
				}
			} catch (Exception) {
				return true;
			}

			return true;
		}

		/// <summary>
		/// Builds the batch sent to the server from undelivered orders that carry one of the six
		/// beacon event names. Before each event is built, a geofence check may switch the order
		/// between its enroute and arrived names, so the event carries the rewritten name. An error
		/// is mailed and whatever was collected so far is returned.
		/// </summary>
		private List<JobEvent> CreateEventCollection (string Latitude, string Longitude, Location driverLocation)
		{
			List<JobEvent> jobEventList = new List<JobEvent> ();

			try {
				if (_jobViewModel != null) {
					if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0) {
						int driverID = App.CurrentDriver == null ? -1 : App.CurrentDriver.Driverid;

						int i = 0;
						foreach (Orders item in _jobViewModel.ListOfOrders.Where (x => x.Status != "delivered"))
						{
							if (IsValidEvent(item.OrderStatusEventName) && UpdateIsBeaconFlag(item.OrderStatusEventName))
							{

								#region Set Default Geo fancing distance

							// Pickup and return geofences use
							// MaxDistanceToleranceForArrivedAtStore metres when positive, else
							// 100; the drop-off check takes its radius from app settings instead.
							double geoFancingDistance = 100;
							if (item.OrderStatusEventName.Equals("enroute_to_delivery") || item.OrderStatusEventName.Equals("geofence_customer_dropoff"))
							{
								SetDriverGeofenceDropoffEventTocurrentOrder(item, driverLocation);
							}
							else if (item.OrderStatusEventName.Equals("enroute_to_pickup") || item.OrderStatusEventName.Equals("geofence_atpickup"))
							{
								if (_jobViewModel.Settings?.MaxDistanceToleranceForArrivedAtStore > 0)
								{
									geoFancingDistance = _jobViewModel.Settings.MaxDistanceToleranceForArrivedAtStore;
								}
								Set_PickupGeofence_Event(item, driverLocation, geoFancingDistance);

							}
							else if (item.OrderStatusEventName.Equals("return_enroute_to_store") || item.OrderStatusEventName.Equals("geofence_atReturn"))
							{
								if (_jobViewModel.Settings?.MaxDistanceToleranceForArrivedAtStore > 0)
								{
									geoFancingDistance = _jobViewModel.Settings.MaxDistanceToleranceForArrivedAtStore;
								}
								Set_ReturnGeofence_Event(item, driverLocation, geoFancingDistance);
							}
							#endregion

							// Enroute-to-pickup after arrival at the store, and return-enroute
							// after the return at the store, are left out of the batch.
							if (!SkipUnWantedEvent(item.OrderStatusEventName,_jobViewModel))
							{
								var tempDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat(DateTime.UtcNow);

									JobEvent jobEvent = new JobEvent ();
									jobEvent.EventName = item.OrderStatusEventName;
									jobEvent.JobId = item.JobID;
									jobEvent.DriverId = driverID;
									jobEvent.OrderId = item.OrderID;
									jobEvent.EventDatetime = tempDateTime;
									jobEvent.Latitude = Latitude;
									jobEvent.Longitude = Longitude;
									if (item.OrderStatusEventName.Equals("return_enroute_to_store") && !string.IsNullOrEmpty (_jobViewModel.ReturnReason)) {
										jobEvent.ExceptionalEvent = _jobViewModel.ReturnReason;
									} else {
										jobEvent.ExceptionalEvent = string.Empty;
									}
									// Timestamps have millisecond precision, so this removes
									// duplicates only when they share time, event name and order.
									if (!jobEventList.Any(req => req.EventDatetime.Equals(jobEvent.EventDatetime) && req.EventName.Equals(jobEvent.EventName) && object.Equals(req.OrderId, jobEvent.OrderId)))
									{
										jobEventList.Add(jobEvent);
									}
                                    // When not a duplicate, the event is already in the list; as
                                    // it is a reference, these address fields still reach the
                                    // listed object.
                                    if (item != null)
                                    {
                                        jobEvent.PickupAddress = item.PickupAddress;
                                        jobEvent.DropoffAddress = item.DropoffAddress;
                                        jobEvent.PartnerCode = Convert.ToString (item.MerchantId);

                                    }
							}
							++i;
							}
						}

					}
				}
			}

			catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
			return jobEventList;
		}

		/// <summary>
		/// Builds the same events as CreateEventCollection but without the geofence rewrite, the
		/// skip rules or duplicate removal; UpdateLocation stores this list when sending is not
		/// possible.
		/// </summary>
		private List<JobEvent> CreateEventList (string Latitude, string Longitude, Location currentPosition)
		{
			List<JobEvent> jobEventList = new List<JobEvent> ();
			try {
				if (_jobViewModel != null) {
					if (_jobViewModel.ListOfOrders != null && _jobViewModel.ListOfOrders.Count > 0) {
						int driverID = App.CurrentDriver == null ? -1 : App.CurrentDriver.Driverid;

						int i = 0;
						foreach (var item in _jobViewModel.ListOfOrders.Where (x => x.Status != "delivered")) {
							if (IsValidEvent (item.OrderStatusEventName) && UpdateIsBeaconFlag (item.OrderStatusEventName)) {
								var tempDateTime = Common.Instance.ConvertUtcWithMillisecondTImeZoneFormat (DateTime.UtcNow);
								JobEvent jobEvent = new JobEvent ();
								jobEvent.EventName = item.OrderStatusEventName;
								jobEvent.JobId = item.JobID;
								jobEvent.DriverId = driverID;
								jobEvent.OrderId = item.OrderID;
								jobEvent.EventDatetime = tempDateTime;
								jobEvent.Latitude = Latitude;
								jobEvent.Longitude = Longitude;
								jobEvent.ExceptionalEvent = _jobViewModel.ReturnReason;
								if (item.OrderStatusEventName.Equals ("return_enroute_to_store") && !string.IsNullOrEmpty (_jobViewModel.ReturnReason)) {
									jobEvent.ExceptionalEvent = _jobViewModel.ReturnReason;
								} else {
									jobEvent.ExceptionalEvent = string.Empty;
								}
								jobEventList.Add (jobEvent);
								++i;
							}
						}

					}
				}
			}

			catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
			return jobEventList;
		}

		/// <summary>
		/// Accepts only the six enroute and geofence names; null, empty or any other name, such as
		/// the one cleared for a delivered order, gives false.
		/// </summary>
		private bool IsValidEvent (string eventName)
		{
			try {
				if (string.IsNullOrEmpty (eventName)) {
					return false;
				} else if (eventName.Equals ("enroute_to_pickup") ||
				           eventName.Equals ("geofence_atpickup") ||
				           eventName.Equals ("enroute_to_delivery") ||
				           eventName.Equals ("return_enroute_to_store") ||
				           eventName.Equals ("geofence_customer_dropoff") ||
				           eventName.Equals ("geofence_atReturn")) {
					return true;
				}
			} catch (Exception) {

			}
			return false;
		}

		/// <summary>
		/// Copies one reply item into a view model; an order or job counts as cancelled only when
		/// its status is exactly "cancelled". Empty fields keep their defaults, and on an exception
		/// the partly filled object is still returned.
		/// </summary>
		private OnGoingOrderViewModel GetDataFromEventResponse (JobEventResponseViewModel item)
		{
			var tempData = new OnGoingOrderViewModel ();

			try {
				tempData.OrderId = item.OrderId;
				tempData.JobId = item.JobId;
				tempData.DriverId = item.DriverId;
				tempData.IsOrderCancel = !string.IsNullOrEmpty (item.OrderStatus) && item.OrderStatus.Equals ("cancelled");
				tempData.IsJobCancel = !string.IsNullOrEmpty (item.JobStatus) && item.JobStatus.Equals ("cancelled");

				if (!string.IsNullOrEmpty (item.Latitude)) {
					tempData.Latitude = item.Latitude;
				}
				if (!string.IsNullOrEmpty (item.Longitude)) {
					tempData.Longitude = item.Longitude;
				}
				if (!string.IsNullOrEmpty (item.Distance)) {
					tempData.Distance = Common.Instance.ConvertMeterToMiles (item.Distance);
				}
				if (!string.IsNullOrEmpty (item.Duration)) {
					tempData.Duration = item.Duration;
				}

			} catch (Exception e) {

			}
			return tempData;
		}

		/// <summary>
		/// Chooses between geofence_customer_dropoff and enroute_to_delivery by distance to the
		/// delivery point. A position of exactly 0,0 leaves the name unchanged; a null position
		/// passes that check, fails the geofence test and gives enroute_to_delivery.
		/// </summary>
		private void SetDriverGeofenceDropoffEventTocurrentOrder (Orders orders, Location position)
		{
			try {
				if ((position != null && position.Latitude == 0) && (position != null && position.Longitude == 0)) {
					return;
				}

				if (IsDriverInTheGeofence (orders, position)) {
					if (string.IsNullOrEmpty (orders.OrderStatusEventName) || !orders.OrderStatusEventName.Equals ("geofence_customer_dropoff")) {
						orders.OrderStatusEventName = "geofence_customer_dropoff";
					}
				} else if (string.IsNullOrEmpty (orders.OrderStatusEventName) || !orders.OrderStatusEventName.Equals ("enroute_to_delivery")) {
					orders.OrderStatusEventName = "enroute_to_delivery";
				}
			} catch (Exception exp) {
				Common.Instance.SendExceptionMail (_strModuleName, exp);
			}
		}

		/// <summary>
		/// The radius is GeoFenceAreaRadius from app settings, or 100 when none are loaded. The
		/// distance is rounded to two places in metres, e.g. 0.05 miles gives 80.47, inside a
		/// radius of 100; a distance equal to the radius counts as outside.
		/// </summary>
		private bool IsDriverInTheGeofence (Orders orders, Location position)
		{
			bool isInside = false;
			try {
				double geoFancingDistance = App.AppConfigSetting == null ? 100 : App.AppConfigSetting.GeoFenceAreaRadius;
				if (orders != null && position != null &&
					Math.Round(GeoEssentials.Instance.CalculateDistanceInMiles(position.Latitude, position.Longitude, orders.DeliveryLatitude, orders.DeliveryLongitude) * 1609.34, 2) < geoFancingDistance) { //1609.34 to convert miles into meter, 
					isInside = true;
				}

			} catch (Exception exp) {
				Common.Instance.SendExceptionMail (_strModuleName, exp);
			}

			return isInside;
		}

		/// <summary>
		/// Switches between geofence_atpickup and enroute_to_pickup by distance to the pickup
		/// point; a null position or a latitude of 0 leaves the name unchanged.
		/// </summary>
		private void Set_PickupGeofence_Event (Orders orders, Location position, double geoFancingDistance)
		{
			try {
				if (position == null || position.Latitude == 0) {
					return;
				}

				if (IsDriverAtStore_Geofence (orders, position, geoFancingDistance)) {
					if (!orders.OrderStatusEventName.Equals ("geofence_atpickup")) {
						orders.OrderStatusEventName = "geofence_atpickup";
					}
				} else if (!orders.OrderStatusEventName.Equals ("enroute_to_pickup")) {
					orders.OrderStatusEventName = "enroute_to_pickup";
				}

			} catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
		}

		/// <summary>
		/// Same rule for returns, measured to the order's pickup coordinates: geofence_atReturn
		/// inside the radius, return_enroute_to_store outside.
		/// </summary>
		private void Set_ReturnGeofence_Event (Orders orders, Location position, double geoFancingDistance)
		{
			try {
				if (position == null || position.Latitude == 0) {
					return;
				}

				if (IsDriverAtStore_Geofence (orders, position, geoFancingDistance)) {
					if (!orders.OrderStatusEventName.Equals ("geofence_atReturn")) {
						orders.OrderStatusEventName = "geofence_atReturn";
					
			}
				} else if (!orders.OrderStatusEventName.Equals ("return_enroute_to_store")) {
					orders.OrderStatusEventName = "return_enroute_to_store";
				}

			} catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
		}

		/// <summary>
		/// Same test as IsDriverInTheGeofence, but against the pickup coordinates and the caller's
		/// radius; only a distance strictly below the radius is inside.
		/// </summary>
		private bool IsDriverAtStore_Geofence (Orders orders, Location position, double geoFancingDistance)
		{
			bool isInside = false;
			try {
				if (orders != null && position != null &&
					Math.Round(GeoEssentials.Instance.CalculateDistanceInMiles(position.Latitude, position.Longitude, orders.PickupLatitude, orders.PickupLongitude) * 1609.34, 2) < geoFancingDistance) { //1609.34 to convert miles into meter, 
					isInside = true;
				}


			} catch (Exception exp) {
				Common.Instance.SendExceptionMail (_strModuleName, exp);
			}

			return isInside;
		}

		/// <summary>
		/// True drops the event once the job records that the driver has already arrived at the
		/// store, or returned to it.
		/// </summary>
		private bool SkipUnWantedEvent(string eventName , JobViewModel jvm)
		{
			if (eventName.Equals ("enroute_to_pickup") && jvm.IsArrivedAtStore) {
				return true;
			} else if (eventName.Equals ("return_enroute_to_store") && jvm.IsReturnAtStore) {
				return true;

			}
			return false;
		}

		/// <summary>
		/// Stores an ETA row for each reply item that has a duration, an event name, a positive
		/// DurationValue and one of the listed delivery or return names. Expected arrival is now
		/// plus DurationValue seconds, e.g. 600 gives ten minutes from now. Each insert waits on
		/// .Result, blocking the tick's thread until the database finishes.
		/// </summary>
		private void SaveJouenryEta (List<JobEventResponseViewModel> list)
		{
			try {
				if (list == null) {
					return;
				}
				int i = 1;

				foreach (JobEventResponseViewModel item in list.Where(a => !string.IsNullOrEmpty(a.Duration) && !string.IsNullOrEmpty(a.EventName) && a.DurationValue > 0)) {
					if (item != null && item.DurationValue > 0) {
						if (item.EventName.Equals ("enroute_to_delivery") || item.EventName.Equals ("at_dropoff") ||
							item.EventName.Equals ("delaynotification") || item.EventName.Equals ("geofence_customer_dropoff") ||
							item.EventName.Equals ("return_enroute_to_store") || item.EventName.Equals ("return_started") ||
							item.EventName.Equals ("return_delivered") || item.EventName.Equals ("delivered")) {
							JourneyEtaDetails journeyEtaData = new JourneyEtaDetails () {
								JourneyEtaId = 1,
								DriverId = item.DriverId,
								Duration = item.Duration,
								EventName = item.EventName,
								JobId = item.JobId,
								JobStatus = item.JobStatus,
								OrderId = item.OrderId,
								OrderStatus = item.OrderStatus,
								EtaCatchDatetime = DateTime.Now,
								Latitude = item.Latitude,
								Longitude = item.Longitude,
								JourneyDistance = item.Distance,
								DurationValue = item.DurationValue
							};
							journeyEtaData.AtcustomDoorExpectedTime = DateTime.Now.AddSeconds (item.DurationValue);
							var canSave = App.Database.JourneyEtaDetails.InsertAsync (journeyEtaData).Result;
						}
						++i;
					}
				
				}

			} catch (Exception ex) {
				Common.Instance.SendExceptionMail (_strModuleName, ex);
			}
		}
		#endregion
	}

}
