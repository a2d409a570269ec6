using Quavozo.Uploader.Core;
using Quavozo.Uploader.Plugins.IntradayMarketData;

namespace TimeSeriesUploader
{
    /// <summary>
    /// Holds the process-wide plugin registry and scheduler. Both stay null until Initialize runs.
    /// </summary>
    static class Globals
    {
        public static PluginRegistry PluginRegistry { get; private set; }
        public static Scheduler Scheduler { get; private set; }

        public static void Initialize()
        {
            PluginRegistry = new PluginRegistry { new Plugin() };
            // The scheduler is built from the registry, so the registry must be created first.
            Scheduler = new Scheduler(PluginRegistry);
        }

        public static void Cleanup()
        {
            Scheduler.Dispose();
        }
    }
}
