// Stand-in for Xam.Plugin.Version: the app's version name.
using Xamarin.Essentials;

namespace Version.Plugin
{
    public interface IVersion
    {
        string Version { get; }
    }

    public static class CrossVersion
    {
        public static IVersion Current { get; } = new VersionImplementation();

        class VersionImplementation : IVersion
        {
            public string Version => VersionTracking.CurrentVersion;
        }
    }
}
