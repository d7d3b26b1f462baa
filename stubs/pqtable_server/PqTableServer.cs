// Replacement for the adapter server pqtable_server.exe: a relay.
// - Table side, TCP 127.0.0.1:3392: one table at a time (a newer connection replaces the old). It
//   sends UTF-8 JSON texts, each followed by "pqend": {"tableid":N,"tablename":S},
//   {"table":{"sendToId":ID,"message":{...}}} (to that client) and {"table_brocast":{...}} (to all).
// - Client side, TCP 127.0.0.1:3390: phones and pads send one JSON command a line; each client
//   gets a device id (1..5000) and each line goes to the table with a 6-byte header (UInt16
//   device id at 0, UInt16 body length at 4, little-endian), as PQMLSocket reads it.
//   What the table sends to a client arrives as one JSON text a line.
// - HTTP 127.0.0.1:3391: GET /fileServer/getPicList_<tableId> and
//   /fileServer/getPicList_<tableId>_<deviceOrImei>_<type> list the files under
//   nginx/html/img/<tableId>/ as {"0":{"id":0,"name":"relative/path"},...}, "{}" when there are none.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using LitJson;

namespace PqTableServer
{
    public class PqTableServer
    {
        public const int TablePort = 3392;
        public const int HttpPort = 3391;
        public const int MaxDeviceId = 5000;

        static readonly byte[] EndMark = Encoding.ASCII.GetBytes("pqend");

        class Client
        {
            public int Id;
            public Socket Socket;
            public readonly object SendLock = new object();
        }

        readonly string programFolder;
        readonly object sync = new object();
        readonly Dictionary<int, Client> clients = new Dictionary<int, Client>();
        TcpListener tableListener;
        TcpListener clientListener;
        TcpListener httpListener;
        Socket table;
        readonly object tableSendLock = new object();
        int lastDeviceId;
        volatile bool stopping;

        public int ClientPort { get { return 3390; } }

        PqTableServer(string programFolder)
        {
            this.programFolder = programFolder;
        }

        public static int Main(string[] args)
        {
            // Started as "<folder>\pqtable_server.exe" (EntryBoot's Windows path under MONO_IOMAP),
            // Mono takes the folder's parent as the application base: LitJSON is found beside the exe.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, e) =>
                System.Reflection.Assembly.LoadFrom(Path.Combine(Environment.CurrentDirectory, new System.Reflection.AssemblyName(e.Name).Name + ".dll"));
            PqTableServer server = Start(Environment.CurrentDirectory);
            Console.WriteLine("pqtable_server client port " + server.ClientPort);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        /// <summary>
        /// Binds the table, client and HTTP listeners on 127.0.0.1 and serves on background threads
        /// until Stop. Throws when a port cannot be had.
        /// </summary>
        public static PqTableServer Start(string programFolder)
        {
            var server = new PqTableServer(programFolder);
            server.tableListener = Listen(TablePort);
            server.clientListener = Listen(server.ClientPort);
            server.httpListener = Listen(HttpPort);
            server.Run("table accept", server.AcceptTables);
            server.Run("client accept", server.AcceptClients);
            server.Run("http accept", server.AcceptHttp);
            return server;
        }

        /// <summary>
        /// Closes the listeners, the table connection and the client connections.
        /// </summary>
        public void Stop()
        {
            stopping = true;
            tableListener.Stop();
            clientListener.Stop();
            httpListener.Stop();
            lock (sync)
            {
                CloseSocket(table);
                table = null;
                foreach (Client client in clients.Values)
                {
                    CloseSocket(client.Socket);
                }
                clients.Clear();
            }
        }

        [DllImport("libc", SetLastError = true)]
        static extern int setsockopt(IntPtr socket, int level, int name, ref int value, int length);

        static TcpListener Listen(int port)
        {
            var listener = new TcpListener(IPAddress.Loopback, port);
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // Plain SO_REUSEADDR (SOL_SOCKET 1, SO_REUSEADDR 2 on Linux): the port can be bound
                // again at once over connections left in TIME_WAIT. Mono's
                // SocketOptionName.ReuseAddress also sets SO_REUSEPORT, which would let a second
                // copy of the server listen on the same ports beside the first.
                int on = 1;
                setsockopt(listener.Server.Handle, 1, 2, ref on, sizeof(int));
            }
            listener.Start();
            return listener;
        }

        static void CloseSocket(Socket socket)
        {
            if (socket != null)
            {
                socket.Close();
            }
        }

        void Run(string name, ThreadStart work)
        {
            var thread = new Thread(() =>
            {
                try
                {
                    work();
                }
                catch (Exception e)
                {
                    // A socket closed under a blocked call ends its thread quietly.
                    if (!stopping && !(e is SocketException) && !(e is ObjectDisposedException) && !(e is IOException))
                    {
                        Console.WriteLine(name + ": " + e.Message);
                    }
                }
            });
            thread.Name = name;
            thread.IsBackground = true;
            thread.Start();
        }

        static void Log(string text)
        {
            Console.WriteLine(text);
        }

        // ---- table side ----

        void AcceptTables()
        {
            while (!stopping)
            {
                Socket socket = tableListener.AcceptSocket();
                Socket old;
                lock (sync)
                {
                    if (stopping)
                    {
                        CloseSocket(socket);
                        return;
                    }
                    old = table;
                    table = socket;
                }
                CloseSocket(old);
                Log("table connected" + (old != null ? " (replaces the earlier one)" : ""));
                Run("table read", () => ReadTable(socket));
            }
        }

        void ReadTable(Socket socket)
        {
            var pending = new List<byte>();
            byte[] buffer = new byte[8192];
            try
            {
                while (!stopping)
                {
                    int count = socket.Receive(buffer);
                    if (count <= 0)
                    {
                        break;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        pending.Add(buffer[i]);
                    }
                    int end;
                    while ((end = IndexOf(pending, EndMark)) >= 0)
                    {
                        string text = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray());
                        pending.RemoveRange(0, end + EndMark.Length);
                        HandleTableText(text);
                    }
                }
            }
            finally
            {
                bool current;
                lock (sync)
                {
                    current = table == socket;
                    if (current)
                    {
                        table = null;
                    }
                }
                CloseSocket(socket);
                if (current && !stopping)
                {
                    Log("table disconnected");
                }
            }
        }

        static int IndexOf(List<byte> data, byte[] mark)
        {
            for (int i = 0; i + mark.Length <= data.Count; i++)
            {
                int j = 0;
                while (j < mark.Length && data[i + j] == mark[j])
                {
                    j++;
                }
                if (j == mark.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        void HandleTableText(string text)
        {
            JsonData json = JsonMapper.ToObject(text);
            if (json.ContainsKey("tableid"))
            {
                string name = json.ContainsKey("tablename") ? json["tablename"].ToString() : "";
                Log("table id " + json["tableid"].ToJson() + " name " + name);
            }
            else if (json.ContainsKey("table"))
            {
                JsonData inner = json["table"];
                int id = (int)inner["sendToId"];
                string message = inner["message"].ToJson();
                Client client;
                lock (sync)
                {
                    clients.TryGetValue(id, out client);
                }
                if (client == null)
                {
                    Log("table -> " + id + " (no such client, dropped): " + message);
                    return;
                }
                Log("table -> " + id + ": " + message);
                SendToClient(client, message);
            }
            else if (json.ContainsKey("table_brocast"))
            {
                string message = json["table_brocast"].ToJson();
                List<Client> all;
                lock (sync)
                {
                    all = new List<Client>(clients.Values);
                }
                Log("table -> all (" + all.Count + "): " + message);
                foreach (Client client in all)
                {
                    SendToClient(client, message);
                }
            }
            else
            {
                Log("table sent something unknown: " + text);
            }
        }

        void SendToClient(Client client, string message)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(message + "\n");
            try
            {
                lock (client.SendLock)
                {
                    client.Socket.Send(bytes);
                }
            }
            catch (Exception)
            {
                DropClient(client);
            }
        }

        // ---- client side ----

        void AcceptClients()
        {
            while (!stopping)
            {
                Socket socket = clientListener.AcceptSocket();
                var client = new Client { Socket = socket };
                lock (sync)
                {
                    if (stopping)
                    {
                        CloseSocket(socket);
                        return;
                    }
                    client.Id = NextDeviceId();
                    clients[client.Id] = client;
                }
                Log("client " + client.Id + " connected");
                Run("client " + client.Id, () => ReadClient(client));
            }
        }

        // Called under sync: 1, 2, 3, ... back to 1 after MaxDeviceId, skipping ids in use.
        int NextDeviceId()
        {
            for (int i = 0; i < MaxDeviceId; i++)
            {
                lastDeviceId = lastDeviceId >= MaxDeviceId ? 1 : lastDeviceId + 1;
                if (!clients.ContainsKey(lastDeviceId))
                {
                    break;
                }
            }
            return lastDeviceId;
        }

        void ReadClient(Client client)
        {
            var pending = new List<byte>();
            byte[] buffer = new byte[8192];
            try
            {
                while (!stopping)
                {
                    int count = client.Socket.Receive(buffer);
                    if (count <= 0)
                    {
                        break;
                    }
                    for (int i = 0; i < count; i++)
                    {
                        pending.Add(buffer[i]);
                    }
                    int end;
                    while ((end = pending.IndexOf((byte)'\n')) >= 0)
                    {
                        string line = Encoding.UTF8.GetString(pending.GetRange(0, end).ToArray()).TrimEnd('\r');
                        pending.RemoveRange(0, end + 1);
                        if (line.Trim().Length > 0)
                        {
                            SendToTable(client.Id, line);
                        }
                    }
                }
            }
            finally
            {
                DropClient(client);
            }
        }

        void DropClient(Client client)
        {
            bool known;
            lock (sync)
            {
                Client current;
                known = clients.TryGetValue(client.Id, out current) && current == client;
                if (known)
                {
                    clients.Remove(client.Id);
                }
            }
            CloseSocket(client.Socket);
            if (known && !stopping)
            {
                Log("client " + client.Id + " disconnected");
            }
        }

        void SendToTable(int deviceId, string line)
        {
            byte[] body = Encoding.UTF8.GetBytes(line);
            byte[] frame = new byte[6 + body.Length];
            frame[0] = (byte)(deviceId & 0xff);
            frame[1] = (byte)(deviceId >> 8);
            frame[4] = (byte)(body.Length & 0xff);
            frame[5] = (byte)(body.Length >> 8);
            Array.Copy(body, 0, frame, 6, body.Length);
            Socket socket;
            lock (sync)
            {
                socket = table;
            }
            if (socket == null)
            {
                Log(deviceId + " -> table (no table, dropped): " + line);
                return;
            }
            try
            {
                lock (tableSendLock)
                {
                    socket.Send(frame);
                }
                Log(deviceId + " -> table: " + line);
            }
            catch (Exception)
            {
                Log(deviceId + " -> table (send failed, dropped): " + line);
            }
        }

        // ---- HTTP picture lists ----

        void AcceptHttp()
        {
            while (!stopping)
            {
                Socket socket = httpListener.AcceptSocket();
                Run("http", () => ServeHttp(socket));
            }
        }

        void ServeHttp(Socket socket)
        {
            try
            {
                string head = ReadRequestHead(socket);
                if (head == null)
                {
                    return;
                }
                string[] parts = head.Split('\n')[0].Trim().Split(' ');
                int status = 404;
                string body = "not found";
                string type = "text/plain";
                if (parts.Length >= 2 && parts[0] == "GET")
                {
                    string list = PictureList(parts[1]);
                    if (list != null)
                    {
                        status = 200;
                        body = list;
                        type = "application/json";
                    }
                }
                byte[] bodyBytes = Encoding.UTF8.GetBytes(body);
                string header = "HTTP/1.1 " + status + (status == 200 ? " OK" : " Not Found") + "\r\n"
                    + "Content-Type: " + type + "\r\n"
                    + "Content-Length: " + bodyBytes.Length + "\r\n"
                    + "Connection: close\r\n\r\n";
                socket.Send(Encoding.ASCII.GetBytes(header));
                socket.Send(bodyBytes);
                Log("http " + (parts.Length >= 2 ? parts[1] : "?") + " -> " + status);
            }
            finally
            {
                CloseSocket(socket);
            }
        }

        static string ReadRequestHead(Socket socket)
        {
            var head = new StringBuilder();
            byte[] buffer = new byte[4096];
            while (head.Length < 16384)
            {
                int count = socket.Receive(buffer);
                if (count <= 0)
                {
                    return null;
                }
                head.Append(Encoding.ASCII.GetString(buffer, 0, count));
                if (head.ToString().Contains("\r\n\r\n") || head.ToString().Contains("\n\n"))
                {
                    return head.ToString();
                }
            }
            return null;
        }

        /// <summary>
        /// The JSON list for a request path, or null when the path is not a picture list.
        /// </summary>
        string PictureList(string path)
        {
            const string prefix = "/fileServer/getPicList_";
            if (!path.StartsWith(prefix, StringComparison.Ordinal))
            {
                return null;
            }
            string rest = Uri.UnescapeDataString(path.Substring(prefix.Length));
            string[] parts = rest.Split('_');
            string tableId = parts[0];
            string relative;
            if (parts.Length == 1)
            {
                relative = "";
            }
            else if (parts.Length >= 3)
            {
                string device = string.Join("_", parts, 1, parts.Length - 2);
                relative = device + "/" + parts[parts.Length - 1] + "/";
            }
            else
            {
                return null;
            }
            string folder = Path.Combine(Path.Combine(Path.Combine(programFolder, "nginx"), "html"), "img");
            folder = Path.Combine(Path.Combine(folder, tableId), relative.Replace('/', Path.DirectorySeparatorChar));
            var names = new List<string>();
            if (Directory.Exists(folder))
            {
                foreach (string file in Directory.GetFiles(folder))
                {
                    names.Add(Path.GetFileName(file));
                }
            }
            names.Sort(StringComparer.Ordinal);
            var text = new StringBuilder();
            var writer = new JsonWriter(text);
            writer.WriteObjectStart();
            for (int i = 0; i < names.Count; i++)
            {
                writer.WritePropertyName(i.ToString());
                writer.WriteObjectStart();
                writer.WritePropertyName("id");
                writer.Write(i);
                writer.WritePropertyName("name");
                writer.Write(relative + names[i]);
                writer.WriteObjectEnd();
            }
            writer.WriteObjectEnd();
            return text.ToString();
        }
    }
}
