// Stands in for Thunderstore: answers the package list and the decompiled-source calls from a
// data folder laid out <Owner>/<Name>/<version>.cs, each file the decompiled source of that
// version (an empty file: listed, but not decompiled).
namespace Thunderstore
{
    using Newtonsoft.Json;
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// Serves plain HTTP on the loopback address, where Thunderstore itself is reached over HTTPS;
    /// any path but the three below gets 404 with a "Not found" body.
    /// </summary>
    public static class StandInServer
    {
        /// <summary>
        /// Usage: Thunderstore.exe &lt;data folder&gt; &lt;port&gt;
        /// </summary>
        public static void Main(string[] args)
        {
            Console.WriteLine("Serving " + Start(args[0], int.Parse(args[1])));
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// Starts serving on 127.0.0.1 and returns the address, without a trailing slash.
        /// </summary>
        public static string Start(string dataDir, int port)
        {
            var address = "http://127.0.0.1:" + port;
            var fullDataDir = Path.GetFullPath(dataDir);
            var listener = new HttpListener();
            listener.Prefixes.Add(address + "/");
            listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var context = listener.GetContext();
                    using (var response = context.Response)
                    {
                        var body = Answer(context.Request.Url.AbsolutePath.Trim('/'), fullDataDir, address);
                        response.StatusCode = body == null ? 404 : 200;
                        var bytes = Encoding.UTF8.GetBytes(body ?? "Not found");
                        response.OutputStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }) { IsBackground = true }.Start();
            return address;
        }

        private static string Answer(string path, string dataDir, string address)
        {
            // Only the valheim community is answered, and each entry carries just name, owner and
            // version_number, where Thunderstore's list has many more fields per package and per
            // version.
            if (path == "c/valheim/api/v1/package")
            {
                var packages = Directory.GetDirectories(dataDir).SelectMany(Directory.GetDirectories).Select(dir => new
                {
                    name = Path.GetFileName(dir),
                    owner = Path.GetFileName(Path.GetDirectoryName(dir)),
                    versions = Directory.GetFiles(dir, "*.cs").Select(Path.GetFileNameWithoutExtension)
                        .OrderByDescending(v => new Version(v)).Select(v => new { version_number = v })
                });
                return JsonConvert.SerializeObject(packages);
            }

            var match = Regex.Match(path, "^api/cyberstorm/package/([^/]+)/([^/]+)/v/([^/]+)/source$");
            if (match.Success)
            {
                var relative = match.Groups[1].Value + "/" + match.Groups[2].Value + "/" + match.Groups[3].Value + ".cs";
                var file = Path.Combine(dataDir, relative);
                if (!File.Exists(file))
                    return null;
                var urls = new FileInfo(file).Length == 0 ? new string[0] : new[] { address + "/files/" + relative };
                return JsonConvert.SerializeObject(new { decompilations = urls.Select(url => new { url }) });
            }

            match = Regex.Match(path, "^files/([^/]+/[^/]+/[^/]+\\.cs)$");
            var source = match.Success ? Path.Combine(dataDir, match.Groups[1].Value) : null;
            return source != null && File.Exists(source) ? File.ReadAllText(source) : null;
        }
    }
}
