// Stand-in for UnityEngine.Networking.UnityWebRequest and its handlers (Unity engine): real HTTP through
// HttpClient. SendWebRequest returns an AsyncOperation that completes on the main thread, in the frame
// after the response (or the failure) arrives.
// Host map: before sending, a request whose host is a key of UnityWebRequest.HostOverrides (exact, or
// "*.suffix" for any host under suffix) goes to the mapped base instead: the base's scheme, host,
// port and path prefix, then the original path and query. The program fills it from its settings, e.g.
// HostOverrides["downloads.example"] = new Uri("http://127.0.0.1:8080/"); URLs in the code stay as written.
// The map stands for the machine's name resolution: the process's HttpClient requests (the app's own
// calls) follow it too, each mapped as it is sent (seen through the HTTP handler's diagnostic events).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class DownloadHandler : IDisposable
    {
        public byte[] data { get; internal set; }
        /// <summary>
        /// Unlike Unity, which picks the text encoding from the charset in the response's
        /// Content-Type and falls back to UTF-8, this stub always decodes the bytes as UTF-8.
        /// </summary>
        public string text => data == null ? null : Encoding.UTF8.GetString(data);
        public void Dispose() { }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) => this.data = data;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        public static readonly Dictionary<string, Uri> HostOverrides = new Dictionary<string, Uri>(StringComparer.OrdinalIgnoreCase);
        static readonly HttpClient s_Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        static UnityWebRequest() => DiagnosticListener.AllListeners.Subscribe(new HttpClientHostMap());

        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        CancellationTokenSource m_Cts;
        bool m_Aborted;
        Result m_Result;
        string m_Error;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) => this.url = url;
        public UnityWebRequest(string url, string method) : this(url) => this.method = method;
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method)
        {
            this.downloadHandler = downloadHandler;
            this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, "DELETE");
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, "HEAD");
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(string uri, byte[] bodyData) =>
            new UnityWebRequest(uri, "PUT", new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData) { contentType = "application/octet-stream" });
        public static UnityWebRequest Post(string uri, string postData, string contentType) =>
            new UnityWebRequest(uri, "POST", new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")) { contentType = contentType });

        public string url { get; set; }
        public string method { get; set; } = "GET";
        public int timeout { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public bool isDone { get; private set; }
        public long responseCode { get; private set; }
        public Result result => isDone ? m_Result : Result.InProgress;
        public string error => isDone ? m_Error : null;
        public bool isNetworkError => result == Result.ConnectionError;
        public bool isHttpError => result == Result.ProtocolError;

        /// <summary>
        /// Unlike Unity, which throws InvalidOperationException once the request has been sent,
        /// this stub never checks the request's state, so a header set after SendWebRequest is not
        /// refused.
        /// </summary>
        public void SetRequestHeader(string name, string value) => m_RequestHeaders[name] = value;
        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Cts != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its method cannot be called again");
            m_Cts = new CancellationTokenSource();
            if (timeout > 0) m_Cts.CancelAfter(TimeSpan.FromSeconds(timeout));
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            var target = Uri.TryCreate(url, UriKind.Absolute, out var uri) ? Map(uri) : null;
            Task.Run(() => Send(target)).ContinueWith(_ => EngineLoop.Post(() => { isDone = true; op.Complete(); }));
            return op;
        }

        async Task Send(Uri target)
        {
            try
            {
                using var message = new HttpRequestMessage(new HttpMethod(method), target ?? throw new UriFormatException());
                if (uploadHandler != null)
                {
                    message.Content = new ByteArrayContent(uploadHandler.data ?? Array.Empty<byte>());
                    if (uploadHandler.contentType != null) message.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                }
                foreach (var h in m_RequestHeaders)
                    if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value) && message.Content != null)
                    {
                        message.Content.Headers.Remove(h.Key);
                        message.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                using var response = await s_Client.SendAsync(message, m_Cts.Token);
                responseCode = (long)response.StatusCode;
                m_ResponseHeaders = response.Headers.Concat(response.Content.Headers)
                    .GroupBy(h => h.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(g => g.Key, g => string.Join(", ", g.SelectMany(h => h.Value)), StringComparer.OrdinalIgnoreCase);
                var body = await response.Content.ReadAsByteArrayAsync(m_Cts.Token);
                if (downloadHandler != null) downloadHandler.data = body;
                m_Result = responseCode >= 400 ? Result.ProtocolError : Result.Success;
                if (responseCode >= 400) m_Error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
            }
            catch (OperationCanceledException)
            {
                Fail(m_Aborted ? "Request aborted" : "Request timeout");
            }
            catch (HttpRequestException e)
            {
                Fail(e.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host" : "Cannot connect to destination host");
            }
            catch (Exception e)
            {
                Fail(e is UriFormatException ? "Malformed URL" : e.Message);
            }
        }

        void Fail(string message)
        {
            m_Result = Result.ConnectionError;
            m_Error = message;
        }

        internal static Uri Map(Uri uri)
        {
            string host = uri.Host;
            if (!HostOverrides.TryGetValue(host, out var to))
                for (int i = host.IndexOf('.'); i >= 0 && to == null; i = host.IndexOf('.', i + 1))
                    HostOverrides.TryGetValue("*" + host.Substring(i), out to);
            return to == null ? uri : new Uri(to.GetLeftPart(UriPartial.Path).TrimEnd('/') + uri.PathAndQuery);
        }

        public void Abort()
        {
            if (m_Cts == null || isDone) return;
            m_Aborted = true;
            m_Cts.Cancel();
        }

        public void Dispose()
        {
            Abort();
            downloadHandler?.Dispose();
            uploadHandler?.Dispose();
        }
    }

    // Points each HttpClient request at the host map's address before it is sent.
    sealed class HttpClientHostMap : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
    {
        public void OnNext(DiagnosticListener listener)
        {
            if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, name => name == "System.Net.Http.Request");
        }

        public void OnNext(KeyValuePair<string, object> e)
        {
            if (e.Value?.GetType().GetProperty("Request")?.GetValue(e.Value) is HttpRequestMessage request && request.RequestUri != null)
                request.RequestUri = UnityWebRequest.Map(request.RequestUri);
        }

        public void OnError(Exception error) { }
        public void OnCompleted() { }
    }
}
