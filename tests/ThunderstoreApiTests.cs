namespace WhatGotChanged.Tests
{
    using BepInEx.Logging;
    using Source;
    using System.IO;
    using System.Linq;
    using Xunit;

    public class ThunderstoreApiTests
    {
        [Fact]
        public void FetchesThePackageListAndDecompiledSources()
        {
            TestGame.NewFolder();
            var log = new ManualLogSource("Test");

            var chests = ThunderstoreApi.FetchPackageList(log).Single(p => p.Name == "BetterChests");

            Assert.Equal("DemoTeam", chests.Owner);
            Assert.Equal(new[] { "1.10.0", "1.9.0" }, chests.Versions.Select(v => v.VersionNumber));
            Assert.Equal(File.ReadAllText(TestGame.Data("DemoTeam/BetterChests/1.10.0.cs")),
                ThunderstoreApi.FetchDecompiledSource("DemoTeam", "BetterChests", "1.10.0", log));
            // NoSource 1.1.0 has no source to give, so the fetch yields null rather than text.
            Assert.Null(ThunderstoreApi.FetchDecompiledSource("DemoTeam", "NoSource", "1.1.0", log));
        }
    }
}
