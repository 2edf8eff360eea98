namespace WhatGotChanged.Tests
{
    using BepInEx;
    using System;
    using System.IO;
    using Xunit;

    public class ScannerTests
    {
        /// <summary>
        /// Writes the plugin's cfg before constructing it, so its Bind calls read these filters;
        /// lower-case "detailed" passes because the config stub parses enums ignoring case.
        /// </summary>
        private static string Run(string trackTeams, string trackMods)
        {
            File.WriteAllText(Path.Combine(Paths.ConfigPath, "MibeTor.WhatGotChanged.cfg"),
                "[Filters]\nTrackTeams = " + trackTeams + "\nTrackMods = " + trackMods + "\n[Output]\nDetailLevel = detailed\n");
            return TestGame.Console(() => new WhatGotChangedPlugin().Awake());
        }

        [Fact]
        public void WritesAChangelogPerInstalledModOnce()
        {
            TestGame.NewFolder();
            TestGame.Install("DemoTeam.BetterChests", "BetterChests", "1.9.0");
            // QuickStack has no registered plugin, only a cfg, yet still gets a changelog for
            // 1.0.1.
            TestGame.InstallCfg("QuickStack.cfg");
            var chests = Path.Combine(Paths.ConfigPath, "WhatGotChanged", "BetterChests-1.10.0.md");
            var quickStack = Path.Combine(Paths.ConfigPath, "WhatGotChanged", "QuickStack-1.0.1.md");

            Run("", "BetterChests,QuickStack");

            Assert.Contains("- + `method: Sort(string)`", File.ReadAllText(chests));
            Assert.Contains("- ~ `method: Stack()`", File.ReadAllText(quickStack));
            File.WriteAllText(chests, "kept");
            File.WriteAllText(quickStack, "kept");

            // Both files were overwritten with "kept", so finding it again shows this run skipped
            // them rather than rewriting.
            var log = Run("", "BetterChests,QuickStack");

            Assert.Contains("BetterChests v1.10.0 — changelog already exists, skipping", log);
            Assert.Equal("kept", File.ReadAllText(chests));
            Assert.Equal("kept", File.ReadAllText(quickStack));
        }

        [Theory]
        [InlineData("", "", true, "No mods configured — edit config to add TrackTeams or TrackMods")]
        [InlineData("DemoTeam", "", false, "Could not fetch Thunderstore data — are you offline?")]
        [InlineData("", "BetterChests", true, "No installed mods matched configured filters")]
        [InlineData("", "SoloMod", true, "SoloMod — only 1 version, nothing to compare")]
        [InlineData("", "NoSource", true, "Decompiled source not available for v1.1.0, skipping")]
        public void EndsWithItsLogLineAndNoChangelog(string trackTeams, string trackMods, bool serverUp, string expected)
        {
            TestGame.NewFolder();
            TestGame.Install("DemoTeam.SoloMod", "SoloMod", "1.0.0");
            TestGame.Install("DemoTeam.NoSource", "NoSource", "1.0.0");
            // NewFolder sets THUNDERSTORE_URL again in every test, so this unreachable address
            // lasts only for this case; nothing is started on the port it picked.
            if (!serverUp)
                Environment.SetEnvironmentVariable("THUNDERSTORE_URL", "http://127.0.0.1:" + TestGame.FreePort());

            Assert.Contains(expected, Run(trackTeams, trackMods));
            Assert.Empty(Directory.GetFiles(Paths.ConfigPath, "*.md", SearchOption.AllDirectories));
        }
    }
}
