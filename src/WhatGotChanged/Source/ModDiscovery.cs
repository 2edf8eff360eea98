namespace WhatGotChanged.Source
{
    using BepInEx;
    using BepInEx.Logging;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System;
    
    public static class ModDiscovery
    {
        /// <summary>
        /// Discovers installed mods that match configured team/mod filters.
        /// Returns a dictionary of "Owner/ModName" → installed version (or "unknown" when only a config file was found).
        /// </summary>
        public static Dictionary<string, string> GatherCandidates(ManualLogSource log,
            string trackTeams, string trackMods, List<ThunderstoreApi.PackageInfo> allPackages)
        {
            // An empty setting gives an empty set, which matches nothing.
            var teamNames = ParseList(trackTeams);
            var modNames = ParseList(trackMods);

            var installedPlugins = BuildInstalledPluginMap();

            // Match packages by team or mod name
            var matched = new Dictionary<string, ThunderstoreApi.PackageInfo>(
                StringComparer.OrdinalIgnoreCase);
            foreach (var pkg in allPackages)
            {
                // Owner and name are compared case-insensitively, because ParseList builds its
                // sets with OrdinalIgnoreCase.
                if (teamNames.Contains(pkg.Owner) || modNames.Contains(pkg.Name))
                    matched[pkg.Owner + "/" + pkg.Name] = pkg;
            }

            log.LogInfo(string.Format("Config matched {0} package(s) on Thunderstore", matched.Count));

            // Check each matched package against installed mods
            var candidates = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            int foundDirect = 0, foundCfg = 0, foundChain = 0;

            foreach (var entry in matched)
            {
                var thunderstoreKey = entry.Key;
                var pkg = entry.Value;

                // 1. Direct GUID match (exact or "com.{owner}.{mod}")
                var version = FindDirect(pkg.Owner, pkg.Name, installedPlugins);
                if (version != null)
                {
                    candidates[thunderstoreKey] = version;
                    foundDirect++;
                    log.LogInfo("  " + thunderstoreKey + " v" + version + " — found via direct match");
                    continue;
                }

                // 2. Config folder scan
                version = FindViaCfgFiles(pkg.Name);
                if (version != null)
                {
                    candidates[thunderstoreKey] = version;
                    foundCfg++;
                    log.LogInfo("  " + thunderstoreKey + " v" + version + " — found via cfg scan");
                    continue;
                }

                // 3. Loose match against loaded chainloader plugins
                version = FindViaChainloader(pkg.Owner, pkg.Name, installedPlugins);
                if (version != null)
                {
                    candidates[thunderstoreKey] = version;
                    foundChain++;
                    log.LogInfo("  " + thunderstoreKey + " v" + version + " — found via chainloader scan");
                    continue;
                }

                log.LogInfo("  " + thunderstoreKey + " — not installed, skipping");
            }

            log.LogInfo(string.Format("Total installed: {0} direct, {1} from cfg scan, {2} from chainloader",
                foundDirect, foundCfg, foundChain));
            return candidates;
        }

        // -------------------- INSTALLED MOD SCANNING --------------------

        /// <summary>
        /// Builds a map of installed BepInEx plugin GUIDs to their metadata.
        /// Maps GUID → {Name, Version} for quick lookup by filters.
        /// </summary>
        private static Dictionary<string, InstalledPlugin> BuildInstalledPluginMap()
        {
            var map = new Dictionary<string, InstalledPlugin>(StringComparer.OrdinalIgnoreCase);
            if (BepInEx.Bootstrap.Chainloader.PluginInfos == null)
                return map;

            foreach (var kvp in BepInEx.Bootstrap.Chainloader.PluginInfos)
            {
                var meta = kvp.Value.Metadata;
                // GUIDs are compared case-insensitively; if two entries share a GUID, the last one
                // wins.
                map[meta.GUID] = new InstalledPlugin()
                {
                    GUID = meta.GUID,
                    Name = meta.Name,
                    Version = meta.Version.ToString()
                };
            }
            return map;
        }

        private class InstalledPlugin
        {
            public string GUID;
            public string Name;
            public string Version;
        }

        /// <summary>
        /// Tries exact GUIDs "{owner}.{mod}" and "com.{owner}.{mod}",
        /// then any plugin named like the mod whose GUID contains the owner.
        /// </summary>
        private static string FindDirect(string owner, string mod,
            Dictionary<string, InstalledPlugin> plugins)
        {
            // Exact GUID combinations
            var guidVariants = new string[]
            {
                owner + "." + mod,
                "com." + owner + "." + mod
            };
            foreach (var guid in guidVariants)
            {
                if (plugins.TryGetValue(guid, out var p))
                    return p.Version;
            }

            // Loose match: plugin name equals mod and GUID contains owner (case-insensitive)
            foreach (var p in plugins.Values)
            {
                if (!p.Name.Equals(mod, StringComparison.OrdinalIgnoreCase)) continue;
                if (p.GUID.IndexOf(owner, StringComparison.OrdinalIgnoreCase) < 0) continue;
                return p.Version;
            }

            return null;
        }

        /// <summary>
        /// Scans BepInEx/config/*.cfg filenames for a mod name match.
        /// Returns "unknown" as version since config files don't carry version info.
        /// </summary>
        private static string FindViaCfgFiles(string mod)
        {
            var configDir = Paths.ConfigPath;
            if (!Directory.Exists(configDir))
                return null;

            var target = mod.ToLowerInvariant();
            foreach (var cfg in Directory.GetFiles(configDir, "*.cfg"))
            {
                var name = Path.GetFileNameWithoutExtension(cfg).ToLowerInvariant();
                if (name.Contains(target))
                    return "unknown";
            }
            return null;
        }

        /// <summary>
        /// Loose scan of loaded plugins: the GUID contains the mod name or the plugin name equals it.
        /// Prefers a plugin whose GUID also contains the owner.
        /// </summary>
        private static string FindViaChainloader(string owner, string mod,
            Dictionary<string, InstalledPlugin> plugins)
        {
            if (plugins.Count == 0) return null;

            var modLower = mod.ToLowerInvariant();
            var ownerLower = owner.ToLowerInvariant();

            // Remember the first name-only match in case no strong match turns up
            InstalledPlugin fallback = null;
            foreach (var p in plugins.Values)
            {
                var guidLower = p.GUID.ToLowerInvariant();
                var nameLower = p.Name.ToLowerInvariant();
                if (!guidLower.Contains(modLower) && nameLower != modLower) continue;
                // Strong match: owner also appears in GUID
                if (guidLower.Contains(ownerLower))
                    return p.Version;
                if (fallback == null) fallback = p;
            }
            return fallback != null ? fallback.Version : null;
        }

        private static HashSet<string> ParseList(string csv)
        {
            // Entries are trimmed and empty ones dropped, so "A, ,B" gives {A, B}.
            // Blank-but-nonempty entries such as " " become an empty string in the set.
            return new HashSet<string>(csv.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()),
                StringComparer.OrdinalIgnoreCase);
        }
    }
}
