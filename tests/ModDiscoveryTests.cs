/*
 * Checks that GatherCandidates pairs Thunderstore packages with what is installed, keyed
 * "Owner/Name" to the installed version: by plugin GUID, by a config file's name alone, and by a
 * GUID that merely contains the package name.
 */
namespace WhatGotChanged.Tests
{
    using BepInEx.Logging;
    using Source;
    using System.Collections.Generic;
    using System.Linq;
    using Xunit;

    public class ModDiscoveryTests
    {
        [Fact]
        public void FindsModsByGuidByCfgFileAndByLooseChainloaderMatch()
        {
            TestGame.NewFolder();
            TestGame.Install("DemoTeam.BetterChests", "Chests", "1.9.0");
            TestGame.InstallCfg("quickstack.cfg");
            TestGame.Install("com.someone.solomod.core", "Solo", "0.9.0");
            TestGame.Install("demoteam.solomod.extra", "Extra", "1.0.0");
            var packages = new[] { "DemoTeam/BetterChests", "OtherTeam/QuickStack", "DemoTeam/SoloMod", "DemoTeam/NoSource" }
                .Select(p => new ThunderstoreApi.PackageInfo { Owner = p.Split('/')[0], Name = p.Split('/')[1] }).ToList();

            // The mod filter " QuickStack ," still matches; QuickStack has only a cfg, so its
            // version is "unknown", SoloMod takes 1.0.0 from demoteam.solomod.extra, and
            // uninstalled NoSource is left out.
            var candidates = ModDiscovery.GatherCandidates(new ManualLogSource("Test"), "demoteam", " QuickStack ,", packages);

            Assert.Equal(new Dictionary<string, string>
            {
                { "DemoTeam/BetterChests", "1.9.0" },
                { "OtherTeam/QuickStack", "unknown" },
                { "DemoTeam/SoloMod", "1.0.0" },
            }, candidates);
        }
    }
}
