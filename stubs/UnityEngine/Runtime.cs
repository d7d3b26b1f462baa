// Engine stand-in (Unity is not rebuilt): time, input, application, preferences, logging,
// resources, scene loading, yield instructions and asset bundles.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            deltaTime = dt;
            time += dt;
            // This steps by the host's dt rather than by wall-clock time as in Unity, so here it
            // always equals time.
            realtimeSinceStartup += dt;
            frameCount++;
        }

        internal static void Reset() { deltaTime = time = realtimeSinceStartup = 0; frameCount = 0; }
    }

    /// <summary>The keys the program reads, with Unity's values (a host may give a key by number).</summary>
    public enum KeyCode { Escape = 27, R = 114, LeftShift = 304 }

    /// <summary>Keys come from the host: pressed in a frame, they are down and held in that frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();
        public static Vector3 mousePosition { get; internal set; }
        public static bool GetKey(KeyCode key) { return down.Contains(key); }
        /// <summary>
        /// This reads the same set as GetKey, so a key stays down in every frame until Clear;
        /// Unity's GetKeyDown is true only in the frame the key went down.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) { return down.Contains(key); }
        internal static void Press(KeyCode[] keys) { down.UnionWith(keys); }
        internal static void Clear() { down.Clear(); }
    }

    public static class Application
    {
        public static void Quit() { Host.quitRequested = true; }
        /// <summary>
        /// This is built from the working directory, while Unity's dataPath is the _Data folder
        /// beside the player executable.
        /// </summary>
        public static string dataPath { get { return Environment.CurrentDirectory.Replace('\\', '/') + "/Player_Data"; } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
    }

    /// <summary>Kept in the file PlayerPrefs.txt of the program folder, a key and value a line.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        static string file;

        static Dictionary<string, string> Values
        {
            get
            {
                if (values == null)
                {
                    file = Path.Combine(Environment.CurrentDirectory, "PlayerPrefs.txt");
                    values = new Dictionary<string, string>();
                    if (File.Exists(file))
                        foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                        {
                            int i = line.IndexOf('=');
                            if (i > 0) values[Uri.UnescapeDataString(line.Substring(0, i))] = Uri.UnescapeDataString(line.Substring(i + 1));
                        }
                }
                return values;
            }
        }

        internal static void Reload() { values = null; }
        public static string GetString(string key, string defaultValue = "") { string v; return Values.TryGetValue(key, out v) ? v : defaultValue; }
        /// <summary>
        /// The value is held in memory until Save; Unity also writes the preferences to disk when
        /// the application quits.
        /// </summary>
        public static void SetString(string key, string value) { Values[key] = value; }
        public static void Save()
        {
            File.WriteAllLines(file, Values.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")), Encoding.UTF8);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Host.Log(message == null ? "Null" : message.ToString()); }
        /// <summary>
        /// The message goes out as a plain log line with an Error: prefix, where Unity logs it with
        /// the error log type.
        /// </summary>
        public static void LogError(object message) { Log("Error: " + message); }
        public static void LogException(Exception e) { Log("Exception: " + e); }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object { return Host.LoadResource(path) as T; }
        /// <summary>Every object of the type, active or not.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return Host.AllComponents().OfType<T>().ToArray(); }
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : System.Collections.IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public void Reset() { }
    }

    public class AsyncOperation : YieldInstruction
    {
        volatile bool m_IsDone;
        public bool isDone { get { return m_IsDone; } internal set { m_IsDone = value; } }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        public Object[] allAssets { get; internal set; }
    }

    /// <summary>
    /// A bundle file loads if it exists; asset contents are not rebuilt: its assets are named
    /// objects, one for each name listed under "Assets:" in the text manifest beside it.
    /// </summary>
    public sealed class AssetBundle : Object
    {
        Object[] assets;

        public static AssetBundle LoadFromFile(string path)
        {
            if (!File.Exists(path))
            {
                Debug.LogError("Unable to open archive file: " + path);
                return null;
            }
            AssetBundle b = new AssetBundle { name = Path.GetFileName(path) };
            List<Object> list = new List<Object>();
            if (b.name == Path.GetFileName(Path.GetDirectoryName(path)))
                list.Add(new AssetBundleManifest(Path.GetDirectoryName(path)) { name = "AssetBundleManifest" });
            foreach (string asset in ManifestList(path + ".manifest", "Assets:"))
                list.Add(new Object { name = Path.GetFileNameWithoutExtension(asset) });
            b.assets = list.ToArray();
            return b;
        }

        /// <summary>The "- item" lines under a heading of a Unity text manifest.</summary>
        internal static string[] ManifestList(string file, string heading)
        {
            List<string> items = new List<string>();
            if (!File.Exists(file)) return items.ToArray();
            bool inside = false;
            foreach (string line in File.ReadAllLines(file))
            {
                if (line.Trim() == heading) { inside = true; continue; }
                if (inside && line.TrimStart().StartsWith("- ")) items.Add(line.TrimStart().Substring(2).Trim());
                else if (inside) inside = false;
            }
            return items.ToArray();
        }

        public Object[] LoadAllAssets() { return assets; }
        public T LoadAsset<T>(string name) where T : Object { return assets.OfType<T>().FirstOrDefault(a => a.name == name); }
        /// <summary>
        /// The request is finished at once with progress 1, while Unity's completes over later
        /// frames.
        /// </summary>
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest { allAssets = assets, isDone = true, progress = 1 }; }
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (Object a in assets) a.destroyed = true;
            destroyed = true;
        }
    }

    /// <summary>
    /// Dependencies come from each bundle's text manifest, "&lt;bundle&gt;.manifest", which lists the
    /// direct ones; GetAllDependencies follows them, as Unity's returns the indirect ones too.
    /// </summary>
    public sealed class AssetBundleManifest : Object
    {
        readonly string folder;
        internal AssetBundleManifest(string folder) { this.folder = folder; }
        public string[] GetAllDependencies(string bundleName)
        {
            List<string> all = new List<string>();
            AddDependencies(bundleName, bundleName, all);
            return all.ToArray();
        }

        void AddDependencies(string root, string bundleName, List<string> all)
        {
            foreach (string dep in AssetBundle.ManifestList(Path.Combine(folder, bundleName + ".manifest"), "Dependencies:").Select(Path.GetFileName))
                if (dep != root && !all.Contains(dep))
                {
                    all.Add(dep);
                    AddDependencies(root, dep, all);
                }
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        /// <summary>Progress stops at 0.9 until allowSceneActivation; the scene loads at a frame's end.</summary>
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            AsyncOperation op = new AsyncOperation();
            Host.pendingLoad = op;
            Host.pendingScene = sceneBuildIndex;
            return op;
        }
    }
}

namespace UnityEngine.Rendering
{
    sealed class RenderingNamespace { }
}
