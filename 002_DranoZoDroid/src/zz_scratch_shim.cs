namespace Xamarin.Essentials { public static class DeviceDisplay { public static object MainDisplayInfo => null; } }
