using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>The processes whose command line names a program folder, read from /proc.</summary>
public static class Processes
{
    public static List<int> StartedIn(string folder)
    {
        List<int> found = new List<int>();
        foreach (string dir in Directory.GetDirectories("/proc"))
        {
            int pid;
            if (!int.TryParse(Path.GetFileName(dir), out pid) || pid == System.Diagnostics.Process.GetCurrentProcess().Id) continue;
            try
            {
                if (File.ReadAllText(Path.Combine(dir, "cmdline")).Contains(folder)) found.Add(pid);
            }
            catch (IOException) { }
        }
        return found;
    }

    public static void KillAll(string folder)
    {
        foreach (int pid in StartedIn(folder))
        {
            try { System.Diagnostics.Process.GetProcessById(pid).Kill(); } catch (System.Exception) { }
        }
        // Gone before the next test starts its own on the same ports.
        for (int i = 0; i < 500 && StartedIn(folder).Count > 0; i++) System.Threading.Thread.Sleep(10);
    }
}
