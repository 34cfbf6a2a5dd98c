// Stands in for Xamarin.Essentials Connectivity, MainThread, DeviceDisplay and DeviceInfo on the stand-in phone.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        /// <summary>
        /// The stand-in phone is online; the app's servers are the loopback ones it is set to.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get { return NetworkAccess.Internet; }
        }
    }

    public static class MainThread
    {
        /// <summary>
        /// There is no separate UI thread, so the action runs at once.
        /// </summary>
        public static Task InvokeOnMainThreadAsync(Action action)
        {
            try
            {
                action();
                return Task.CompletedTask;
            }
            catch (Exception ex)
            {
                return Task.FromException(ex);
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

        public double Width { get; }
        public double Height { get; }
        public double Density { get; }
    }

    public static class DeviceDisplay
    {
        /// <summary>
        /// Always the same 1080 by 2340 display at density 2.75, with no orientation or rotation;
        /// the real property reports the device's current display and changes as it turns.
        /// </summary>
        public static DisplayInfo MainDisplayInfo
        {
            get { return new DisplayInfo(1080, 2340, 2.75); }
        }
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string name;

        private DevicePlatform(string name)
        {
            this.name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other)
        {
            return string.Equals(name, other.name, StringComparison.Ordinal);
        }

        public override bool Equals(object obj)
        {
            return obj is DevicePlatform other && Equals(other);
        }

        public override int GetHashCode()
        {
            return name == null ? 0 : name.GetHashCode();
        }

        public override string ToString()
        {
            return name ?? string.Empty;
        }

        public static bool operator ==(DevicePlatform left, DevicePlatform right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DevicePlatform left, DevicePlatform right)
        {
            return !left.Equals(right);
        }
    }

    public enum DeviceType
    {
        Unknown = 0,
        Physical = 1,
        Virtual = 2
    }

    public static class DeviceInfo
    {
        public static DevicePlatform Platform
        {
            get { return DevicePlatform.Android; }
        }

        /// <summary>
        /// Always Physical, unlike the real property, which reports Virtual when the app runs on an
        /// emulator.
        /// </summary>
        public static DeviceType DeviceType
        {
            get { return DeviceType.Physical; }
        }

        /// <summary>
        /// Android 13, as Build.VERSION.SdkInt reports.
        /// </summary>
        public static string VersionString
        {
            get { return "13"; }
        }

        public static string Model
        {
            get { return "Stand-in"; }
        }

        public static string Manufacturer
        {
            get { return "Stand-in"; }
        }

        public static string Name
        {
            get { return "Stand-in"; }
        }
    }
}
