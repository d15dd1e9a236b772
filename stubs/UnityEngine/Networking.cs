// Stand-in for the Unity engine (not Unity itself): UnityWebRequest handing on to System.Net.Http.
// Sending blocks until the answer is in; the coroutine resumes on the next frame.
using System;
using System.IO;
using System.Net.Http;
using System.Text;

namespace UnityEngine.Networking
{
    public class UploadHandler
    {
        public byte[] data;
    }

    public class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }

    public class DownloadHandler
    {
        public byte[] data;
        public string text => data is null ? "" : Encoding.UTF8.GetString(data);
    }

    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Each request here gives up after five seconds and reports a network error; Unity's
        /// requests have no timeout unless one is set.
        /// </summary>
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
        public string url, method;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public long responseCode;
        public string error;
        public bool isHttpError, isNetworkError;

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var request = new HttpRequestMessage(new HttpMethod(method), url);
                request.Headers.ConnectionClose = true;
                if (uploadHandler != null) request.Content = new ByteArrayContent(uploadHandler.data);
                using var response = client.Send(request);
                responseCode = (long)response.StatusCode;
                var body = new MemoryStream();
                response.Content.ReadAsStream().CopyTo(body);
                if (downloadHandler != null) downloadHandler.data = body.ToArray();
                isHttpError = responseCode >= 400;
                if (isHttpError) error = "HTTP/1.1 " + responseCode + " " + response.ReasonPhrase;
            }
            catch (Exception e) when (e is HttpRequestException || e is OperationCanceledException || e is UriFormatException)
            {
                isNetworkError = true;
                error = e.Message;
            }
            return new UnityWebRequestAsyncOperation();
        }

        /// <summary>
        /// Does nothing here; Unity's Dispose also disposes the request's handlers.
        /// </summary>
        public void Dispose() { }
    }
}
