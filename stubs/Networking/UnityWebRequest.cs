// Stand-in for UnityEngine.Networking's UnityWebRequest: a real HTTP form POST; GAME_SERVER_URL redirects it (Unity engine, not available from a registry).
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public string text { get; internal set; } = "";
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        // The setting: when set (e.g. "http://127.0.0.1:5123"), it replaces every request's scheme, host and port.
        public const string ServerUrlVariable = "GAME_SERVER_URL";
        /// <summary>
        /// Every request here gives up after a fixed 30 seconds and reports "Request timeout"; in
        /// Unity a timeout of 0, the default, means no time limit.
        /// </summary>
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };

        readonly WWWForm form;
        readonly CancellationTokenSource cancel = new CancellationTokenSource();
        Task task;
        volatile bool done;

        public string url { get; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        // A simulated frame that asks waits for the answer, so a run never depends on how fast frames are stepped.
        public bool isDone
        {
            get
            {
                // Unlike Unity, where isDone only reports progress and never blocks, this getter
                // waits on the calling thread until the POST has finished.
                if (!done && task != null) try { task.Wait(); } catch (AggregateException) { }
                return done;
            }
        }

        UnityWebRequest(string url, WWWForm form)
        {
            this.url = url;
            this.form = form;
        }

        public static UnityWebRequest Post(string uri, WWWForm form) => new UnityWebRequest(uri, form);

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (task == null) task = Task.Run(Send);
            return new UnityWebRequestAsyncOperation { webRequest = this };
        }

        internal static Uri Target(string url)
        {
            var uri = new Uri(url);
            var server = Environment.GetEnvironmentVariable(ServerUrlVariable);
            if (string.IsNullOrEmpty(server)) return uri;
            return new Uri(new Uri(server), uri.PathAndQuery);
        }

        async Task Send()
        {
            try
            {
                using var content = new FormUrlEncodedContent(form?.fields ?? new());
                using var response = await client.PostAsync(Target(url), content, cancel.Token);
                var bytes = await response.Content.ReadAsByteArrayAsync(cancel.Token);
                responseCode = (long)response.StatusCode;
                downloadHandler.text = System.Text.Encoding.UTF8.GetString(bytes);
                if (responseCode >= 400)
                {
                    error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}";
                    result = Result.ProtocolError;
                }
                else result = Result.Success;
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException || e is OperationCanceledException)
            {
                error = e is HttpRequestException ? "Cannot connect to destination host" : "Request timeout";
                result = Result.ConnectionError;
            }
            catch (Exception e)
            {
                error = e.Message;
                result = Result.DataProcessingError;
            }
            finally { done = true; }
        }

        public void Dispose()
        {
            if (!done) cancel.Cancel();
        }
    }
}
