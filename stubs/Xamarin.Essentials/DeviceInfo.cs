// Stand-in for Xamarin.Essentials' DeviceInfo, DevicePlatform, AppInfo and DeviceDisplay: the platform is the one Xamarin.Forms
// runs on (Device.RuntimePlatform), the device is this machine, the app's package version is the one the Android host's package
// manager gives, and the screen is the one the Android host gives Forms.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;

        DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public static DevicePlatform Create(string platform) => new DevicePlatform(platform);

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name == null ? 0 : _name.GetHashCode();
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
        public override string ToString() => _name ?? string.Empty;
    }

    public static class DeviceInfo
    {
        public static string Model => Environment.MachineName;

        public static string VersionString => Environment.OSVersion.Version.ToString();

        public static DevicePlatform Platform
        {
            get
            {
                try
                {
                    return DevicePlatform.Create(Device.RuntimePlatform);
                }
                catch (InvalidOperationException)
                {
                    return DevicePlatform.Unknown;
                }
            }
        }
    }

    public static class AppInfo
    {
        /// <summary>The package's version name: the Android half (Platform.Init) gives it.</summary>
        public static string VersionString { get; set; }

        /// <summary>The package's version code: the Android half (Platform.Init) gives it.</summary>
        public static string BuildString { get; set; }
    }
}

namespace Xamarin.Essentials
{
    /// <summary>The phone's screen, as the Android host's display gives it (through Forms' device info); none before Forms starts.</summary>
    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo
        {
            get
            {
                try
                {
                    return new DisplayInfo(Device.Info.PixelScreenSize.Width, Device.Info.PixelScreenSize.Height, Device.Info.ScalingFactor);
                }
                catch (InvalidOperationException)
                {
                    return default(DisplayInfo);
                }
            }
        }
    }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, double density)
        {
            Width = width;
            Height = height;
            Density = density;
        }

        /// <summary>Width and height in pixels; Density is pixels per device-independent unit.</summary>
        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }
}
