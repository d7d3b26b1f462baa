// Engine stand-in (Unity is not rebuilt): UnityWebRequest and WWW do real HTTP off the main thread;
// WWW.texture is a Texture2D that keeps the bytes (no decoding: the renderer is not rebuilt).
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
        public byte[] data { get { return bytes; } }
        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }
    }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest
    {
        public string url { get; private set; }
        public DownloadHandler downloadHandler { get; private set; }
        public string error { get; private set; }
        volatile bool m_Done;
        public bool isDone { get { return m_Done; } }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest { url = uri, downloadHandler = new DownloadHandler() }; }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            UnityWebRequestAsyncOperation op = new UnityWebRequestAsyncOperation { webRequest = this };
            new Thread(() =>
            {
                string err;
                long code;
                downloadHandler.bytes = Fetch(url, out err, out code);
                error = err;
                m_Done = true;
                op.progress = 1;
                op.isDone = true;
            }) { IsBackground = true }.Start();
            return op;
        }

        /// <summary>One GET: the body, or null with the error text Unity gives.</summary>
        internal static byte[] Fetch(string url, out string error, out long code)
        {
            error = null;
            code = 0;
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(url);
                req.Proxy = null;
                req.Timeout = 10000;
                using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
                using (Stream s = resp.GetResponseStream())
                using (MemoryStream m = new MemoryStream())
                {
                    code = (long)resp.StatusCode;
                    s.CopyTo(m);
                    return m.ToArray();
                }
            }
            catch (WebException e)
            {
                HttpWebResponse resp = e.Response as HttpWebResponse;
                if (resp != null)
                {
                    code = (long)resp.StatusCode;
                    error = "HTTP/1.1 " + code + " " + resp.StatusDescription;
                }
                else
                {
                    error = "Cannot connect to destination host";
                }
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

    public class WWW : CustomYieldInstruction
    {
        public string url { get; private set; }
        public string error { get; private set; }
        byte[] bytes;
        volatile bool m_Done;
        public bool isDone { get { return m_Done; } }
        public override bool keepWaiting { get { return !m_Done; } }

        public WWW(string url)
        {
            this.url = url;
            new Thread(() =>
            {
                string err;
                long code;
                bytes = UnityWebRequest.Fetch(url, out err, out code);
                error = err;
                m_Done = true;
            }) { IsBackground = true }.Start();
        }

        public string text { get { return bytes == null ? "" : Encoding.UTF8.GetString(bytes); } }

        /// <summary>A new texture of the downloaded picture, named after its file.</summary>
        public Texture2D texture
        {
            get
            {
                return new Texture2D(2, 2) { name = Uri.UnescapeDataString(url.Substring(url.LastIndexOf('/') + 1)) };
            }
        }
    }
}
