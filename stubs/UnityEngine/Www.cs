// Stand-in for the Unity engine: WWW, a real HTTP request run on a background thread, and the
// UnityEngine.Networking namespace that src imports.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Starts a GET (or a POST of postData with the headers) at construction; yield it in a coroutine
    /// to wait for isDone. text is the body (also of a non-2xx answer; "" on failure); error is null
    /// for a 2xx answer, else the status ("404 Not Found") or the failure. A URL with no scheme is
    /// http://. Fails at once while Engine.NetworkOn is false. Timeouts are 10 s.
    /// </summary>
    public class WWW : IDisposable
    {
        private const string Offline = "Cannot connect to destination host: the network is off";
        private volatile bool finished;
        private volatile HttpWebRequest request;
        private string body = "";
        private string failure;
        private Texture2D image;

        public WWW(string url, byte[] postData = null, Dictionary<string, string> headers = null)
        {
            this.url = url ?? "";
            if (!Engine.NetworkOn) Finish(new byte[0], Offline);
            else new Thread(() => Run(postData, headers)) { IsBackground = true, Name = "WWW" }.Start();
        }

        public string url { get; }
        public bool isDone => finished;
        public string text => finished ? body : "";
        public string error => finished ? failure : null;

        /// <summary>A blank 1x1 placeholder named by the URL; nothing decodes images.</summary>
        public Texture2D texture => Engine.Locked(() => image = image ?? new Texture2D(1, 1) { name = url });

        public void Dispose() => request?.Abort();

        private void Run(byte[] postData, Dictionary<string, string> headers)
        {
            byte[] raw = new byte[0];
            string message = null;
            try
            {
                Uri uri = new Uri(url.Contains("://") ? url : "http://" + url);
                HttpWebRequest http = request = (HttpWebRequest)WebRequest.Create(uri);
                http.Timeout = http.ReadWriteTimeout = 10000;
                if (uri.IsLoopback) http.Proxy = null;
                foreach (KeyValuePair<string, string> header in headers ?? new Dictionary<string, string>())
                {
                    if (header.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) http.ContentType = header.Value;
                    else http.Headers[header.Key] = header.Value;
                }
                if (postData != null)
                {
                    http.Method = "POST";
                    http.ContentLength = postData.Length;
                    using (Stream stream = http.GetRequestStream())
                    {
                        stream.Write(postData, 0, postData.Length);
                    }
                }
                using (HttpWebResponse response = (HttpWebResponse)http.GetResponse())
                {
                    raw = Read(response);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse response)
            {
                message = (int)response.StatusCode + " " + response.StatusDescription;
                try
                {
                    raw = Read(response);
                }
                catch (Exception)
                {
                }
                response.Close();
            }
            catch (Exception e)
            {
                message = e.Message;
            }
            Finish(raw, message);
        }

        private static byte[] Read(HttpWebResponse response)
        {
            using (Stream stream = response.GetResponseStream())
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        private void Finish(byte[] raw, string message)
        {
            bool online = Engine.NetworkOn;
            body = online ? new UTF8Encoding(false).GetString(raw).TrimStart('\uFEFF') : "";
            failure = online ? message : message ?? Offline;
            finished = true;
        }
    }
}

namespace UnityEngine.Networking
{
    /// <summary>Nothing of UnityEngine.Networking is used by src; this keeps its using directive valid.</summary>
    internal static class NamespaceMarker
    {
    }
}
