// Stand-in for the network projector (a device) that ProjectorConectionManager / HttpConectionService upload to,
// and that the EMP_NMANG_WRAP search stand-in asks for its name, panel size and signage flags (GET /standin/info).
// Listens on 127.0.0.1 only; keeps its timetable switch and media list in memory and the files it receives in the
// folder given; source, playlist, remote-control and config requests are checked and answered, not kept.
// mono Projector.exe [--port N] --folder DIR [--password P]
//                    [--power-off] [--write-protect] [--full] [--playback-off] [--signage-off]
// Without --port a free port is taken. The first line printed is "listening on http://127.0.0.1:PORT/".
// Any user name is let in with the password (default: the program's default password).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

class Program
{
    const string ApiVersion = "2.0";
    const string Realm = "projector";
    const ulong StorageSize = 8UL << 30;
    static readonly string[][] Sources = { new[] { "HDMI1", "1" }, new[] { "Playlist", "2" } };

    const string Name = "Projector";

    static string folder, password = "admin";
    static bool powerOff, writeProtect, full, playbackOff, signageOff;
    // 状態
    static bool timetableEnabled = true;
    static readonly SortedDictionary<int, JObject> medias = new SortedDictionary<int, JObject>();
    static readonly HashSet<string> nonces = new HashSet<string>();

    static int Main(string[] args)
    {
        int port = 0;
        for (int i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "--port": port = int.Parse(args[++i]); break;
                case "--folder": folder = args[++i]; break;
                case "--password": password = args[++i]; break;
                case "--power-off": powerOff = true; break;
                case "--write-protect": writeProtect = true; break;
                case "--full": full = true; break;
                case "--playback-off": playbackOff = true; break;
                case "--signage-off": signageOff = true; break;
                default: Console.Error.WriteLine("unknown option " + args[i]); return 2;
            }
        }
        if (folder == null)
        {
            Console.Error.WriteLine("--folder DIR is required");
            return 2;
        }
        Directory.CreateDirectory(folder);
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"listening on http://127.0.0.1:{port}/");
        while (true)
        {
            var ctx = listener.GetContext();
            try
            {
                Handle(ctx);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try { Reply(ctx, 500); } catch (Exception) { }
            }
        }
    }

    static void Handle(HttpListenerContext ctx)
    {
        var req = ctx.Request;
        string path = req.Url.AbsolutePath.TrimEnd('/');
        string method = req.HttpMethod;
        var query = ParseQuery(req.RawUrl);
        Console.WriteLine(method + " " + req.RawUrl);

        if (path == "" && method == "GET") { Reply(ctx, 200); return; }
        if (path == "/standin/info" && method == "GET")
        {
            Reply(ctx, 200, $"name={Name}\nwidth=1920\nheight=1200\nsignageSupported=1\nsignageMode={(playbackOff ? 0 : 1)}\n", "text/plain");
            return;
        }
        if (path == "/lighting-info/api/version" && method == "GET")
        {
            if (playbackOff) { Reply(ctx, 403); return; }
            if (signageOff) { Reply(ctx, 404); return; }
            Json(ctx, new JObject { ["version"] = ApiVersion });
            return;
        }
        if (path == "/lighting-info/api/support-codec" && method == "GET") { Json(ctx, new JObject { ["supportCodec"] = "h.264_h.265" }); return; }

        string apiBase = "/lighting/api/" + ApiVersion + "/";
        if (!path.StartsWith(apiBase)) { Reply(ctx, 404); return; }
        if (!Authorized(req))
        {
            string nonce = Guid.NewGuid().ToString("N");
            nonces.Add(nonce);
            ctx.Response.AddHeader("WWW-Authenticate", $"Digest realm=\"{Realm}\", qop=\"auth\", nonce=\"{nonce}\", algorithm=MD5");
            Reply(ctx, 401);
            return;
        }
        string route = method + " " + path.Substring(apiBase.Length);
        switch (route)
        {
            case "GET pj":
                Json(ctx, new JObject { ["power"] = powerOff ? "OFF" : "ON" });
                return;
            case "GET storage-ex":
                Json(ctx, new JObject { ["exist"] = true, ["writeProtect"] = writeProtect, ["available"] = full ? 0 : StorageSize, ["projectSize"] = 0 });
                return;
            case "GET pj/sources":
                Json(ctx, new JObject
                {
                    ["sources"] = new JArray(Sources.Select(s => new JObject { ["name"] = s[0], ["sourceId"] = s[1] })),
                    ["signageSourceId"] = Sources[1][1]
                });
                return;
            case "PUT pj/source":
                string newSource = (string)Body(ctx)["source"];
                Reply(ctx, Sources.Any(s => s[0] == newSource) ? 200 : 400);
                return;
            case "GET timetable": Json(ctx, new JObject { ["enabled"] = timetableEnabled }); return;
            case "PUT timetable": timetableEnabled = (bool)Body(ctx)["enabled"]; Json(ctx, new JObject { ["enabled"] = timetableEnabled }); return;
            case "DELETE timetable/all": ClearFolder("timetable"); Reply(ctx, 204); return;
            case "POST timetable": SaveFile(ctx, "timetable", query); return;
            case "PUT playlists/current": Body(ctx); Reply(ctx, 200); return;
            case "DELETE playlists/all": Reply(ctx, 204); return;
            case "PUT remocon/all": Reply(ctx, 200); return;
            case "DELETE filters/shapes/all": ClearFolder("filters"); Reply(ctx, 204); return;
            case "POST filters/shapes":
            case "POST filters/shapes/thumbnail": SaveFile(ctx, "filters", query); return;
            case "PUT config": Body(ctx); Reply(ctx, 200); return;
            case "POST config/group": SaveFile(ctx, "config", query); return;
            case "PUT config/reload": Body(ctx); Reply(ctx, 200); return;
            case "GET medias":
                Json(ctx, new JObject { ["total"] = medias.Count, ["datas"] = new JArray(medias.Values) });
                return;
            case "POST medias":
                {
                    int id = int.Parse(query["id"]);
                    string file = SaveFile(ctx, "medias", query);
                    if (file == null) return;
                    medias[id] = new JObject { ["mediaId"] = id, ["filePath"] = "medias/" + file };
                    return;
                }
            case "POST medias/thumbnail":
                {
                    int id = int.Parse(query["id"]);
                    if (!medias.ContainsKey(id)) { Reply(ctx, 404); return; }
                    string file = SaveFile(ctx, "medias", query);
                    if (file == null) return;
                    medias[id]["thumbnailPath"] = "medias/" + file;
                    return;
                }
        }
        Match m = Regex.Match(route, @"^DELETE medias/(\d+)$");
        if (m.Success)
        {
            int id = int.Parse(m.Groups[1].Value);
            if (!medias.TryGetValue(id, out JObject media)) { Reply(ctx, 404); return; }
            foreach (string key in new[] { "filePath", "thumbnailPath" })
            {
                if (media[key] != null) File.Delete(Path.Combine(folder, (string)media[key]));
            }
            medias.Remove(id);
            Reply(ctx, 204);
        }
        else if (Regex.IsMatch(route, @"^POST playlists/\d+$"))
        {
            Reply(ctx, Body(ctx)["playlist"] == null ? 400 : 200);
        }
        else if (Regex.IsMatch(route, @"^PUT remocon/\d+$"))
        {
            Reply(ctx, Body(ctx)["playlistId"] == null ? 400 : 200);
        }
        else
        {
            Reply(ctx, 404);
        }
    }

    /// <summary>HTTP digest (RFC 2617, MD5, qop="auth") against the nonces this server gave out.</summary>
    static bool Authorized(HttpListenerRequest req)
    {
        string header = req.Headers["Authorization"];
        if (header == null || !header.StartsWith("Digest ", StringComparison.OrdinalIgnoreCase)) return false;
        var f = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (Match m in Regex.Matches(header.Substring(7), @"(\w+)\s*=\s*(?:""([^""]*)""|([^\s,]+))"))
        {
            f[m.Groups[1].Value] = m.Groups[2].Success ? m.Groups[2].Value : m.Groups[3].Value;
        }
        if (!f.TryGetValue("username", out string u) || !f.TryGetValue("nonce", out string nonce)
            || !nonces.Contains(nonce) || !f.TryGetValue("uri", out string uri) || uri != req.RawUrl || !f.TryGetValue("response", out string response))
        {
            return false;
        }
        string ha1 = Md5(u + ":" + Realm + ":" + password);
        string ha2 = Md5(req.HttpMethod + ":" + uri);
        return Md5(ha1 + ":" + nonce + ":" + f["nc"] + ":" + f["cnonce"] + ":" + f["qop"] + ":" + ha2) == response;
    }

    static string Md5(string text)
    {
        using (var md5 = MD5.Create())
        {
            return string.Concat(md5.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }

    static Dictionary<string, string> ParseQuery(string rawUrl)
    {
        var result = new Dictionary<string, string>();
        int q = rawUrl.IndexOf('?');
        if (q < 0) return result;
        foreach (string pair in rawUrl.Substring(q + 1).Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = eq < 0 ? pair : pair.Substring(0, eq);
            result[Uri.UnescapeDataString(key)] = eq < 0 ? "" : Uri.UnescapeDataString(pair.Substring(eq + 1).Replace('+', ' '));
        }
        return result;
    }

    static JToken Body(HttpListenerContext ctx)
    {
        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
        {
            return JToken.Parse(reader.ReadToEnd());
        }
    }

    /// <summary>Stores the request body as folder/sub/filename and answers 200; returns the file name, or null after answering 400.</summary>
    static string SaveFile(HttpListenerContext ctx, string sub, Dictionary<string, string> query)
    {
        if (!query.TryGetValue("filename", out string file) || Path.GetFileName(file) != file || file == "")
        {
            Reply(ctx, 400);
            return null;
        }
        string dir = Path.Combine(folder, sub);
        Directory.CreateDirectory(dir);
        using (var output = File.Create(Path.Combine(dir, file)))
        {
            ctx.Request.InputStream.CopyTo(output);
        }
        Reply(ctx, 200);
        return file;
    }

    static void ClearFolder(string sub)
    {
        string dir = Path.Combine(folder, sub);
        if (Directory.Exists(dir)) Directory.Delete(dir, true);
    }

    static void Json(HttpListenerContext ctx, JToken body)
    {
        Reply(ctx, 200, body.ToString(Formatting.None), "application/json");
    }

    static void Reply(HttpListenerContext ctx, int status, string body = null, string contentType = null)
    {
        var res = ctx.Response;
        res.StatusCode = status;
        if (body != null)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            res.ContentType = contentType + "; charset=utf-8";
            res.ContentLength64 = bytes.Length;
            res.OutputStream.Write(bytes, 0, bytes.Length);
        }
        res.Close();
    }
}
