// Stand-in for Plugin.VersionTracking. Not the real library: the current version is the running app assembly's version.
using System.Reflection;

namespace Plugin.VersionTracking
{
    public interface IVersionTracking
    {
        string CurrentVersion { get; }
    }

    public static class CrossVersionTracking
    {
        public static IVersionTracking Current { get; } = new Tracking();

        class Tracking : IVersionTracking
        {
            public string CurrentVersion => Assembly.GetEntryAssembly()?.GetName().Version?.ToString(3);
        }
    }
}
