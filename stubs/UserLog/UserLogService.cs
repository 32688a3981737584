// Stand-in for the user log web service the links "UserLog" and "updatesupportuserlistJsonAPI" name
// (src/Tangle/App/StreamingAssets/env/*.json): an HTTP server on loopback that keeps what is posted in
// a folder a user can read. POST /log appends the posted JSON object (a sign-in or log-out time) as a
// line to userlog.jsonl; POST /supportusers sets the posted {Email, LoginStatus} in supportusers.json
// (each support user's address and whether they are signed in). A body that is no JSON object, or
// another path or method, is refused.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Networking;

namespace UserLog
{
    public static class UserLogService
    {
        static readonly Dictionary<string, Uri> s_Served = new Dictionary<string, Uri>();

        // One server per folder for the life of the process; returns its address.
        public static Uri Start(string folder)
        {
            lock (s_Served)
            {
                if (s_Served.TryGetValue(folder, out var served)) return served;
                Directory.CreateDirectory(folder);
                return s_Served[folder] = LoopbackServer.Start(async context =>
                {
                    using var reader = new StreamReader(context.Request.InputStream);
                    context.Response.StatusCode = Post(folder, context.Request.HttpMethod, context.Request.Url.AbsolutePath, await reader.ReadToEndAsync());
                });
            }
        }

        static int Post(string folder, string method, string path, string body)
        {
            JObject posted;
            try { posted = JObject.Parse(body); }
            catch (JsonReaderException) { return 400; }
            lock (s_Served)
                switch (method, path)
                {
                    case ("POST", "/log"):
                        File.AppendAllText(Path.Combine(folder, "userlog.jsonl"), posted.ToString(Formatting.None) + "\n");
                        return 200;
                    case ("POST", "/supportusers"):
                        if (posted["Email"]?.Type != JTokenType.String || posted["LoginStatus"]?.Type != JTokenType.Boolean) return 400;
                        string list = Path.Combine(folder, "supportusers.json");
                        var users = File.Exists(list) ? JObject.Parse(File.ReadAllText(list)) : new JObject();
                        users[(string)posted["Email"]] = posted["LoginStatus"];
                        File.WriteAllText(list, users.ToString());
                        return 200;
                    default:
                        return 404;
                }
        }
    }
}
