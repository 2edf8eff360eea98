// Stands in for BepInEx: the chainloader's registry of loaded plugins. Whoever loads the plugins
// fills it.
namespace BepInEx.Bootstrap
{
    using System.Collections.Generic;

    public static class Chainloader
    {
        /// <summary>Loaded plugins keyed by GUID.</summary>
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
    }
}
