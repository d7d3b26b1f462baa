// Engine stand-in (Unity is not rebuilt): UnityWebRequest and WWW do real HTTP off the main thread;
// WWW.texture is a new Texture2D named after the downloaded file: the bytes are not decoded (the
// renderer is not rebuilt).
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal byte[] bytes;
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        public string error { get; private set; }
        volatile bool m_Done;
        public bool isDone { get { return m_Done; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() }; }

        /// <summary>Releases the downloaded body.</summary>
        public void Dispose() { downloadHandler = null; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
            new Thread(() =>
            {
                string err;
                downloadHandler.bytes = Fetch(url, out err);
                error = err;
                m_Done = true;
                // The operation is marked done from the download thread, whereas Unity completes a
                // request on the main thread.
                op.progress = 1;
                op.isDone = true;
            }) { IsBackground = true }.Start();
            return op;
        }

        /// <summary>One GET: the body, or null with the error text Unity gives.</summary>
        internal static byte[] Fetch(string url, out string error)
        {
            error = null;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Proxy = null;
                // The request gives up after ten seconds, whereas Unity's request has no time-out
                // unless one is set.
                req.Timeout = 10000;
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (Stream s = resp.GetResponseStream())
                using (MemoryStream m = new MemoryStream())
                {
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
            catch (WebException e)
            {
                HttpWebResponse resp = e.Response as HttpWebResponse;
                if (resp != null)
                {
                    error = "HTTP/1.1 " + (int)resp.StatusCode + " " + resp.StatusDescription;
                }
                else
                {
                    error = "Cannot connect to destination host";
                }
                // On an HTTP error status the body is dropped, so downloadHandler.text is empty,
                // whereas Unity keeps the server's error body alongside the error text.
                return null;
            }
            catch (Exception e)
            {
                error = e.Message;
                return null;
            }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    public class WWW : CustomYieldInstruction, IDisposable
    {
        public string url { get; private set; }
        public string error { get; private set; }
        volatile bool m_Done;
        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }

        /// <summary>Nothing to release: the downloaded bytes are not kept.</summary>
        public void Dispose() { }

        public WWW(string url)
        {
            this.url = url;
            new Thread(() =>
            {
                string err;
                UnityWebRequest.Fetch(url, out err);
                error = err;
                m_Done = true;
            }) { IsBackground = true }.Start();
        }

        /// <summary>A new texture named after the downloaded file; the bytes are not decoded.</summary>
        public Texture2D texture
        {
            get
            {
                return new Texture2D(2, 2) { name = Uri.UnescapeDataString(url.Substring(url.LastIndexOf('/') + 1)) };
            }
        }
    }
}
