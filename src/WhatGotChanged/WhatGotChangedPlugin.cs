/*
 * Entry point of the BepInEx plugin. On Awake it binds the filter and output settings, switches
 * the process to TLS 1.2 and runs one full scan synchronously, so plugin loading waits for the
 * network requests. An exception escaping the scan is logged with its stack trace rather than
 * propagating out of Awake.
 */
namespace WhatGotChanged
{
    using BepInEx;
    using BepInEx.Configuration;
    using Source;
    using System;
    using System.Net;
    
    [BepInPlugin(ModGUID, ModName, ModVersion)]
    public class WhatGotChangedPlugin : BaseUnityPlugin
    {
        internal const string ModName = "WhatGotChanged";
        internal const string ModGUID = "MibeTor.WhatGotChanged";
        internal const string ModVersion = "1.0.0";
        
        public void Awake()
        {
            try
            {
                // -------------------- BIND CONFIGURATION --------------------

                var trackTeamsConfig = Config.Bind("Filters", "TrackTeams", "",
                    "Filter by Thunderstore team/owner names (comma-separated). Tracks ALL mods published by these teams.");

                var trackModsConfig = Config.Bind("Filters", "TrackMods", "",
                    "Filter by specific Thunderstore mod names (comma-separated). Use the exact name as it appears on Thunderstore.");

                // BepInEx stores the enum by its member name, so the config file holds a value
                // such as Simple.
                var detailLevelConfig = Config.Bind("Output", "DetailLevel", ChangelogWriter.DetailLevel.Simple,
                    "Detail level for changelogs.\nsimple   — counts per class (e.g. \"3 methods changed, 1 added\")\ndetailed — lists every change by name\nfull     — actual C# code diffs");

                // Enable TLS 1.2 for Thunderstore API requests
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                // Settings are read once here and passed by value, and SecurityProtocol is
                // process-wide, so it has to be set before Run issues requests.
                Scanner.Run(Logger, trackTeamsConfig.Value, trackModsConfig.Value,
                    detailLevelConfig.Value);
            }
            catch (Exception ex)
            {
                Logger.LogError("Fatal error: " + ex.Message);
                Logger.LogError(ex.StackTrace);
            }
        }
    }
}
