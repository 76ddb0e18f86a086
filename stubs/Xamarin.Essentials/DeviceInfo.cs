// Stand-in for Xamarin.Essentials' DeviceInfo. The app runs on the phone stand-in: an Android phone
// that is no physical device. Name, maker, model and OS version are this machine's.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        /// <summary>
        /// Idiom, Platform and DeviceType are fixed here, whereas Xamarin.Essentials reads them
        /// from the running device. DeviceIdiom and DevicePlatform here offer only Phone and
        /// Android, unlike the library, which also has values such as Tablet and iOS.
        /// </summary>
        public static DeviceIdiom Idiom => DeviceIdiom.Phone;
        public static DevicePlatform Platform => DevicePlatform.Android;
        public static DeviceType DeviceType => DeviceType.Virtual;
        public static string Name => Environment.MachineName;
        public static string Manufacturer => ReadMachineFile("sys_vendor") ?? "Unknown";
        public static string Model => ReadMachineFile("product_name") ?? RuntimeInformation.OSDescription;
        public static string VersionString => Environment.OSVersion.Version.ToString();

        /// <summary>
        /// The machine's identity as its firmware gives it, where the system shows it.
        /// </summary>
        private static string ReadMachineFile(string name)
        {
            try
            {
                var value = File.ReadAllText(Path.Combine("/sys/class/dmi/id", name)).Trim();
                return value.Length > 0 ? value : null;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public enum DeviceType
    {
        Unknown,
        Physical,
        Virtual
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        private readonly string _name;

        private DeviceIdiom(string name)
        {
            _name = name;
        }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");

        public bool Equals(DeviceIdiom other) => _name == other._name;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        private readonly string _name;

        private DevicePlatform(string name)
        {
            _name = name;
        }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }
}
