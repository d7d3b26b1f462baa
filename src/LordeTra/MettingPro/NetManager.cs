/*
 * Holds the program's table id and its list of PQMLSocket connections, and passes ticks, boot-time
 * command parsing and outgoing messages on to them. It is a plain class with a lazily created
 * instance, so it starts its setup coroutine on CameraDeviceMgr.instance. After a short wait the
 * setup fixes the table id, seeds the table's file-server folder, stores the id in PlayerPrefs,
 * closes any old sockets and opens one socket to the local host. SetDefaultFiles also copies files
 * between the default-content folder and the table folder to reset or save the table's content.
 */
using LordeTra.Command;
using LordeTra.MettingPro;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using LitJson;
using UnityEngine;

namespace LordeTra.MettingPro
{
    public class NetManager
    {
        private static NetManager m_Me = null;
        public static NetManager me
        {
            get
            {
                if (m_Me == null)
                {
                    m_Me = new NetManager();
                }
                return m_Me;
            }
        }

        private NetManager()
        {
        }

        /// <summary>
        /// Null until setup runs. Every sender checks for null before use, and Close leaves the
        /// list empty but not null.
        /// </summary>
        public List<PQMLSocket> PqmlSockets = null;
        /// <summary>
        /// Unity does not call this class, so its owner must call Update each frame; dt is handed
        /// to each socket unchanged.
        /// </summary>
        public void Update(float dt)
        {
            if (PqmlSockets != null)
            {
                foreach (var socket in PqmlSockets)
                {
                    socket.Update(dt);
                }
            }
        }
        /// <summary>
        /// Gives each open socket the chance to parse its queued commands; does nothing before
        /// setup.
        /// </summary>
        public void ParseCommandsByBoot()
        {
            if (PqmlSockets != null)
            {
                foreach (var socket in PqmlSockets)
                {
                    socket.ParseCommandsByBoot();
                }
            }

        }

        /// <summary>
        /// Read by SetDefaultFiles and by HttpManager and PadMgr when they build paths and URLs.
        /// GetPlatFormInfo overwrites it from its serial string before its own calls use it.
        /// </summary>
        public int tableId = 789456123;

        public bool isOnline
        {
            get
            {
                return true;
            }
        }
        public void InitNetwork(string ip, int port, Action action = null)
        {
            // NetManager is not a MonoBehaviour, so the coroutine runs on CameraDeviceMgr.instance
            // and stops if that object is destroyed or deactivated.
            CameraDeviceMgr.instance.StartCoroutine(GetPlatFormInfo(ip, port, action));
        }

        IEnumerator GetPlatFormInfo(string ip, int port, Action action = null)
        {
            string tableSerialNum = "789456123";
            // Setup starts 0.2 seconds after the call, so the socket list stays null until then.
            yield return new WaitForSeconds(.2f);
#region 获取IP信息
            if (!string.IsNullOrEmpty(tableSerialNum))
            {
                tableId = int.Parse(tableSerialNum);
                // Called with default arguments, so it only acts when the table folder does not
                // exist yet.
                SetDefaultFiles();
                string oldTableId = PlayerPrefs.GetString("pq_table_id");
                // The id is written and saved only when it differs from the stored one.
                if(oldTableId != tableId.ToString())
                {
                    PlayerPrefs.SetString("pq_table_id", tableId.ToString());
                    PlayerPrefs.Save();
                }

                #region 双连接方式
                // Closing first means a repeated InitNetwork replaces the old connections instead
                // of adding to them.
                Close();
                PqmlSockets = new List<PQMLSocket>();

                PQMLSocket localPqmlSocket = new PQMLSocket();
                localPqmlSocket.isLocalServer = true;
                // The socket always connects to the local host on the given port.
                localPqmlSocket.InitNetwork("127.0.0.1", port);

                PqmlSockets.Add(localPqmlSocket);
                #endregion

                // The callback runs only after the socket list exists, so it can use the senders;
                // an empty serial skips both setup and callback.
                if (action != null)
				{
					action.Invoke();
				}
			}
#endregion
        }
        private const string defaultContentDir = "/DefaultContent";
        /// <summary>
        /// Works in three cases. If the table folder is missing, it is created and filled from
        /// DefaultContent. If it exists and needSetDefaultFiles is true, a null newFiles wipes the
        /// table folder and refills it from DefaultContent, while any non-null newFiles wipes
        /// DefaultContent and copies the table folder into it. Only whether newFiles is null
        /// matters, only top-level files are handled, and call runs only in that second case.
        /// </summary>
        public void SetDefaultFiles(string newFiles = null, bool needSetDefaultFiles = false, Action call = null)
        {
            // Both folders hang off the process working directory, so they depend on where the
            // program is started.
            string defaultFilePath = System.Environment.CurrentDirectory + defaultContentDir;
            string fileServerDirectory = System.Environment.CurrentDirectory + "/nginx/html/img/" + tableId;
            if (!Directory.Exists(fileServerDirectory))
            {
                //判断如果是第一次第一次运行
                Directory.CreateDirectory(fileServerDirectory);

                string[] files = Directory.GetFiles(defaultFilePath);
                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file);
                    // Copying with overwrite means a file name already present in the target is
                    // replaced.
                    File.Copy(file, fileServerDirectory + "/" + fileName, true);
                }
            }
            else if (needSetDefaultFiles)
            {
                //需要重置内容

                if (newFiles == null)
                {
                    //新建桌膜上传文件
                    string[] files = Directory.GetFiles(fileServerDirectory);
                    foreach (string file in files)
                    {
                        // The target is emptied first so no file left over from the old content
                        // survives the refill.
                        File.Delete(file);
                    }

                    files = Directory.GetFiles(defaultFilePath);
                    foreach (string file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        File.Copy(file, fileServerDirectory + "/" + fileName, true);
                    }
                }
                else
                {
                    //保存当前内容
                    string[] files = Directory.GetFiles(defaultFilePath);
                    foreach (string file in files)
                    {
                        File.Delete(file);
                    }

                    files = Directory.GetFiles(fileServerDirectory);
                    foreach (string file in files)
                    {
                        string fileName = Path.GetFileName(file);
                        File.Copy(file, defaultFilePath + "/" + fileName, true);
                    }
                }
                if (call != null)
                {
                    call.Invoke();
                }
            }
        }
        /// <summary>
        /// Closes each socket and empties the list; safe to call before setup, when the list is
        /// null.
        /// </summary>
        public void Close()
        {
            if (PqmlSockets != null)
            {
                foreach (var socket in PqmlSockets)
                {
                    socket.Close();
                }
                // Clear keeps the list instance, so callers check for an empty list as well as null.
                PqmlSockets.Clear();
            }
        }
        public void BroadcastVideoState(JsonData jsonData)
        {
            if (PqmlSockets == null || PqmlSockets.Count == 0)
            {
                return;
            }
            // Only the first socket receives the video state.
            PqmlSockets[0].BroadcastVideoState(jsonData);
        }

        public void SendTableFlag()
		{
            // Unlike the broadcasts, the table flag goes to every socket in the list.
            if (PqmlSockets == null)
            {
                return;
            }
            foreach (var socket  in PqmlSockets)
			{
                socket.SendTableFlag();
			}
        }

        /// <summary>
        /// Shared by the three senders below; each builds a one-key object and it goes out through
        /// the first socket only.
        /// </summary>
        private void BroadcastMsgToOnlinePhone(JsonData data)
        {
            if (PqmlSockets == null || PqmlSockets.Count == 0)
            {
                return;
            }
            PqmlSockets[0].BroadcastMsgToOnlinePhone(data);
        }

        public void SendToClient2Small()
        {
            JsonData data = new JsonData();
            data["tosmall"] = 1;
            BroadcastMsgToOnlinePhone(data);
        }

		public void SendToClientReset(string reset)
        {
            JsonData data = new JsonData();
            // The caller's string becomes the key, so reset "abc" sends {"abc":1}.
            data[reset] = 1;
            BroadcastMsgToOnlinePhone(data);
        }

        public void SendToPhoneShow(int state)
        {
            JsonData data = new JsonData();
            // The state is sent as the value, so state 2 sends {"checkstanding":2}.
            data["checkstanding"] = state;
            BroadcastMsgToOnlinePhone(data);
        }

        /// <summary>
        /// 向某一个手机发送数据
        /// </summary>
        /// <param name="data"></param>
        /// <param name="phoneId"></param>
        public void SendToClientByNet( JsonData data, int phoneId)
        {
            if (PqmlSockets == null || PqmlSockets.Count == 0)
            {
                return;
            }
            // The id -999 always goes through the first socket.
            if (phoneId != -999)
            {
                // Ids above 5000 pick the second socket and all other ids the first. For example,
                // 5001 uses index 1 and 42 uses index 0.
                int index = phoneId > 5000 ? 1 : 0;
                PqmlSockets[index].SendToClientByNet(data, phoneId);
            }
            else
            {
                PqmlSockets[0].SendToClientByNet(data, phoneId);
            }
        }
    }
}
