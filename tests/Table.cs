using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(CollectionBehavior.CollectionPerAssembly)]

/// <summary>
/// A program folder of its own (a copy of the build's), with the player's scenes, stepped frame by
/// frame through the engine stand-in.
/// </summary>
public sealed class Table : IDisposable
{
    public readonly string folder;
    public readonly List<string> logs = new List<string>();
    readonly string oldDirectory = Environment.CurrentDirectory;

    public Table(string tracker = "init 1\ndevice 0\n", bool serverFiles = false)
    {
        folder = Path.Combine(Path.GetTempPath(), "table-" + Guid.NewGuid().ToString("N"));
        string build = AppDomain.CurrentDomain.BaseDirectory;
        foreach (string file in Directory.GetFiles(build, "*", SearchOption.AllDirectories))
        {
            string rel = file.Substring(build.Length).TrimStart('/');
            if (!rel.StartsWith("Config") && !rel.StartsWith("DefaultContent") && !(serverFiles && (rel.StartsWith("nginx") || rel == "pqtable_server.exe" || rel == "LitJSON.dll"))) continue;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, rel)));
            File.Copy(file, Path.Combine(folder, rel));
        }
        if (tracker != null) File.WriteAllText(Path.Combine(folder, "tracker.txt"), tracker);
        Environment.CurrentDirectory = folder;
        Host.Reset();
        // A new run of the program: its process-wide singletons start afresh.
        foreach (Type type in new[] { typeof(PQMeeting), typeof(LordeTra.MettingPro.NetManager) })
            foreach (FieldInfo field in type.GetFields(BindingFlags.NonPublic | BindingFlags.Static))
                if (field.FieldType == type) field.SetValue(null, null);
        Host.Logged += Log;
        Scenes.Register();
    }

    void Log(string line) { lock (logs) logs.Add(line); }

    public bool Logged(string part) { lock (logs) return logs.Any(l => l.Contains(part)); }

    public string InFolder(string rel) { return Path.Combine(folder, rel); }

    /// <summary>Runs frames of dt seconds for the given game time.</summary>
    public void Run(float seconds, float dt = 0.1f)
    {
        for (float t = 0; t < seconds - 1e-4f; t += dt) Host.Frame(dt);
    }

    /// <summary>Runs frames until the condition holds (real threads may be at work); false on time-out.</summary>
    public bool RunUntil(Func<bool> condition, float dt = 0.05f, int timeoutMs = 10000)
    {
        DateTime end = DateTime.Now.AddMilliseconds(timeoutMs);
        while (!condition())
        {
            if (DateTime.Now > end) return false;
            Host.Frame(dt);
            Thread.Sleep(2);
        }
        return true;
    }

    /// <summary>The table's link to the adapter is up.</summary>
    public static bool Linked()
    {
        var sockets = LordeTra.MettingPro.NetManager.me.PqmlSockets;
        return sockets != null && sockets.Count == 1 && sockets[0].isOnline;
    }

    public static T Find<T>(string name) where T : Component
    {
        return Resources.FindObjectsOfTypeAll<T>().FirstOrDefault(c => c.name == name);
    }

    public void Dispose()
    {
        Host.Reset();
        Host.Logged -= Log;
        Environment.CurrentDirectory = oldDirectory;
        try { Directory.Delete(folder, true); } catch (IOException) { }
    }
}
