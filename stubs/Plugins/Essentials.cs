// Stand-in for Xamarin.Essentials: device info, permissions, vibration and version tracking.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class DeviceInfo
    {
        // A maker other than Honeywell or Chainway: the phone has a camera for scanning.
        public static string Manufacturer => "Generic";
    }

    public enum PermissionStatus { Granted }

    public static class Permissions
    {
        public abstract class BasePermission { }
        public class Camera : BasePermission { }
        public class StorageWrite : BasePermission { }

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() => Task.FromResult(PermissionStatus.Granted);
    }

    public static class Vibration
    {
        public static void Vibrate(TimeSpan duration) { }
    }

    public static class VersionTracking
    {
        // The app's version name and build (Android versionName / versionCode); the one place the app's version is set.
        public static string CurrentVersion => "1.0";
        public static string CurrentBuild => "1";
    }
}
