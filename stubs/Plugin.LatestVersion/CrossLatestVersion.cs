// Stand-in for the app-store version check; no store exists here, so it compares two versions a caller sets.
using System;
using System.Threading.Tasks;

namespace Plugin.LatestVersion
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }

    public static class CrossLatestVersion
    {
        public static ILatestVersion Current { get; } = new LatestVersionStandIn();
    }

    // What CrossLatestVersion.Current is; tests cast Current to it to set the versions.
    public class LatestVersionStandIn : ILatestVersion
    {
        // Only tests set InstalledVersion and StoreVersion; the app and the launcher never do.
        public string InstalledVersion { get; set; } = "1.0";
        public string StoreVersion { get; set; } = "1.0";

        // How many times the store page was asked to open; only tests read it.
        public int OpenAppInStoreCount { get; private set; }

        public Task<bool> IsUsingLatestVersion()
        {
            return Task.FromResult(Version.Parse(InstalledVersion) >= Version.Parse(StoreVersion));
        }

        public Task OpenAppInStore()
        {
            OpenAppInStoreCount++;
            return Task.CompletedTask;
        }
    }
}
