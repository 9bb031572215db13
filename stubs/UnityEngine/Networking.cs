// Stand-in for UnityEngine.Networking.UnityWebRequest: file paths and file:// read local files; http(s) goes through
// HttpClient. The game's fixed hosts are never called: STANDIN_HTTP_HOST (e.g. http://127.0.0.1:5000) points every
// http(s) request at a server on this machine, keeping the path; without it such a request fails as a network error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] m_Data;
        internal volatile bool m_Done;
        public bool isDone => m_Done;
        public byte[] data => m_Data;
        public string text => m_Data == null ? "" : System.Text.Encoding.UTF8.GetString(m_Data);
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        internal void Finish() => Complete();
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// This 30 second limit makes a slow request fail as a network error, since the timeout
        /// surfaces as a TaskCanceledException, whereas Unity's UnityWebRequest has no timeout by
        /// default.
        /// </summary>
        static readonly HttpClient s_Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        long m_Downloaded;
        Task m_Task;
        UnityWebRequestAsyncOperation m_Op;

        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        public long responseCode { get; private set; }
        public bool isNetworkError { get; private set; }
        public bool isHttpError { get; private set; }
        public ulong downloadedBytes => (ulong)Interlocked.Read(ref m_Downloaded);

        public UnityWebRequest(string url) { this.url = url; }
        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri);

        /// <summary>Where http(s) requests go: STANDIN_HTTP_HOST, or nowhere.</summary>
        public static string HostOverride = Environment.GetEnvironmentVariable("STANDIN_HTTP_HOST");

        static readonly List<UnityWebRequest> s_InFlight = new List<UnityWebRequest>();
        static bool s_Hooked;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            m_Op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Task = Task.Run(Fetch);
            if (!s_Hooked)
            {
                s_Hooked = true;
                Engine.BeforeUpdate += Poll;
            }
            s_InFlight.Add(this);
            return m_Op;
        }

        static void Poll()
        {
            foreach (var request in s_InFlight.ToArray())
            {
                // Frames run faster than wall time; a frame with a request in flight gives it a moment.
                if (!request.m_Task.IsCompleted) ((IAsyncResult)request.m_Task).AsyncWaitHandle.WaitOne(10);
                if (!request.m_Task.IsCompleted) continue;
                s_InFlight.Remove(request);
                request.downloadHandler.m_Done = true;
                request.m_Op.Finish();
            }
        }

        /// <summary>A restart of the engine: requests of the old run never complete in the new one.</summary>
        internal static void ForgetAll() => s_InFlight.Clear();

        async Task Fetch()
        {
            try
            {
                if (url.StartsWith("http://") || url.StartsWith("https://"))
                {
                    if (string.IsNullOrEmpty(HostOverride)) throw new HttpRequestException("Cannot resolve destination host");
                    var u = new Uri(url);
                    var target = HostOverride.TrimEnd('/') + u.PathAndQuery;
                    using var resp = await s_Client.GetAsync(target, HttpCompletionOption.ResponseHeadersRead);
                    responseCode = (long)resp.StatusCode;
                    using var stream = await resp.Content.ReadAsStreamAsync();
                    var ms = new MemoryStream();
                    var buf = new byte[16384];
                    int n;
                    while ((n = await stream.ReadAsync(buf, 0, buf.Length)) > 0)
                    {
                        ms.Write(buf, 0, n);
                        Interlocked.Add(ref m_Downloaded, n);
                    }
                    downloadHandler.m_Data = ms.ToArray();
                    if (responseCode >= 400) isHttpError = true;
                }
                else
                {
                    var path = url.StartsWith("file://") ? new Uri(url).LocalPath : url;
                    var bytes = await File.ReadAllBytesAsync(path);
                    downloadHandler.m_Data = bytes;
                    Interlocked.Add(ref m_Downloaded, bytes.Length);
                    responseCode = 200;
                }
            }
            catch (Exception ex) when (ex is IOException || ex is HttpRequestException || ex is UnauthorizedAccessException || ex is TaskCanceledException || ex is UriFormatException)
            {
                isNetworkError = true;
            }
        }

        /// <summary>
        /// Does nothing in this stub, so a request still in flight keeps running and Poll still
        /// completes it later. Unity's Dispose releases the request and its handlers.
        /// </summary>
        public void Dispose() { }
    }
}
