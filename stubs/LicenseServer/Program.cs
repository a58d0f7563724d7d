// Stand-in for the product's licence server: it refuses every licence request (activate, validate, release, trial) and serves a release feed from a file.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace LicenseServer
{
    internal static class Program
    {
        // The client posts to {base}/api/v1/{activate|validate|release|lic} and reads {ok, lease, end, error, message, machines}.
        // ok=false with a non-empty error and a status below 500 (not 429) is a final answer; "invalid_key" is one of the
        // codes that drop a stored lease, "trial_used" is the trial endpoint's refusal.
        private const string ApiPrefix = "/api/v1/";
        private const string ReleasesPrefix = "/api/v1/releases/";
        private const string Message = "Licence refused by the stand-in licence server.";

        private static int Main(string[] args)
        {
            int port = 8765;
            string releases = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--releases") releases = args[i + 1];
                else { Console.Error.WriteLine("usage: LicenseServer [--port <n>] [--releases <file>]"); return 2; }
            }
            if (releases != null && !File.Exists(releases)) { Console.Error.WriteLine("no such file: " + releases); return 2; }

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Stand-in licence server listening on http://localhost:" + port + " (refuses every licence request)");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try { Answer(context, releases); }
                catch (Exception ex) { Console.Error.WriteLine(ex.Message); }
                finally { context.Response.Close(); }
            }
        }

        private static void Answer(HttpListenerContext context, string releases)
        {
            string method = context.Request.HttpMethod, path = context.Request.Url.AbsolutePath;
            Console.WriteLine(method + " " + path);
            if (method == "GET" && path.StartsWith(ReleasesPrefix, StringComparison.Ordinal))
                Write(context.Response, 200, releases != null ? File.ReadAllText(releases) : "[]");
            else if (method == "POST" && path.StartsWith(ApiPrefix, StringComparison.Ordinal))
                Write(context.Response, 403, Refusal(path.Substring(ApiPrefix.Length) == "lic" ? "trial_used" : "invalid_key"));
            else
                Write(context.Response, 404, Refusal("not_found"));
        }

        private static string Refusal(string error) =>
            "{\"ok\":false,\"error\":\"" + error + "\",\"message\":\"" + Message + "\"}";

        private static void Write(HttpListenerResponse response, int status, string json)
        {
            byte[] body = Encoding.UTF8.GetBytes(json);
            response.StatusCode = status;
            response.ContentType = "application/json; charset=utf-8";
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
        }
    }
}
