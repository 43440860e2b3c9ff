// Stand-in for Unity's UnityEngine.Networking.UnityWebRequest: real HTTP through one shared HttpClient,
// run in the background while the host keeps running frames (Engine.BeginWork/EndWork), with the
// STANDIN_HOSTS setting pointing named hosts at local addresses; with STANDIN_OFFLINE=1 no request reaches a host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private CancellationTokenSource cancel;
        private volatile bool done;
        private long received, expected = -1;

        private readonly string url;
        private readonly string method;

        public int timeout;
        public UploadHandlerRaw uploadHandler;
        public DownloadHandler downloadHandler;

        private UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri, "GET") { downloadHandler = new DownloadHandler() };
        }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var upload = new UploadHandlerRaw(formData.data) { contentType = formData.headers["Content-Type"] };
            return new UnityWebRequest(uri, "POST") { uploadHandler = upload, downloadHandler = new DownloadHandler() };
        }

        public static UnityWebRequest Post(string uri, string postData)
        {
            var upload = new UploadHandlerRaw(System.Text.Encoding.UTF8.GetBytes(postData)) { contentType = "application/x-www-form-urlencoded" };
            return new UnityWebRequest(uri, "POST") { uploadHandler = upload, downloadHandler = new DownloadHandler() };
        }

        public bool isDone { get { return done; } }
        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public float downloadProgress
        {
            get { return done ? 1f : expected > 0 ? Interlocked.Read(ref received) / (float)expected : 0f; }
        }

        public void SetRequestHeader(string name, string value)
        {
            headers[name] = value;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var operation = new UnityWebRequestAsyncOperation(this);
            cancel = new CancellationTokenSource();
            // Offline, the request fails before SendWebRequest returns, with responseCode 0 and
            // without BeginWork, so it is never counted as pending work.
            if (Engine.Offline)
            {
                isNetworkError = true;
                error = "Cannot resolve destination host (STANDIN_OFFLINE=1)";
                done = true;
                return operation;
            }
            if (timeout > 0)
            {
                cancel.CancelAfter(TimeSpan.FromSeconds(timeout));
            }
            Engine.BeginWork();
            // Send runs on the thread pool and sets done, error and responseCode from there; its
            // finally block calls EndWork, pairing this BeginWork on success, failure and
            // cancellation alike.
            Task.Run(() => Send(cancel.Token));
            return operation;
        }

        public void Dispose()
        {
            // A pending send is cancelled and then reports the error "Request timeout", since Send
            // only checks whether its token was cancelled.
            if (cancel != null && !done)
            {
                cancel.Cancel();
            }
        }

        private async Task Send(CancellationToken token)
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), Redirect(url));
                if (uploadHandler != null)
                {
                    request.Content = new ByteArrayContent(uploadHandler.data ?? new byte[0]);
                    if (uploadHandler.contentType != null)
                    {
                        request.Content.Headers.TryAddWithoutValidation("Content-Type", uploadHandler.contentType);
                    }
                }
                foreach (var header in headers)
                {
                    if (!request.Headers.TryAddWithoutValidation(header.Key, header.Value) && request.Content != null)
                    {
                        request.Content.Headers.Remove(header.Key);
                        request.Content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    }
                }
                using (var response = await Client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, token))
                {
                    expected = response.Content.Headers.ContentLength ?? -1;
                    var body = new MemoryStream();
                    using (var stream = await response.Content.ReadAsStreamAsync(token))
                    {
                        var buffer = new byte[81920];
                        int count;
                        while ((count = await stream.ReadAsync(buffer, 0, buffer.Length, token)) > 0)
                        {
                            body.Write(buffer, 0, count);
                            Interlocked.Add(ref received, count);
                        }
                    }
                    responseCode = (long)response.StatusCode;
                    if (responseCode >= 400)
                    {
                        error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
                    }
                    if (downloadHandler != null)
                    {
                        downloadHandler.data = body.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                isNetworkError = true;
                error = token.IsCancellationRequested ? "Request timeout" : "Cannot connect to destination host: " + ex.Message;
            }
            finally
            {
                done = true;
                Engine.EndWork();
            }
        }

        /// <summary>
        /// STANDIN_HOSTS holds space-separated host=address entries; the first whose host matches,
        /// ignoring case, replaces the scheme, host and port while path and query stay; entries
        /// with nothing before '=' are skipped.
        /// </summary>
        private static string Redirect(string address)
        {
            var uri = new Uri(address);
            string setting = Environment.GetEnvironmentVariable("STANDIN_HOSTS") ?? string.Empty;
            foreach (string entry in setting.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int split = entry.IndexOf('=');
                if (split > 0 && string.Equals(entry.Substring(0, split), uri.Host, StringComparison.OrdinalIgnoreCase))
                {
                    var target = new Uri(entry.Substring(split + 1));
                    return new UriBuilder(uri) { Scheme = target.Scheme, Host = target.Host, Port = target.Port }.Uri.AbsoluteUri;
                }
            }
            return uri.AbsoluteUri;
        }
    }

    /// <summary>The AsyncOperation that SendWebRequest returns; done when the response is stored.</summary>
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        private readonly UnityWebRequest request;

        internal UnityWebRequestAsyncOperation(UnityWebRequest request)
        {
            this.request = request;
        }

        public override bool isDone { get { return request.isDone; } }
        public override float progress { get { return request.downloadProgress; } }
    }

    /// <summary>Holds the body a request received.</summary>
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
        public string text { get { return data == null ? string.Empty : System.Text.Encoding.UTF8.GetString(data); } }
    }

    /// <summary>A request body given as bytes, with its content type.</summary>
    public class UploadHandlerRaw
    {
        public UploadHandlerRaw(byte[] data)
        {
            this.data = data;
        }

        public byte[] data { get; private set; }
        public string contentType;
    }
}
