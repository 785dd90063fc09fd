/*
 * Gets the device's location, checks and requests location permission, geocodes addresses and
 * computes distances between coordinates, through one lazily created shared instance. The location
 * methods write each successful fix into App.UserCurrentLocation and then return that shared
 * field. So a failed, refused or cancelled lookup hands callers whatever location was stored
 * before. Permission handling uses two libraries: some methods go through Plugin.Permissions,
 * others through Xamarin.Essentials with a per-platform choice of when-in-use on Android and
 * always on iOS. Most methods catch their own exceptions, report unexpected ones through
 * Common.Instance.SendExceptionMail and return a default.
 */
using Plugin.Permissions;
using DranoZo.Resx;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace DranoZo.Helper.Geolocalisation
{
  public class GeoEssentials
  {
    #region Property Fields
    /// <summary>
    /// Lock object that guards only the first creation of the shared instance in Instance.
    /// </summary>
    static object syncRoot = new Object();
    private const string _strModuleName = "GeoEssentials";
    /// <summary>
    /// Filled once by the constructor with an entry holding the app version and build number.
    /// </summary>
    private System.Collections.Generic.Dictionary<string, string> errorProperties = new System.Collections.Generic.Dictionary<string, string>();

    private static GeoEssentials instance;
    #endregion
    #region Properties
    /// <summary>
    /// Double-checked locking: the outer null test skips the lock once the instance exists, and the
    /// inner test stops two threads that both saw null from each creating one.
    /// </summary>
    public static GeoEssentials Instance
    {
      get
      {
        if(instance == null)
        {
          lock(syncRoot)
          {
            if(instance == null)
            {
              instance = new GeoEssentials();
            }
          }
        }
        return instance;
      }
    }

    #endregion

    #region Constructors
    /// <summary>
    /// Records the version and build number from App.ReleaseInfo; any exception there is ignored,
    /// so construction cannot fail on it.
    /// </summary>
    public GeoEssentials()
    {
      try
      {
        errorProperties.Add("EventBeconTimer :: App version ", (App.ReleaseInfo.Version + " || " + App.ReleaseInfo.BuildNumber.ToString()));
      }
      catch(Exception) { }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Uses Plugin.Permissions. With permission granted it asks for a medium-accuracy fix with a
    /// 3-second timeout. The return value is App.UserCurrentLocation, so a refused permission, a
    /// null fix or a caught exception all yield the location stored earlier, which may be null.
    /// </summary>
    public async Task<Location> GetDriverCurrentLocation(bool isForegroundSync = false)
    {
      try
      {
        // Check the permission status and request permission if Permission is not available.
        Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
        if(status != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
        {
          // first time will be false and consequent time it will be true
          if(await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Plugin.Permissions.Abstractions.Permission.Location))
          {
            if(isForegroundSync)
            {
              // The alert is awaited, so the permission request below appears only after the user
              // dismisses it; background callers skip it.
              await Application.Current.MainPage.DisplayAlert(AppResources.TitleNeedLocation, AppResources.AppNeedLocationMessage, AppResources.Ok);
            }
          }
          /// Request the location permission if it is not available
          status = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
        }
        // Tested again after the request, since the user may have refused.
        if(status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
        {
          /// https://docs.microsoft.com/en-us/xamarin/essentials/geolocation?tabs=android

          GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, new TimeSpan(0, 0, 3));
          Location loc = await Geolocation.GetLocationAsync(request);
          // A null fix leaves the previously stored location in place rather than clearing it.
          if(loc != null)
          {
            App.UserCurrentLocation = loc;
          }
        }
      }
      catch(FeatureNotSupportedException fnsEx)
      {
        // Handle not supported on device exception
      }
      catch(FeatureNotEnabledException fneEx)
      {
        // Handle not enabled on device exception
      }
      catch(PermissionException pEx)
      {
        // Handle permission exception
      }
      catch(TaskCanceledException ex)
      {
        /// 'Thread was being aborted.'
        /// Some exceoption which did not stop the execution and it shows black screen after resume application, which also restart the thread
        /// https://stackoverflow.com/questions/15614242/thread-exception-thread-was-being-aborted
      }
      catch(Exception ex)
      {
        // Only exceptions outside the four types caught above are reported; those four are dropped
        // without a trace.
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      // Reached on every path, including after any caught exception.
      return App.UserCurrentLocation;
    }

    /// <summary>
    /// Same flow as GetDriverCurrentLocation but through Xamarin.Essentials permissions and with no
    /// alert. On any platform other than Android or iOS, status stays Denied, no request is made
    /// and the stored location is returned unchanged.
    /// </summary>
    public async Task<Location> GetPlatformWise_DriverCurrentLocation(bool isForegroundSync = false)
    {
      try
      {
        // Check the permission status and request permission if Permission is not available.
        PermissionStatus status = PermissionStatus.Denied;
        // Android and iOS use different permission kinds; this switch and the request switch below
        // must stay in step, or the kind requested would differ from the kind checked.
        switch(Device.RuntimePlatform)
        {
          case Device.Android:
            status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            break;
          case Device.iOS:
            status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            break;
        }

        if(status != PermissionStatus.Granted)
        {
          /// Request the location permission if it is not available
          switch(Device.RuntimePlatform)
          {
            case Device.Android:
              status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
              break;
            case Device.iOS:
              //Permissions.RequestAsync is show dialog only once
              //us Permissions.CheckStatusAsync and if it is denied, please grand location from settings
              status = await Permissions.RequestAsync<Permissions.LocationAlways>();
              break;
          }
        }
        // Only a granted status leads to a location lookup; a refusal falls through to returning
        // the stored value.
        if(status == PermissionStatus.Granted)
        {
          // https://docs.microsoft.com/en-us/xamarin/essentials/geolocation?tabs=android
          // Android Q requires ACCESS_BACKGROUND_LOCATION ... check manifest file                
          GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, new TimeSpan(0, 0, 3));
          Location loc = await Geolocation.GetLocationAsync(request);
          if(loc != null)
          {
            App.UserCurrentLocation = loc;
          }
        }
      }
      catch(FeatureNotSupportedException fnsEx)
      {
        // Handle not supported on device exception
      }
      catch(FeatureNotEnabledException fneEx)
      {
        // Handle not enabled on device exception
      }
      catch(PermissionException pEx)
      {
        // Handle permission exception
      }
      catch(TaskCanceledException ex)
      {
        /// 'Thread was being aborted.'
        /// Some exceoption which did not stop the execution and it shows black screen after resume application, which also restart the thread
        /// https://stackoverflow.com/questions/15614242/thread-exception-thread-was-being-aborted
      }
      catch(Exception ex)
      {
        // Reports only exceptions other than the four location-specific types caught above.
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      // Returned on every path, so callers cannot tell a fresh fix from an older stored one.
      return App.UserCurrentLocation;
    }

    /// <summary>
    /// Fetches a fix without checking or requesting permission, so it depends on permission granted
    /// earlier. A missing permission ends in the silent PermissionException handler, and the stored
    /// location is returned.
    /// </summary>
    public async Task<Location> GetLocationForBeconEvent(bool isForegroundSync = false)
    {
      try
      {
        /// https://docs.microsoft.com/en-us/xamarin/essentials/geolocation?tabs=android
        GeolocationRequest request = new GeolocationRequest(GeolocationAccuracy.Medium, new TimeSpan(0, 0, 3));
        Location loc = await Geolocation.GetLocationAsync(request);
        if(loc != null)
        {            
          App.UserCurrentLocation = loc;
        }
      }
      catch(FeatureNotSupportedException fnsEx)
      {
        // Handle not supported on device exception
      }
      catch(FeatureNotEnabledException fneEx)
      {
        // Handle not enabled on device exception
      }
      catch(PermissionException pEx)
      {
        // Handle permission exception
      }
      catch(TaskCanceledException ex)
      {
        /// 'Thread was being aborted.'
        /// Some exceoption which did not stop the execution and it shows black screen after resume application, which also restart the thread
        /// https://stackoverflow.com/questions/15614242/thread-exception-thread-was-being-aborted
      }
      catch(Exception ex)
      {
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      // Returned on every path, like the other location methods.
      return App.UserCurrentLocation;
    }

    /// <summary>
    /// Forward-geocodes an address and keeps only the first match. Returns null when the address is
    /// null or empty, no network is reported, nothing is found or an exception is thrown. Unlike
    /// the methods above, it never writes App.UserCurrentLocation.
    /// </summary>
    public async Task<Location> GetLocationFromAddress(string address)
    {
      Location AddressLocation = null;
      try
      {        
        // Tested before geocoding, so an offline device skips the lookup entirely and gets null.
        bool isConnected = EssentialHelper.Instance.IsNetworkAvailable();
        if(!String.IsNullOrEmpty(address) && isConnected)
        {
          var locations = await Geocoding.GetLocationsAsync(address);
          
          // The null-conditional covers a null result collection; FirstOrDefault covers an empty
          // one.
          Location location = locations?.FirstOrDefault();
          if(location != null)
          {
            AddressLocation = location;
          }
        }
      }
      catch(Exception ex)
      {
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return AddressLocation;

    }

    /// <summary>
    /// if Plugin.Permissions.Abstractions.PermissionStatus.Granted, user given permission
    /// </summary>
    /// <returns></returns>
    public async Task<bool> GetLocationWhileUsingAppPermissionStatus()
    {
      // Only reads the Plugin.Permissions location status and never prompts the user; an exception
      // counts as not granted.
      bool result = false;
      try
      {
        Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
        if(status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
        {
          result = true;
        }
      }
      catch(Exception ex)
      {
        result = false;
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return result;
    }

    /// <summary>
    /// Checks the always-allow location permission through Plugin.Permissions without requesting
    /// it; false for any status but Granted or on an exception.
    /// </summary>
    public async Task<bool> GetAlwaysAllowLocationPermissionStatus()
    {
      bool result = false;
      try
      {
        Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationAlwaysPermission>();
        if(status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
        {
          result = true;
        }
      }
      catch(Exception ex)
      {
        result = false;
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return result;
    }

    /// <summary>
    /// if Xamarin.Essentials.PermissionStatus.Granted, user given permission
    /// </summary>
    /// <returns></returns>
    public async Task<bool> GetPlatformWise_LocationPermission()
    {
      // Checks and, if needed, requests permission using the same per-platform kinds as
      // GetPlatformWise_DriverCurrentLocation. On other platforms the initial Denied is kept and
      // the result is false.
      bool result = false;
      PermissionStatus status = PermissionStatus.Denied;
      try
      {
        switch(Device.RuntimePlatform)
        {
          case Device.Android:
            status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            break;
          case Device.iOS:
            status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            break;
        }

        if(status != PermissionStatus.Granted)
        {
          /// Request the location permission if it is not available
          switch(Device.RuntimePlatform)
          {
            case Device.Android:
              status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
              break;
            case Device.iOS:
              /// Permissions.RequestAsync is show dialog only once
              /// us Permissions.CheckStatusAsync and if it is denied, please grand location from settings
              status = await Permissions.RequestAsync<Permissions.LocationAlways>();
              break;
          }
        }
        if(status == PermissionStatus.Granted)
        {
          result = true;
        }
      }
      catch(Exception ex)
      {
        result = false;
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return result;
    }

    /// <summary>
    /// Check-only counterpart of GetPlatformWise_LocationPermission: same per-platform permission
    /// kinds, but it never prompts.
    /// </summary>
    public async Task<bool> GetLocationPermissionStatus_PlatformWise()
    {
      bool result = false;
      PermissionStatus status = PermissionStatus.Denied;
      try
      {
        switch(Device.RuntimePlatform)
        {
          case Device.Android:
            status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            break;
          case Device.iOS:
            status = await Permissions.CheckStatusAsync<Permissions.LocationAlways>();
            break;
        }
        if(status == PermissionStatus.Granted)
        {
          result = true;
        }
      }
      catch(Exception ex)
      {
        result = false;
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return result;
    }

    /// <summary>
    /// Plugin.Permissions check that requests once if needed, with no rationale alert. True only if
    /// the status is, or becomes, Granted.
    /// </summary>
    public async Task<bool> CheckLocationPermission()
    {
      bool returnValue = false;
      try
      {
        // Check the permission status and request permission if Permission is not available.
        Plugin.Permissions.Abstractions.PermissionStatus currentStatus = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationPermission>();
        if(currentStatus != Plugin.Permissions.Abstractions.PermissionStatus.Granted)
        {
          Plugin.Permissions.Abstractions.PermissionStatus newStatus = await CrossPermissions.Current.RequestPermissionAsync<LocationPermission>();
          returnValue = (newStatus == Plugin.Permissions.Abstractions.PermissionStatus.Granted) ? true : false;
        }
        else
        {
          returnValue = true;
        }
      }
      catch(Exception ex)
      {
        returnValue = false;
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return returnValue;
    }

    /// <summary>
    /// Performs the same always-allow check as GetAlwaysAllowLocationPermissionStatus, with the
    /// same false-on-exception rule.
    /// </summary>
    public async Task<bool> GetLocationPermissionStatus()
    {
      bool result = false;
      try
      {        
        Plugin.Permissions.Abstractions.PermissionStatus status = await CrossPermissions.Current.CheckPermissionStatusAsync<LocationAlwaysPermission>();
        if(status == Plugin.Permissions.Abstractions.PermissionStatus.Granted)
        {
          result = true;
        }
      }
      catch(Exception ex)
      {
        result = false;
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return result;
    }

    /// <summary>
    /// Great-circle distance by the spherical law of cosines. Whatever their names, _R and _LatRad
    /// hold Lat1 and Long1 in radians, and Long2_Rad and Lat2_Rad hold Lat2 and Long2. Returns 0 if
    /// anything throws.
    /// </summary>
    public Double CalculateDistanceInMiles(Double Lat1, Double Long1, Double Lat2, Double Long2)
    {
      // R is used as the length of a full great circle: the central angle's share of 2π scales it
      // before the result is converted by ConvertKilometersToMiles.
      Double R = 40000;
      Double Miles = 0;
      try
      {
        var _R = DegreesToRadians(Lat1);
        var _LatRad = DegreesToRadians(Long1);
        var Long2_Rad = DegreesToRadians(Lat2);
        var Lat2_Rad = DegreesToRadians(Long2);

        // Longitude gap folded into 0..π, so points 350° apart are treated as 10° apart.
        var delta = Math.Abs(_LatRad - Lat2_Rad);
        if(delta > Math.PI)
        {
          delta = (2 * Math.PI) - delta;
        }

        // The cosine term uses the latitudes directly and the folded longitude gap; the arc cosine
        // gives the central angle in radians.
        var dist2 = Math.Acos((Math.Sin(Long2_Rad) * Math.Sin(_R)) + (Math.Cos(Long2_Rad) * Math.Cos(_R) * Math.Cos(delta)));
        // Example: two equator points 90° apart give an angle of π/2, so 40000 × (π/2) / (2π) =
        // 10000. That converts to 6213.71192 and rounds to 6213.7119.
        Miles = (R * dist2) / (2 * Math.PI);
        Miles = ConvertKilometersToMiles(Miles);
        Miles = Math.Round(Miles, 4);
      }
      catch(Exception ex)
      {
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return Miles;
    }

    /// <summary>
    /// Builds two Xamarin.Essentials locations and lets the library compute the distance in miles.
    /// Unlike CalculateDistanceInMiles, the result is not rounded; 0 is returned on an exception.
    /// </summary>
    public double CalculateDistance(Double Lat1, Double Long1, Double Lat2, Double Long2)
    {
      double distance = 0;
      try
      {
        var location1 = new Location(Lat1, Long1);
        var location2 = new Location(Lat2, Long2);

        distance = Location.CalculateDistance(location1, location2, DistanceUnits.Miles);
      }
      catch(Exception ex)
      {
        Common.Instance.SendExceptionMail(_strModuleName, ex, "");
      }
      return distance;
    }

    /// <summary>
    /// Example: 180 gives π, and 90 gives π/2.
    /// </summary>
    double DegreesToRadians(double degrees)
    {
      return (degrees * Math.PI) / 180.0;
    }

    /// <summary>
    /// Example: 10 kilometres gives 6.21371192 miles.
    /// </summary>
    double ConvertKilometersToMiles(double kilometers)
    {
      return kilometers * 0.621371192;
    }
    #endregion    
  }
}
