// Stand-in for the Unity engine (not Unity itself): a web request that hands the HTTP GET to
// .NET's HttpClient.
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        private static readonly HttpClient _client = new HttpClient();
        private readonly string _uri;

        private UnityWebRequest(string uri)
        {
            _uri = uri;
        }

        public bool isNetworkError { get; private set; }
        public string error { get; private set; }
        public DownloadHandler downloadHandler { get; } = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            return new UnityWebRequest(uri);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            return new UnityWebRequestAsyncOperation { task = Fetch() };
        }

        private async Task Fetch()
        {
            try
            {
                // An HTTP error status leaves error null and the body in text here, unlike Unity,
                // which sets isHttpError and an error message.
                HttpResponseMessage response = await _client.GetAsync(_uri);
                downloadHandler.text = await response.Content.ReadAsStringAsync();
            }
            catch (Exception exception)
            {
                isNetworkError = true;
                error = exception.Message;
            }
        }

        public void Dispose()
        {
        }
    }

    public class DownloadHandler
    {
        public string text { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
    }
}
