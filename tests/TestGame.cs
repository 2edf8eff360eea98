using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WhatGotChanged.Tests
{
    using BepInEx;
    using BepInEx.Bootstrap;
    using System;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using Thunderstore;

    /// <summary>
    /// A new game folder as the current directory, and the Thunderstore stand-in serving the data
    /// folder, started once.
    /// </summary>
    internal static class TestGame
    {
        private static readonly Lazy<string> Server = new Lazy<string>(() => StandInServer.Start(Data(""), FreePort()));

        public static string Data(string relative) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", relative);

        /// <summary>
        /// Makes an empty game folder current, with no plugins loaded, and points ThunderstoreApi
        /// at the stand-in.
        /// </summary>
        public static void NewFolder()
        {
            var dir = Path.Combine(Path.GetTempPath(), "WhatGotChanged-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "BepInEx", "config"));
            Directory.SetCurrentDirectory(dir);
            Chainloader.PluginInfos.Clear();
            Environment.SetEnvironmentVariable("THUNDERSTORE_URL", Server.Value);
        }

        public static void Install(string guid, string name, string version)
        {
            Chainloader.PluginInfos[guid] = new PluginInfo { Metadata = new BepInPlugin(guid, name, version) };
        }

        public static void InstallCfg(string fileName)
        {
            File.WriteAllText(Path.Combine(Paths.ConfigPath, fileName), "");
        }

        /// <summary>
        /// Runs the action and returns what it wrote to the console.
        /// </summary>
        public static string Console(Action action)
        {
            var writer = new StringWriter();
            var console = System.Console.Out;
            System.Console.SetOut(writer);
            try { action(); }
            finally { System.Console.SetOut(console); }
            return writer.ToString();
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
