namespace WhatGotChanged.Source
{
    using BepInEx;
    using BepInEx.Logging;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Net;

    public static class ThunderstoreApi
    {
        /// <summary>
        /// Json.NET ignores JSON fields not mapped here, and absent ones keep these empty defaults.
        /// </summary>
        public class PackageInfo
        {
            [JsonProperty("name")] public string Name { get; set; } = "";
            [JsonProperty("owner")] public string Owner { get; set; } = "";
            [JsonProperty("versions")] public List<VersionInfo> Versions { get; set; } = new List<VersionInfo>();
        }

        public class VersionInfo
        {
            [JsonProperty("version_number")] public string VersionNumber { get; set; } = "";
        }

        public class DecompilationResponse
        {
            [JsonProperty("decompilations")] public List<DecompilationEntry> Decompilations { get; set; } = new List<DecompilationEntry>();
        }

        public class DecompilationEntry
        {
            [JsonProperty("url")] public string Url { get; set; } = "";
        }

        private static string PackageListUrl => BaseUrl + "/c/valheim/api/v1/package/";
        /// <summary>
        /// Placeholders are owner, package name and version, in that order, filled by
        /// string.Format.
        /// </summary>
        private static string DecompilationUrl => BaseUrl + "/api/cyberstorm/package/{0}/{1}/v/{2}/source/";
        /// <summary>
        /// The THUNDERSTORE_URL environment variable when it is set, read on each request.
        /// </summary>
        private static string BaseUrl => Environment.GetEnvironmentVariable("THUNDERSTORE_URL") ?? "https://thunderstore.io";
        private const string UserAgent = "WhatGotChanged/1.0";
        /// <summary>
        /// Milliseconds, so GetResponse on each request waits up to 30 seconds.
        /// </summary>
        private const int Timeout = 30000;

        public static List<PackageInfo> FetchPackageList(ManualLogSource log)
        {
            try
            {
                log.LogInfo("Fetching Thunderstore package list...");
                var req = CreateRequest(PackageListUrl);
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                {
                    // A body that is the JSON literal null deserializes to null, which Scanner
                    // handles like a failed fetch.
                    return JsonConvert.DeserializeObject<List<PackageInfo>>(reader.ReadToEnd());
                }
            }
            catch (Exception ex)
            {
                log.LogWarning("Thunderstore fetch failed: " + ex.Message);
                return null;
            }
        }

        public static string FetchDecompiledSource(string owner, string packageName, string version,
            ManualLogSource log)
        {
            try
            {
                var url = string.Format(DecompilationUrl, owner, packageName, version);
                var req = CreateRequest(url);

                DecompilationResponse response;
                using (var resp = (HttpWebResponse)req.GetResponse())
                using (var reader = new StreamReader(resp.GetResponseStream()))
                {
                    response = JsonConvert.DeserializeObject<DecompilationResponse>(reader.ReadToEnd());
                }

                if (response?.Decompilations == null || response.Decompilations.Count == 0)
                    return null;

                // The first entry points to the full decompiled source text
                var downloadUrl = response.Decompilations[0].Url;
                if (string.IsNullOrEmpty(downloadUrl))
                    return null;

                // A second request downloads the actual text, and the whole response is read into
                // memory as one string.
                var dlReq = CreateRequest(downloadUrl);
                using (var dlResp = (HttpWebResponse)dlReq.GetResponse())
                using (var dlReader = new StreamReader(dlResp.GetResponseStream()))
                {
                    return dlReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                log.LogWarning("    Fetch failed for " + owner + "/" + packageName + " v" + version + ": " + ex.Message);
                return null;
            }
        }

        private static HttpWebRequest CreateRequest(string url)
        {
            var req = (HttpWebRequest)WebRequest.Create(url);
            // Accepts gzip or deflate responses; they are decompressed before the StreamReader
            // reads them.
            req.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            req.Timeout = Timeout;
            req.UserAgent = UserAgent;
            return req;
        }
    }
}
