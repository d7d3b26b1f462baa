/*
 * Fetches image lists from a local HTTP file server with UnityWebRequest. Depending on the entry
 * point, it either downloads each listed image as a Texture or hands back the parsed records as
 * ImageServerData. The component stores itself as the static instance in Awake. The caller must
 * run the IEnumerator methods as Unity coroutines, while GetWWWTextures starts its own coroutine
 * on this component. Each list reply is a JSON object whose values map to ImageServerData, image
 * paths combine NetManager's tableId with the record name, and results reach the caller only
 * through the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.Networking;
using LitJson;
using LordeTra.Command;
using System.Net.Sockets;

namespace LordeTra
{
    public class HttpManager : MonoBehaviour
    {
        class UpLoadFileClass
        {
            public string[] files;
            public string serialNum;
            public string format;
            public string url;
            public bool isUpload;
        }
        static HttpManager m_Me;

        /// <summary>
        /// Null until Awake runs; if more than one instance exists, the last one to wake replaces
        /// it.
        /// </summary>
        public static HttpManager me
        {
            get
            {
                return m_Me;
            }
        }
        bool isUploading = false;
        public bool uploading
        {
            get { return isUploading; }
        }

        public const string localHttpUrl = "http://127.0.0.1:3391/fileServer/";
        public const string localreadUrl = "http://127.0.0.1:3393/";

        private void Awake()
        {
            m_Me = this;
        }

        /// <summary>
        /// Requests the list, then downloads the listed images one at a time and reports them all
        /// in a single callback once every image has been tried. Without a callback the list is
        /// still requested and checked, but no image is fetched.
        /// </summary>
        IEnumerator GetPicList(string url, Action<bool, List<Texture>> get_PicList = null)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);

            yield return request.SendWebRequest();

            if (request.isDone)
            {
                // A transport error, or a body that is empty or not a JSON object, counts as failure.
                bool isError = !string.IsNullOrEmpty(request.error) || (request.downloadHandler.text == "{}");

                if (!isError)
                {
                    try
                    {
                        JsonData jsonData = JsonMapper.ToObject<JsonData>(request.downloadHandler.text);
                        // A parsed object that has a "result" key is also treated as failure, so
                        // only a map of image records reaches the download loop.
                        isError = jsonData.ContainsKey("result");
                    }
                    catch (Exception)
                    {
                        isError = true;
                    }
                }
                if (isError)
                {
                    if (get_PicList != null)
                    {
                        get_PicList(false, null);
                    }
                }
                else
                {
                    if (get_PicList != null)
                    {
                        // The body is parsed a second time here because the earlier parse only
                        // served the check.
                        JsonData jsonData = JsonMapper.ToObject<JsonData>(request.downloadHandler.text);
                        List<Texture> tempList = new List<Texture>();

                        foreach (String key in jsonData.Keys)
                        {
                            ImageServerData imageData = JsonMapper.ToObject<ImageServerData>(jsonData[key].ToJson());

                            string serverTableId = "" + LordeTra.MettingPro.NetManager.me.tableId;
                            string serverImageName = imageData.name.Replace('\\', '/');
                            // For example, a name of "sub\a.png" with tableId 12 gives
                            // "12/sub/a.png", which is appended to localreadUrl.
                            string fullpath = serverTableId + "/" + serverImageName;
                            WWW www = new WWW(localreadUrl + fullpath);
                            // Each yield waits for one download to end, so images arrive in
                            // sequence rather than in parallel.
                            yield return www;
                            if (www.isDone && string.IsNullOrEmpty(www.error))
                            {
                                tempList.Add(www.texture);
                            }
                            else
                            {
                                // A failed image is only logged and left out, so the list passed
                                // on can be shorter than the number of records.
                                Debug.Log("获取图片： " + www.url + "   出错：" + www.error);
                            }
                            www.Dispose();
                        }
                        get_PicList(true, tempList);
                    }
                }
            }
            // Reached on every path, including failure and the case with no callback.
            request.Dispose();
        }

        public IEnumerator GetPicList(int tableId, string imei, string type, Action<bool, List<Texture>> callback = null)
        {
            // With tableId 5, imei "abc" and type "img", the request goes to localHttpUrl +
            // "getPicList_5_abc_img".
            string url = string.Format("{0}getPicList_{1}_{2}_{3}", localHttpUrl, tableId, imei, type);
            // Yielding the inner enumerator runs it to its end inside the caller's coroutine.
            yield return GetPicList(url, callback);
        }

        public IEnumerator GetDefaultPicList(int tableId, Action<bool, List<Texture>> callback = null)
        {
            string url = string.Format("{0}getPicList_{1}", localHttpUrl, tableId);
            yield return GetPicList(url, callback);
        }

        /// <summary>
        /// Unlike the overloads above, this method starts the coroutine itself and returns at once.
        /// The callback receives the record list without any image download, and padId fills the
        /// second slot of the URL.
        /// </summary>
        public void GetWWWTextures(int tableId, string padId, Action<bool, List<ImageServerData>> callback = null)
        {
            string url = string.Format("{0}getPicList_{1}_{2}_images", localHttpUrl, tableId, padId);
            StartCoroutine(GetPicListWithDelay(url, callback));
        }

        IEnumerator GetPicListWithDelay(string url, Action<bool, List<ImageServerData>> get_PicList = null)
        {
            UnityWebRequest request = UnityWebRequest.Get(url);

            yield return request.SendWebRequest();

            if (request.isDone)
            {
                // Only a transport error counts as failure here; the empty-object and "result"
                // checks made by GetPicList are not applied.
                if (!string.IsNullOrEmpty(request.error))
                {
                    Debug.Log(string.Format("获取文件列表失败： {0}   ip:{1}", request.error, url));
                    if (get_PicList != null)
                    {
                        get_PicList(false, null);
                    }
                }
                else
                {
                    Debug.Log(string.Format("获取文件列表成功： {0}    ip:{1}", request.downloadHandler.text, url));
                    if (get_PicList != null)
                    {
                        JsonData jsonData = JsonMapper.ToObject<JsonData>(request.downloadHandler.text);
                        List<ImageServerData> tempList = new List<ImageServerData>();
                        // The keys themselves are discarded; each value, mapped to
                        // ImageServerData, is added to the list.
                        foreach (String key in jsonData.Keys)
                        {
                            ImageServerData imageData = JsonMapper.ToObject<ImageServerData>(jsonData[key].ToJson());

                            tempList.Add(imageData);
                        }
                        get_PicList(true, tempList);
                    }
                }
            }
            request.Dispose();
        }

    }
}
