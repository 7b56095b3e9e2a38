// Stand-ins for Unity's SceneManagement, Networking and EventSystems namespaces: called members only.
using System;
using System.Net;
using System.IO;

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Loads at the end of the frame: every object not kept is destroyed, then the player builds the scene.</summary>
        public static void LoadScene(string sceneName) { Engine.pending_scene = sceneName; }
    }
}

namespace UnityEngine.EventSystems
{
    // ShopScript imports this namespace and uses nothing from it.
    public interface IEventSystemHandler { }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data;
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation { }

    /// <summary>
    /// A real HTTP GET, but sent to this machine: the setting GAME_WEB_HOST (default 127.0.0.1:9, where
    /// nothing listens) replaces the scheme and host of every URL, so nothing leaves the machine.
    /// </summary>
    public class UnityWebRequest : IDisposable
    {
        string url;
        public bool chunkedTransfer;
        public bool isNetworkError, isHttpError, isDone;
        public DownloadHandler downloadHandler = new DownloadHandler();

        public static UnityWebRequest Get(string uri)
        {
            var original = new Uri(uri);
            string host = Environment.GetEnvironmentVariable("GAME_WEB_HOST") ?? "127.0.0.1:9";
            return new UnityWebRequest { url = "http://" + host + original.PathAndQuery };
        }

        /// <summary>Sends the request at once; the operation is done when it returns.</summary>
        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Proxy = null;
                request.Timeout = 5000;
                using (var response = request.GetResponse())
                using (var body = new MemoryStream())
                {
                    response.GetResponseStream().CopyTo(body);
                    downloadHandler.data = body.ToArray();
                }
            }
            catch (WebException e)
            {
                if (e.Response is HttpWebResponse) isHttpError = true; else isNetworkError = true;
                Debug.Log("Web request to " + url + " failed: " + e.Message);
            }
            isDone = true;
            return new UnityWebRequestAsyncOperation();
        }

        public void Dispose() { }
    }
}
