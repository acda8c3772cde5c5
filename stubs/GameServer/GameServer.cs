// Stand-in for the game studio's web server: a loopback HTTP listener for the forms the scripts post (the real server is not available).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace Stubs
{
    public sealed class GameServer : IDisposable
    {
        public const string ProgressPage = "/lore/progress.php", ReportPage = "/id/player-report.php", CommentaryPage = "/lore/avatar-commentary.php";

        readonly HttpListener listener = new HttpListener();
        readonly Dictionary<string, Func<Dictionary<string, string>, string>> pages;
        readonly Dictionary<string, Dictionary<string, string>> lastForms = new Dictionary<string, Dictionary<string, string>>();
        readonly object gate = new object();

        public string BaseUrl { get; }
        public HashSet<string> Accounts { get; } = new HashSet<string>();   // known account ids and usernames
        public HashSet<string> LoggedOut { get; } = new HashSet<string>();  // account ids whose session has ended
        public string AppToken { get; set; } = "YOUR_APP_TOKEN";
        public string ReportToken { get; set; } = "YOUR_REPORT_TOKEN";

        public GameServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            BaseUrl = $"http://127.0.0.1:{port}";
            listener.Prefixes.Add(BaseUrl + "/");
            pages = new Dictionary<string, Func<Dictionary<string, string>, string>>
            {
                [ProgressPage] = f => Missing(f, "id", "chips", "rank", "level", "inventory", "token") is string m ? "Missing field: " + m
                    : f["token"] != AppToken ? "Invalid token!"
                    : !Accounts.Contains(f["id"]) ? "Username does not exist!"
                    : LoggedOut.Contains(f["id"]) ? "Logged out!" : "Success!",
                [ReportPage] = f => Missing(f, "reporter_username", "suspect_username", "for_what", "game_name", "token") != null
                    || f["token"] != ReportToken || !Accounts.Contains(f["reporter_username"]) || !Accounts.Contains(f["suspect_username"])
                    ? "Failed to send report!" : "Success!",
                [CommentaryPage] = f => Missing(f, "admin_id", "commentee", "commentee_id", "avatar_url", "commentary", "token") is string m ? "Missing field: " + m
                    : f["token"] != AppToken ? "Invalid token!"
                    : !Accounts.Contains(f["admin_id"]) ? "Username does not exist!"
                    : LoggedOut.Contains(f["admin_id"]) ? "Logged out!" : "Success!",
            };
        }

        static string Missing(Dictionary<string, string> form, params string[] names) =>
            names.FirstOrDefault(n => !form.TryGetValue(n, out var v) || v.Length == 0);

        public GameServer Start()
        {
            listener.Start();
            Environment.SetEnvironmentVariable(UnityWebRequest.ServerUrlVariable, BaseUrl);
            Task.Run(Serve);
            return this;
        }

        public void RemovePage(string path) { lock (gate) pages.Remove(path); }

        public IReadOnlyDictionary<string, string> LastForm(string path)
        {
            lock (gate) return lastForms.TryGetValue(path, out var f) ? new Dictionary<string, string>(f) : null;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string body;
                using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                var form = body.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                    .GroupBy(p => WebUtility.UrlDecode(p[0])).ToDictionary(g => g.Key, g => WebUtility.UrlDecode(g.Last().ElementAtOrDefault(1) ?? ""));
                string answer;
                lock (gate)
                {
                    var path = ctx.Request.Url.AbsolutePath;
                    if (pages.TryGetValue(path, out var page)) { lastForms[path] = form; answer = page(form); }
                    else answer = "Error 404: Page Not Found!";
                }
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.StatusCode = 200;
                ctx.Response.ContentType = "text/plain; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                try { ctx.Response.OutputStream.Write(bytes); ctx.Response.Close(); } catch (Exception) { }
            }
        }

        public void Dispose()
        {
            if (Environment.GetEnvironmentVariable(UnityWebRequest.ServerUrlVariable) == BaseUrl)
                Environment.SetEnvironmentVariable(UnityWebRequest.ServerUrlVariable, null);
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }
    }
}
