// Plays BepInEx's part, the chainloader's, outside the game: run in the game folder, it loads the
// plugins under BepInEx/plugins, registers them and wakes each one.
namespace Example
{
    using BepInEx;
    using BepInEx.Bootstrap;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

    public static class Program
    {
        public static void Main()
        {
            var pluginTypes = new List<Type>();
            foreach (var file in Directory.GetFiles(Path.Combine("BepInEx", "plugins"), "*.dll"))
            {
                foreach (var type in Assembly.LoadFrom(file).GetTypes())
                {
                    var metadata = type.GetCustomAttribute<BepInPlugin>();
                    if (metadata == null) continue;
                    Chainloader.PluginInfos[metadata.GUID] = new PluginInfo { Metadata = metadata };
                    pluginTypes.Add(type);
                }
            }

            foreach (var type in pluginTypes)
            {
                var plugin = Activator.CreateInstance(type);
                type.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(plugin, null);
            }
        }
    }
}
