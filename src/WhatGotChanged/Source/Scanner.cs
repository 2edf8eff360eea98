namespace WhatGotChanged.Source
{
    using BepInEx;
    using BepInEx.Logging;
    using System.Collections.Generic;
    using System.IO;
    using System;

    public static class Scanner
    {
        public static void Run(ManualLogSource log, string trackTeams, string trackMods,
            ChangelogWriter.DetailLevel detailLevel)
        {
            log.LogInfo("=== WhatGotChanged? ===");

            // Nothing configured — nothing to scan
            if (string.IsNullOrEmpty(trackTeams) && string.IsNullOrEmpty(trackMods))
            {
                log.LogInfo("No mods configured — edit config to add TrackTeams or TrackMods");
                return;
            }

            // Fetch Thunderstore metadata
            var allPackages = ThunderstoreApi.FetchPackageList(log);
            // FetchPackageList returns null on any request or parse failure, so both a failure and
            // an empty list end the run here.
            if (allPackages == null || allPackages.Count == 0)
            {
                log.LogWarning("Could not fetch Thunderstore data — are you offline?");
                return;
            }

            // Find installed mods matching config filters
            var candidates = ModDiscovery.GatherCandidates(log, trackTeams, trackMods, allPackages);
            if (candidates.Count == 0)
            {
                log.LogInfo("No installed mods matched configured filters");
                return;
            }

            // Build package lookup
            var packageLookup = new Dictionary<string, ThunderstoreApi.PackageInfo>(
                StringComparer.OrdinalIgnoreCase);
            // When two entries share an owner/name key, ignoring case, the first one is kept.
            foreach (var pkg in allPackages)
            {
                var key = pkg.Owner + "/" + pkg.Name;
                if (!packageLookup.ContainsKey(key))
                    packageLookup[key] = pkg;
            }

            log.LogInfo(string.Format("Scanning {0} package(s)...", candidates.Count));

            // Does nothing when the directory already exists.
            var outputDir = Path.Combine(Paths.ConfigPath, "WhatGotChanged");
            Directory.CreateDirectory(outputDir);

            // For each installed mod, find package and fetch decompiled source
            int changelogsGenerated = 0;
            foreach (var entry in candidates)
            {
                var ownerModKey = entry.Key;
                var installedVersion = entry.Value;

                // Candidate keys are built as Owner + "/" + Name from the same package list with
                // the same comparer, so the indexer finds an entry.
                var thunderstorePkg = packageLookup[ownerModKey];

                if (thunderstorePkg.Versions.Count < 2)
                {
                    log.LogInfo(string.Format("  {0} — only 1 version, nothing to compare",
                        thunderstorePkg.Name));
                    continue;
                }

                // Versions[0] is taken as the newest release and Versions[1] as the one before it.
                // The comparison is therefore between those two, whatever version is installed.
                var newVersion = thunderstorePkg.Versions[0].VersionNumber;
                var prevVersion = thunderstorePkg.Versions[1].VersionNumber;
                // Package name plus newest version, e.g. Foo-1.2.0.md, so each new release gets
                // its own file and earlier files stay in place.
                var outputFile = Path.Combine(outputDir,
                    thunderstorePkg.Name + "-" + newVersion + ".md");

                // Skip if changelog already exists — don't regenerate
                if (File.Exists(outputFile))
                {
                    log.LogInfo(string.Format("  {0} v{1} — changelog already exists, skipping",
                        thunderstorePkg.Name, newVersion));
                    continue;
                }

                // Plain string comparison: "1.2.0" against "1.2.0" is not an update. The "unknown"
                // version recorded for config-file matches always counts as one.
                var isUpdate = installedVersion != newVersion;
                if (isUpdate)
                    log.LogInfo(string.Format("  {0}: UPDATE AVAILABLE v{1} -> v{2}",
                        thunderstorePkg.Name, installedVersion, newVersion));

                log.LogInfo(string.Format("  {0}: comparing v{1} -> v{2}",
                    thunderstorePkg.Name, prevVersion, newVersion));

                // Fetch decompiled source for both versions
                var oldSource = ThunderstoreApi.FetchDecompiledSource(
                    thunderstorePkg.Owner, thunderstorePkg.Name, prevVersion, log);
                var newSource = ThunderstoreApi.FetchDecompiledSource(
                    thunderstorePkg.Owner, thunderstorePkg.Name, newVersion, log);

                // The checks run in this order so that each case logs which version's source was
                // missing.
                if (oldSource == null && newSource == null)
                {
                    log.LogInfo("    Decompiled source not available for either version, skipping");
                    continue;
                }
                if (oldSource == null)
                {
                    log.LogInfo(string.Format("    Decompiled source not available for v{0}, skipping", prevVersion));
                    continue;
                }
                if (newSource == null)
                {
                    log.LogInfo(string.Format("    Decompiled source not available for v{0}, skipping", newVersion));
                    continue;
                }

                // Parse both directly and diff them
                var diffResult = SourceDiffer.Diff(oldSource, newSource, log);

                if (diffResult.Changes.Count > 0)
                    log.LogInfo(string.Format("    {0} change(s) detected", diffResult.Changes.Count));
                else
                    log.LogInfo("    No code changes — metadata/asset update only");

                // installedVersion and isUpdate only go into the header; the diff compares the two
                // published versions.
                ChangelogWriter.WriteChangelog(outputFile, thunderstorePkg.Name,
                    prevVersion, newVersion, installedVersion, isUpdate, diffResult, detailLevel);
                changelogsGenerated++;
            }

            // Counts only files written in this run; packages skipped because their file already
            // exists do not count.
            if (changelogsGenerated > 0)
                log.LogInfo("Changelogs: BepInEx/config/WhatGotChanged/");
            log.LogInfo("=== Scan Complete ===");
        }
    }
}
