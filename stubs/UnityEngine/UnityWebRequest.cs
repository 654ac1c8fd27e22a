// Stand-in for the Unity engine's UnityWebRequest: SendWebRequest sends a real HTTP request
// through System.Net.Http and waits for its answer.
using System;
using System.Net.Http;
using System.Threading;

namespace UnityEngine.Networking
{
    public class UnityWebRequest
    {
        public enum Result
        {
            InProgress,
            Success,
            ConnectionError,
            ProtocolError
        }

        private static readonly HttpClient Client = new HttpClient { Timeout = Timeout.InfiniteTimeSpan };

        private readonly HttpRequestMessage Request;

        public int timeout;

        public bool isDone { get; private set; }

        public Result result { get; private set; }

        public string error { get; private set; }

        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        private UnityWebRequest(HttpRequestMessage request)
        {
            Request = request;
        }

        public static UnityWebRequest Get(string uri) =>
            new UnityWebRequest(new HttpRequestMessage(HttpMethod.Get, uri));

        /// <summary>
        /// StringContent sends the body as text/plain, not with the form content type Unity sets.
        /// </summary>
        public static UnityWebRequest PostWwwForm(string uri, string form) =>
            new UnityWebRequest(new HttpRequestMessage(HttpMethod.Post, uri) { Content = new StringContent(form) });

        public void SetRequestHeader(string name, string value)
        {
            if (!Request.Headers.TryAddWithoutValidation(name, value))
            {
                Request.Content.Headers.Remove(name);
                Request.Content.Headers.TryAddWithoutValidation(name, value);
            }
        }

        /// <summary>
        /// Blocks until the whole answer is read. Unity's SendWebRequest instead returns an async
        /// operation at once and completes later.
        /// </summary>
        public void SendWebRequest()
        {
            TimeSpan limit = timeout > 0 ? TimeSpan.FromSeconds(timeout) : Timeout.InfiniteTimeSpan;
            try
            {
                using (CancellationTokenSource cancel = new CancellationTokenSource(limit))
                using (HttpResponseMessage response = Client.SendAsync(Request, cancel.Token).GetAwaiter().GetResult())
                {
                    downloadHandler.text = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    result = response.IsSuccessStatusCode ? Result.Success : Result.ProtocolError;
                    if (!response.IsSuccessStatusCode)
                    {
                        error = "HTTP/1.1 " + (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (Exception ex)
            {
                result = Result.ConnectionError;
                error = ex.Message;
            }
            isDone = true;
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }
}
