/*
 * Checks the markdown that ChangelogWriter writes for the BetterChests change from 1.9.0 to 1.10.0
 * at each detail level, in the table layout, and for an empty diff. Each test writes a temp file
 * and looks only for fragments in its text, so neither their order nor the rest of the output is
 * checked.
 */
namespace WhatGotChanged.Tests
{
    using Source;
    using System.IO;
    using Xunit;

    public class ChangelogWriterTests
    {
        /// <summary>
        /// Fixes the package name and the compared versions; callers choose the installed version,
        /// whether it counts as an update, and the detail level.
        /// </summary>
        private static string Write(SourceDiffer.DiffResult diff, string installedVersion, bool isUpdate,
            ChangelogWriter.DetailLevel level)
        {
            var file = Path.GetTempFileName();
            ChangelogWriter.WriteChangelog(file, "BetterChests", "1.9.0", "1.10.0", installedVersion, isUpdate, diff, level);
            return File.ReadAllText(file);
        }

        private static SourceDiffer.DiffResult BetterChestsDiff()
        {
            return SourceDiffer.Diff(File.ReadAllText(TestGame.Data("DemoTeam/BetterChests/1.9.0.cs")),
                File.ReadAllText(TestGame.Data("DemoTeam/BetterChests/1.10.0.cs")));
        }

        /// <summary>
        /// Simple sums a class into counts, Detailed lists members marked +, - or ~, and Full puts
        /// each line behind a two-character mark: "+ " added, "- " removed, two spaces unchanged,
        /// so the 8-space Resize line shows 10 spaces.
        /// </summary>
        [Theory]
        [InlineData(ChangelogWriter.DetailLevel.Simple,
            "- **ChestPlugin**: 1 method(s) added, 1 method(s) changed, 1 method(s) removed, 1 field(s) added, 1 property(s) added")]
        [InlineData(ChangelogWriter.DetailLevel.Detailed,
            "- + `method: Sort(string)`", "- - `method: OldSort()`", "- ~ `method: Resize(int)`")]
        [InlineData(ChangelogWriter.DetailLevel.Full,
            "**~ method: Resize(int)**\n```diff\n          public void Resize(int rows)", "+             Columns = rows * 2;",
            "**- method: OldSort()**\n```csharp\n-         public void OldSort()")]
        public void WritesTheChangesAtEachDetailLevel(ChangelogWriter.DetailLevel level, params string[] expected)
        {
            var diff = BetterChestsDiff();

            // Turns \r\n into \n so the multi-line Full fragments match whatever newline the
            // platform writes.
            var changelog = Write(diff, "1.9.0", true, level).Replace("\r\n", "\n");

            foreach (var fragment in expected)
                Assert.Contains(fragment, changelog);
        }

        [Fact]
        public void TableChangelogNamesEachChangeByItsKind()
        {
            var diff = BetterChestsDiff();
            var file = Path.GetTempFileName();

            ChangelogWriter.WriteTableChangelog(file, "BetterChests", "1.9.0", "1.10.0", "1.9.0", true, diff, ChangelogWriter.DetailLevel.Detailed);
            var detailed = File.ReadAllText(file);
            ChangelogWriter.WriteTableChangelog(file, "BetterChests", "1.9.0", "1.10.0", "1.9.0", true, diff, ChangelogWriter.DetailLevel.Full);
            var full = File.ReadAllText(file);

            // Detailed names each row's kind in words, Full names it in capitals.
            Assert.Contains("- **modified method** `Resize(int)`", detailed);
            Assert.Contains("- **new field** `int Columns`", detailed);
            Assert.Contains("- **new property** `bool Enabled`", detailed);
            Assert.Contains("**MODIFIED** `Resize(int)`", full);
            Assert.Contains("**REMOVED** `OldSort()`", full);
        }

        [Fact]
        public void SaysWhenNothingChangedAndBannersOnlyAnUpdate()
        {
            var update = Write(new SourceDiffer.DiffResult(), "1.9.0", true, ChangelogWriter.DetailLevel.Full);
            var latest = Write(new SourceDiffer.DiffResult(), "1.10.0", false, ChangelogWriter.DetailLevel.Full);

            // An empty DiffResult gives the no-change note; the banner needs isUpdate true, and
            // the second call passes installed 1.10.0 with isUpdate false.
            Assert.Contains("No code changes — metadata/asset update only.", update);
            Assert.Contains("> ⚠ **Update available:** you have `v1.9.0`, latest is `v1.10.0`", update);
            Assert.DoesNotContain("Update available", latest);
        }
    }
}
