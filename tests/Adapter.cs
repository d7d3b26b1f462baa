using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

/// <summary>The adapter relay run in this process, with what it prints; and nginx, where asked.</summary>
public sealed class Adapter : IDisposable
{
    readonly PqTableServer.PqTableServer server;
    readonly TextWriter oldOut = Console.Out;
    readonly StringWriter output = new StringWriter();
    readonly string folder;

    public Adapter(string folder, bool nginx = false)
    {
        this.folder = folder;
        Console.SetOut(TextWriter.Synchronized(output));
        server = PqTableServer.PqTableServer.Start(folder);
        if (!nginx) return;
        System.Diagnostics.Process.Start(Path.Combine(folder, "nginx/nginx.exe")).Dispose();
        // Serving before the table asks for its first picture.
        for (int i = 0; i < 500 && !Serving(3393); i++) Thread.Sleep(10);
    }

    static bool Serving(int port)
    {
        try { using (new TcpClient("127.0.0.1", port)) return true; } catch (SocketException) { return false; }
    }

    public bool Printed(string part) { return output.ToString().Contains(part); }

    public Client Connect() { return new Client(server.ClientPort); }

    /// <summary>The table's link is up and the relay has taken it: what clients send now reaches the table.</summary>
    public bool Linked() { return Table.Linked() && Printed("table connected"); }

    public void Dispose()
    {
        server.Stop();
        Console.SetOut(oldOut);
        Processes.KillAll(folder);
    }
}

/// <summary>A phone or pad: sends one JSON command a line, keeps the lines it gets.</summary>
public sealed class Client : IDisposable
{
    readonly TcpClient tcp = new TcpClient();
    readonly List<string> lines = new List<string>();

    public Client(int port)
    {
        tcp.Connect("127.0.0.1", port);
        new Thread(() =>
        {
            try
            {
                StreamReader reader = new StreamReader(tcp.GetStream(), Encoding.UTF8);
                string line;
                while ((line = reader.ReadLine()) != null) lock (lines) lines.Add(line);
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    public void Send(string json)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(json + "\n");
        tcp.GetStream().Write(bytes, 0, bytes.Length);
    }

    public bool Got(string part) { lock (lines) return lines.Any(l => l.Contains(part)); }

    public void Dispose() { tcp.Close(); }
}
