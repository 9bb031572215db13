// Stands in for the ElreRel game server (the HTTP API that src/ElreRel/GameApi.cs calls): a plain HttpListener on
// 127.0.0.1 that answers the {c, m, d} envelope, DES-encrypted (key and IV = the session's first 16 characters, sent
// as the dk/dv headers) when the request came encrypted. Sessions, tokens and saves live in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn
{
    public sealed class GameServer : IDisposable
    {
        const string B64 = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789+/";

        sealed class Session { public string Id, Token, OpenId; public DateTime Expires; public JObject Archive; public int Version; }

        readonly HttpListener m_Listener = new HttpListener();
        readonly Dictionary<string, Session> m_Sessions = new Dictionary<string, Session>(); // by dk+dv
        readonly List<(string path, JObject body)> m_Requests = new List<(string, JObject)>();

        /// <summary>http://127.0.0.1:port, what an InitParam.Host points at.</summary>
        public string Host { get; }
        /// <summary>Seconds a new session lives.</summary>
        const int SessionTtl = 7200;
        /// <summary>Every request answered, path and (decrypted) body.</summary>
        public (string path, JObject body)[] Requests { get { lock (m_Requests) return m_Requests.ToArray(); } }

        public GameServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Host = "http://127.0.0.1:" + port;
            m_Listener.Prefixes.Add(Host + "/");
            m_Listener.Start();
            Task.Run(Serve);
        }

        public void Dispose() { try { m_Listener.Close(); } catch (ObjectDisposedException) { } }

        /// <summary>Ends every session's time to live (the next session check finds ttl 0).</summary>
        public void ExpireSessions() { lock (m_Sessions) foreach (var s in m_Sessions.Values) s.Expires = DateTime.UtcNow; }

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await m_Listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Handle(ctx));
            }
        }

        void Handle(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath, dk = ctx.Request.Headers["dk"] ?? "", dv = ctx.Request.Headers["dv"] ?? "";
            string json;
            JObject request = null;
            try
            {
                string text = new StreamReader(ctx.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JObject body = string.IsNullOrEmpty(text) ? new JObject() : JObject.Parse(text);
                bool encrypted = body.Count == 2 && body["code"] != null && body["data"] != null;
                if (encrypted) body = Decrypt(body, dk, dv);
                request = body;

                JObject reply;
                lock (m_Sessions) reply = Answer(path, body, dk + dv);
                json = reply.ToString(Formatting.None);
                if (encrypted) json = Encrypt(json, dk, dv).ToString(Formatting.None);
            }
            catch (Exception ex) when (ex is JsonException || ex is FormatException || ex is CryptographicException || ex is ArgumentException)
            {
                json = Error(40000, "bad request: " + ex.Message).ToString(Formatting.None); // unreadable: plain answer
            }
            var bytes = Encoding.UTF8.GetBytes(json);
            ctx.Response.ContentType = "application/json";
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
            if (request != null) lock (m_Requests) m_Requests.Add((path, request));
        }

        JObject Answer(string path, JObject body, string sessionKey)
        {
            if (path == "/api/auth/client/login")
            {
                var s = new Session { Id = RandomId(32), Token = RandomId(24), OpenId = (string)body["openid"], Expires = DateTime.UtcNow.AddSeconds(SessionTtl) };
                m_Sessions[s.Id.Substring(0, 16)] = s;
                var secret = new JObject { ["token"] = s.Token, ["openid"] = s.OpenId, ["conf"] = Sdk.Conf.DeepClone() };
                return Ok(new JObject { ["session"] = s.Id, ["encrypted_data"] = Encrypt(secret.ToString(Formatting.None), s.Id.Substring(0, 8), s.Id.Substring(8, 8)) });
            }
            if (!m_Sessions.TryGetValue(sessionKey, out var session)) return Error(40100, "session not found");
            if ((string)body["token"] != session.Token) return Error(40101, "token invalid");
            int ttl = Math.Max(0, (int)(session.Expires - DateTime.UtcNow).TotalSeconds);
            switch (path)
            {
                case "/api/auth/check_session/v2":
                    return Ok(new JObject { ["ttl"] = ttl, ["conf"] = Sdk.Conf.DeepClone() });
                case "/api/user/asset":
                    return Ok(new JObject { ["version"] = session.Version, ["ext"] = session.Archive });
                case "/api/user/asset/update":
                    if ((int?)body["version"] != session.Version && (bool?)body["use_client_version"] != true)
                        return Error(40900, "archive version conflict");
                    session.Archive = body["ext"] as JObject;
                    session.Version++;
                    return Ok(new JObject { ["version"] = session.Version });
                case "/api/video/request_video":
                    return Ok(new JObject { ["video_id"] = Guid.NewGuid().ToString("N"), ["loc"] = body["loc"] });
                case "/api/effect/report_result":
                case "/api/stat/event":
                    return Ok(new JObject());
                case "/api/client/verify": // the signature check is a licence check: it refuses on this machine
                    return Error(40300, "apk signature not verified");
                case "/api/update/check_apk_update":
                    return Ok(new JObject { ["need_update"] = 0 });
                default:
                    return Error(40400, "unknown api " + path);
            }
        }

        static JObject Ok(JObject d) => new JObject { ["c"] = 0, ["m"] = "success", ["d"] = d };
        static JObject Error(int code, string message) => new JObject { ["c"] = code, ["m"] = message };

        static string RandomId(int length)
        {
            const string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            return new string(Enumerable.Range(0, length).Select(_ => chars[RandomNumberGenerator.GetInt32(chars.Length)]).ToArray());
        }

        // {code, data}: code = DES(a shuffled base64 alphabet), data = base64 of the JSON written in that alphabet.
        static JObject Encrypt(string json, string key, string iv)
        {
            var alphabet = B64.ToCharArray();
            RandomNumberGenerator.Shuffle(alphabet.AsSpan());
            string shuffled = new string(alphabet);
            string data = Translate(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)), B64, shuffled);
            using var des = Des(key, iv);
            string code = Convert.ToBase64String(des.EncryptCbc(Encoding.UTF8.GetBytes(shuffled), des.IV));
            return new JObject { ["code"] = code, ["data"] = data };
        }

        static JObject Decrypt(JObject encrypted, string key, string iv)
        {
            using var des = Des(key, iv);
            string alphabet = Encoding.UTF8.GetString(des.DecryptCbc(Convert.FromBase64String((string)encrypted["code"]), des.IV));
            string b64 = Translate((string)encrypted["data"], alphabet, B64);
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(b64)));
        }

        static DES Des(string key, string iv)
        {
            var des = DES.Create();
            des.Key = Encoding.UTF8.GetBytes(key);
            des.IV = Encoding.UTF8.GetBytes(iv);
            return des;
        }

        static string Translate(string s, string from, string to)
            => new string(s.Select(c => { int i = from.IndexOf(c); return i < 0 ? c : to[i]; }).ToArray());
    }
}
