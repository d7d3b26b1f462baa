/*
 * Holds one TCP connection and turns its incoming frames into JSON commands, queued per sender id
 * for the main thread. InitNetwork resets all state and calls Connect, whose thread starts an
 * async connect. EndConnect then loops on the callback thread, reading a 6-byte header and a UTF-8
 * body for each frame and queuing the parsed body. Update retries the connection while offline and
 * sends the table id once per connection. ParseCommandsByBoot drains the queues and dispatches
 * them. Both threads share the commands dictionary, so every access to it locks it. Outgoing JSON
 * has no header; each message ends with the text pqend instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LitJson;
using UnityEngine;
using System.Text;


namespace LordeTra.MettingPro
{
    using LordeTra.Command;

    // 只要是网络层的数据，都在这个pql收到； 数据可以缓存起来
    public class PQMLSocket
    {
        /// <summary>
        /// True once InitNetwork has made a client with a socket; it does not say whether the
        /// socket is connected.
        /// </summary>
        public bool isInited { get { return tcpClient != null && tcpClient.Client != null; } }
        private TcpClient tcpClient = null;

        #region 事件模型

        public delegate void ParseCommand(Command data);
        /// <summary>
        /// The events are static, so their handlers are shared by every instance. Phone commands
        /// are handled only while parsePhoneCommandEvent has a subscriber, and pad commands only
        /// while parsePadCommandEvent has one.
        /// </summary>
        public static event ParseCommand parsePhoneCommandEvent,parsePadCommandEvent;

        #endregion 

        #region TCP连接部分
        /// <summary>
        /// Poll with SelectRead is true when data is readable or the peer has closed. True together
        /// with zero bytes available therefore means a closed peer. That case, or a socket that is
        /// not Connected, reads as offline. Each read can block for up to 1000 microseconds.
        /// </summary>
        private bool m_IsOnline
        {
            get
            {
                if (!isInited)
                    return false;
                return !((tcpClient.Client.Poll(1000, SelectMode.SelectRead) && (tcpClient.Client.Available == 0)) || !tcpClient.Client.Connected);
            }
        }

        public bool isOnline { get { return m_IsOnline; } }

        // 是启动网络服务
        public bool isLocalServer = false;
        private byte[] receivedCacheBuffer = null;
        // 当前缓存数组的游标，指向下一个存在点
        private int curCacheIndex = 0; 
        /// <summary>
        /// Size of receivedCacheBuffer, which InitNetwork allocates anew on each call.
        /// </summary>
        private int maxCacheLength = 1024;
        private int parseCommandStart = 0;
        private int lastCacheSize = 0;
        private int lastCacheLength = 0;
        

        /// <summary>
        /// 连接信息
        /// </summary>
        string m_ip;
        int m_port;

        //--------------------------//

        System.Text.StringBuilder receivedBuffer;
        /// <summary>
        /// A stateful UTF-8 decoder keeps the leading bytes of a character split across two Receive
        /// calls and decodes the character once its remaining bytes arrive.
        /// </summary>
        Decoder bodyDecoder;
        int totalLength;

        /// <summary>
        /// Header layout as EndConnect reads it: bytes 0-1 hold the sender id and bytes 4-5 hold
        /// the body length; bytes 2-3 are received but not used.
        /// </summary>
        const int headerSize = 6;
        byte[] headerBuffer;

        /// <summary>
        /// Set just before BeginConnect and cleared when EndConnect runs, so Update does not start
        /// a second connect while one is pending.
        /// </summary>
        bool isConnecting;

        /// <summary>
        /// 初始化网络连接
        /// </summary>
        /// <param name="ip">Ip address.</param>
        /// <param name="port">Port.</param>
        public void InitNetwork(string ip = "", int port =0 ,Action initcallback=null)
        {
            // Any previous client is closed first; ReConnect also reaches this method with the
            // stored address.
            if (tcpClient != null && tcpClient.Client != null) 
            {
                tcpClient.Close ();
            }

            // A new client and a new IPv4 TCP socket are made on each call, since a closed socket
            // cannot connect again.
            tcpClient = new TcpClient();

                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                tcpClient.Client = socket;
            // With isLocalServer set, the ip argument is ignored and the loopback address is used,
            // on reconnects as well.
            if (isLocalServer)
            {
                m_ip = "127.0.0.1";
            }
            else
            {
                m_ip = ip;
            }
            m_port = port;
            time = 0;
            receivedCacheBuffer = new byte[maxCacheLength];
            curCacheIndex = 0;
            receivedBuffer = new System.Text.StringBuilder();
            bodyDecoder = Encoding.UTF8.GetDecoder();
            // Replacing the dictionary drops commands still queued and forgets every sender id,
            // which is also BroadcastMsgToOnlinePhone's list of recipients.
            commands = new Dictionary<int, Queue<JsonData>>();
            headerBuffer = new byte[headerSize];
            // initcallback runs after the state reset and before the connect attempt starts.
            if(initcallback!=null)
            {
                initcallback();
            }
            Connect();
        }

        Thread connect_t;
        // 连接服务器
        void Connect()
        {
            // A previously started connect thread is aborted and replaced, so only one is tracked
            // at a time.
            if (connect_t != null && connect_t.ThreadState != ThreadState.Aborted)
            {
                connect_t.Abort ();
                connect_t = null;
            }
            connect_t = new Thread(Connect_T);
            connect_t.Start();
        }

        void ReConnect()
        {
            try
            {
                // Reuses the stored address and port; initcallback is not passed again.
                InitNetwork(m_ip,m_port);
            }
            catch (Exception e)
            {
                Debug.Log("连接异常： " + e.Message);
            }
        }

        /// <summary>
        /// 网络连接线程
        /// </summary>
        void Connect_T()
        {
            try
            {
                // Parse accepts only a literal address, not a host name. A bad value throws before
                // isConnecting is set, and the exception is only logged.
                IPAddress ipAddr = IPAddress.Parse(m_ip);
                IPEndPoint ipEndPoint = new IPEndPoint(ipAddr, m_port);
                // Clearing sendFlag makes Update send the table id again once this connection is
                // up.
                sendFlag = false;
                isConnecting = true;
                // Returns at once; EndConnect runs later on a system callback thread, so this
                // thread ends right away.
                tcpClient.Client.BeginConnect(ipEndPoint, new AsyncCallback(EndConnect), tcpClient.Client);
            }
            catch (Exception e)
            {
               Debug.LogError(string.Format("接收异常：:{0}\n{1}", string.Empty, e.Message));
               Debug.LogError(string.Format("接收异常：:{0}\n{1}", string.Empty, e.StackTrace));
            }
        }

        // 连接完成后循环接收数据
        void EndConnect(IAsyncResult ar)
        {
            try
            {
                // Cleared before anything can throw, so Update can retry after a failed connect.
                isConnecting = false;
                if (ar == null) return;

                Socket client = ar.AsyncState as Socket;
                if (client == null) return;

                // Throws if the connect failed; the catch below rethrows it on the callback
                // thread.
                client.EndConnect(ar);

                // Each pass reads exactly one frame. The loop ends when the connection reads
                // offline, or when a zero-byte Receive throws out of it.
                while (m_IsOnline)
                {
                    Array.Clear(headerBuffer, 0, headerSize);
                    // Clears the body text left from the previous frame.
                    receivedBuffer.Remove(0, receivedBuffer.Length);
                    int left = headerSize;
                    while (ParseHeader(headerSize, ref left) != 0) ;
                    // The header loop above repeats until all 6 bytes have arrived, since one
                    // Receive may return fewer. BitConverter reads in the machine's byte order,
                    // little-endian on common hardware. For example, bytes 3,0,x,x,10,0 give
                    // sender id 3 and a 10-byte body.
                    ushort headId = BitConverter.ToUInt16(headerBuffer, 0);
                    UInt16 length = BitConverter.ToUInt16(headerBuffer, 4);
                    // A zero length skips the body reads, and the empty text that results skips
                    // the queuing.
                    left = length;
                    while (length > 0 && ParseBody(length, ref left) != 0) ;
                    if (receivedBuffer.Length > 0)
                    {
                        ParseJsonCommand(headId, receivedBuffer.ToString());
                    }

                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Receives into headerBuffer at offset total - left, so a partial read continues where the
        /// last one stopped. For example, with total 6 and a first read of 4 bytes, left becomes 2
        /// and the next read fills offsets 4 and 5. Returns 0 when the header is complete.
        /// </summary>
        int ParseHeader(int total, ref int left)
        {
            int length = tcpClient.Client.Receive(headerBuffer, (total - left), left, SocketFlags.None);
            // Receive returning 0 means the peer closed; the exception ends the receive loop in
            // EndConnect.
            if (length == 0) throw new SocketException((int)SocketError.ConnectionReset);
            left -= length;
            return left;
        }



        /// <summary>
        /// Reads up to left bytes and appends their decoded text. bodyDecoder carries an incomplete
        /// UTF-8 sequence into the next call, so a character split across reads is not garbled.
        /// </summary>
        int ParseBody(int total, ref int left)
        {
            byte[] tmpBuffer = new byte[left];
            int length = tcpClient.Client.Receive(tmpBuffer, 0, left, SocketFlags.None);
            if (length == 0) throw new SocketException((int)SocketError.ConnectionReset);
            // GetMaxCharCount is an upper bound that makes chars large enough; only the count
            // GetChars returns is appended.
            char[] chars = new char[Encoding.UTF8.GetMaxCharCount(length)];
            receivedBuffer.Append(chars, 0, bodyDecoder.GetChars(tmpBuffer, 0, length, chars, 0));
            left -= length;
            return left;
        }

        /// <summary>
        /// Frames that arrive while CameraDeviceMgr.instance is null are dropped. The header's
        /// sender id is the queue key, so commands from one sender keep their order.
        /// </summary>
        void ParseJsonCommand(int headId, string str)
        {
            if (CameraDeviceMgr.instance != null)
            {
                // Parsing runs on the receive thread outside the lock, and a body that is not
                // valid JSON throws here, which ends the receive loop.
                JsonData json = JsonMapper.ToObject<JsonData>(str);
                lock (commands)
                {
                    if (!commands.ContainsKey(headId))
                    {
                        commands.Add(headId, new Queue<JsonData>());
                    }
                    commands[headId].Enqueue(json);
                }
            }
        }

        // 发送给客户端

        public void SendToClientByNet(JsonData jsonData,int sendToId)
        {
            // Builds {"table":{"sendToId":id,"message":data}}.
            JsonData table = new JsonData();
            table["sendToId"] = sendToId;


            table["message"] = jsonData;

            JsonData real = new JsonData();
            real["table"] = table;
            Send(real);
        }

        // 发送给所有手机端  
        public void BroadcastVideoState(JsonData jsonData)
        {
            // Builds {"table_brocast":data}, which has no recipient id.
            JsonData table = new JsonData();
            table["table_brocast"] = jsonData;
            Send(table);
        }

        #endregion

        #region Send Receive

        /// <summary>
        /// 发送Json字符串
        /// </summary>
        /// <param name="jsonData"></param>
        public void Send(JsonData jsonData)
        {
            // Messages are dropped while offline; nothing is kept to send later.
            if (!m_IsOnline)
                return;


            string str = jsonData.ToJson();

            SendStr(str);
        }


        void SendStr(string str)
        {
            // The literal pqend marks the end of each outgoing message, because no length header
            // is sent.
            str += "pqend";
            byte[] bytes = Encoding.UTF8.GetBytes(str);
            // Checked again because the link can drop between Send's check and this point.
            if (m_IsOnline)
            {
                tcpClient.Client.Send(bytes);
            }
        }

        #endregion


        #region Update and Heart Beat

        /// <summary>
        /// Seconds counted while offline; reset at each reconnect attempt and in InitNetwork.
        /// </summary>
        float time = 0;
        float timeInterval = 4f;
        bool sendFlag;
        /// <summary>
        /// 心跳逻辑
        /// </summary>
        public void Update(float dt)
        {
            // Meant to be called once per frame with the frame time. While offline, a reconnect
            // starts once more than 4 seconds have accumulated, unless a connect is pending; at dt
            // 0.02 that is about every 200 calls.
            if (!m_IsOnline)
            {
                time += dt;
                if (time > timeInterval)
                {
                    time = 0;
                    if(!isConnecting)
                    {
                        Debug.Log("尝试连接服务器 :     " + m_ip);
                        ReConnect();
                    }
                    
                }
            }
            else
            {
                // Connect_T clears sendFlag, so the table id goes out once for each successful
                // connection.
                if(!sendFlag)
                {
                    Debug.Log("连接服务器成功，发送桌子序列号： "+NetManager.me.tableId+"  ip:  "+m_ip);
                    sendFlag = true;
                    SendTableFlag();
                }
            }

        }

        #endregion


        #region 处理Json的Command


        /// <summary>
        /// Keyed by the header's sender id. Keys are added in ParseJsonCommand and disappear only
        /// when InitNetwork replaces the dictionary.
        /// </summary>
        Dictionary<int, Queue<JsonData>> commands;  // 解析的命令系统

        /// <summary>
        /// Main-thread entry point. Handlers run under the commands lock, so the receive thread
        /// waits at its next enqueue until they return.
        /// </summary>
        public void ParseCommandsByBoot()
        {
                ParseCommandsInMain();
        }

        /// <summary>
        /// 每帧调用。
        /// </summary>
        void ParseCommandsInMain()
        {
            lock (commands)
            {
                foreach (var pair in commands)
                {
                    // Every queue is emptied on each call. Entries without msgType, or whose type
                    // has no subscribed event, are dropped.
                    while (pair.Value.Count > 0)
                    {
                        JsonData jsonData = pair.Value.Dequeue();
                        if(jsonData.ContainsKey("msgType"))
                        {
                            // Round-trips through JSON text to map the JsonData onto Command.
                            Command cmd = JsonMapper.ToObject<Command>(jsonData.ToJson());
                            if(cmd.msgType == 1)
                            {
                                //  为 1 代表手机端命令
                                if (PQMLSocket.parsePhoneCommandEvent != null)
                                {
                                    // Applied only when no phone is current (-10) or this sender
                                    // is the current phone; a value of 0 means standing.
                                    if (cmd.msg.ContainsKey("standing"))  // 是否站立命令
                                    {
                                        int index = (int)cmd.msg["standing"];
                                        if (curOpPhoneDeviceId == -10 || curOpPhoneDeviceId == pair.Key)
                                        {
                                            PhoneMgr.me.phoneStanding = (index == 0);
                                        }
                                    }
                                    else if(cmd.msg.ContainsKey("removephone")) // 取消手机连接
                                    {
                                        // Acts only when the IMEI matches the one stored from the
                                        // last phone name message.
                                        string removePhoneImei = (string)cmd.msg["removephone"];
                                        if (removePhoneImei == PhoneMgr.me.getImeiNumer)
                                        {
                                            CameraDeviceMgr.instance.RemovePhone(false);
                                        }
                                    }
                                    else if(cmd.msg.ContainsKey("reset")) // 手机端重置
                                    {
                                        // After a matching reset, SendToPhoneShow(1) runs only if
                                        // a phone is still attached.
                                        string removePhoneImei = (string)cmd.msg["reset"];
                                        if (removePhoneImei == PhoneMgr.me.getImeiNumer)
                                        {
                                            PicsEffectMgr.me.ResetImagesPic(false);
                                            if(PhoneMgr.me.hasPhone)
                                            {
                                                NetManager.me.SendToPhoneShow(1);
                                            }
                                        }
                                    }
                                    else if(cmd.msg.ContainsKey("offline")) // 手机客户端下线
                                    {
                                        // An offline message from a sender that is not the current
                                        // phone is ignored.
                                        if(curOpPhoneDeviceId == pair.Key)
                                        {
                                            curOpPhoneDeviceId = -10;
                                            CameraDeviceMgr.instance.RemovePhone(true);
                                            ClientConnectInfo.instance.ChangeStatus(true);
                                        }
                                    }
                                    else if(cmd.msg.ContainsKey("name"))
                                    {
                                        // A name message makes this sender the current phone. A
                                        // different phone that was current is removed first, and
                                        // the stored IMEI becomes phoneid.
                                        ClientInfo toInfo = JsonMapper.ToObject<ClientInfo>(cmd.msg.ToJson());
                                        ClientConnectInfo.instance.ShowConnection(toInfo.name);
                                        if (curOpPhoneDeviceId != -10 && curOpPhoneDeviceId != pair.Key)
                                        {
                                            CameraDeviceMgr.instance.RemovePhone(true);
                                        }
                                        curOpPhoneDeviceId = pair.Key;
                                        PhoneMgr.me.getImeiNumer = toInfo.phoneid;
                                    }
                                    else
                                    {
                                        // Any other phone message fires the event no matter which
                                        // sender sent it.
                                        parsePhoneCommandEvent(cmd);
                                    }
                                }
                            }
                            else if(cmd.msgType == 2)
                            {
                                // 代表平板端命令
                                if (PQMLSocket.parsePadCommandEvent != null)
                                {
                                    // A pad going offline clears the current pad only when it is
                                    // that pad.
                                    if (cmd.msg.ContainsKey("offline"))  // 平板客户端下线
                                    {
                                        if(curOpPadDeviceId == pair.Key)
                                        {
                                            curOpPadDeviceId = -10;
                                            PadMgr.me.RemovePad();
                                            ClientConnectInfo.instance.ChangeStatus(true);
                                        }
                                    }
                                    else if(cmd.msg.ContainsKey("name"))
                                    {
                                        ClientInfo toInfo = JsonMapper.ToObject<ClientInfo>(cmd.msg.ToJson());
                                        ClientConnectInfo.instance.ShowConnection(toInfo.name);
                                        // Unlike the phone path, a new pad replaces the current
                                        // pad id without removing the earlier pad.
                                        curOpPadDeviceId = pair.Key;
                                    }
                                    else
                                    {
                                        // Other pad messages are forwarded only when they come
                                        // from the current pad.
                                        if(curOpPadDeviceId == pair.Key)
                                        {
                                             parsePadCommandEvent(cmd);
                                        }
                                       
                                    }
                                }
                            }
                            
                        }
                        
                    }
                }
            }
        }

        #endregion

        #region 广播

        public void BroadcastMsgToOnlinePhone(JsonData data)
        {
            // Sends to every sender id queued since InitNetwork, including senders that went
            // offline, since keys are not removed. The lock stops the receive thread from adding
            // keys during the loop.
            lock (commands)
            {
                foreach (int deviceId in commands.Keys)
                {
                    SendToClientByNet(data, deviceId);
                }
            }
        }

        #endregion

        /// <summary>
        /// Update calls this once per connection. tablename is added only when a non-empty name is
        /// saved under pq_holo_name.
        /// </summary>
        public void SendTableFlag()
        {
            JsonData jd = new JsonData ();
            jd ["tableid"] =  NetManager.me.tableId;

            string localEditorTable = PlayerPrefs.GetString("pq_holo_name");
            if(!string.IsNullOrEmpty(localEditorTable))
            {
                jd["tablename"] = localEditorTable;
            }
            Send (jd);

            NetManager.me.SendToPhoneShow(0);
        }

        /// <summary>
        /// Closing alone does not stop reconnects: while Update keeps being called, the offline
        /// socket is reconnected after the 4-second wait.
        /// </summary>
        public void Close()
        {
            if(isInited)
            {
                tcpClient.Close();
            }
        }



        /// <summary>
        /// -10 means no current phone or pad; any other value is the sender id of the current
        /// device.
        /// </summary>
        int curOpPhoneDeviceId =  -10;
        int curOpPadDeviceId = -10;
    }
}
