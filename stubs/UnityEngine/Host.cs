// Engine stand-in (Unity is not rebuilt): the frame loop. Host is this stand-in's own API, not
// Unity's, for player/ and tests/ only: register scenes and prefabs, run frames, feed keys and
// touches, read Application.Quit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int waitFrame;
        internal float waitUntil;
        internal bool done;
    }

    public static class Host
    {
        static readonly Dictionary<int, Action> scenes = new Dictionary<int, Action>();
        static readonly Dictionary<string, Object> resources = new Dictionary<string, Object>();
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<Object> destroyQueue = new List<Object>();
        static readonly Dictionary<string, MethodInfo> methods = new Dictionary<string, MethodInfo>();
        static int building;
        static bool endOfFrame;
        internal static AsyncOperation pendingLoad;
        internal static int pendingScene;

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float next, rate;
        }

        /// <summary>The touches that a host feeds in; TouchScript's stand-in listens.</summary>
        public static event Action<Vector2> Touched;
        /// <summary>Every log line, as the player prints it.</summary>
        public static event Action<string> Logged;
        public static bool quitRequested { get; internal set; }
        public static int loadedScene { get; private set; } = -1;

        public static void RegisterScene(int index, Action build) { scenes[index] = build; }

        /// <summary>Makes a root object an asset (a prefab): it never runs and is not in a scene.</summary>
        public static GameObject CreatePrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.isAsset = true;
            return go;
        }

        public static void RegisterResource(string path, Object asset) { resources[path] = asset; }
        internal static Object LoadResource(string path) { Object o; return resources.TryGetValue(path, out o) ? o : null; }

        /// <summary>Destroys everything and forgets the scenes, resources and time, for a new run.</summary>
        public static void Reset()
        {
            foreach (GameObject go in objects.ToArray()) if (go && go.transform.parent == null) DestroyNow(go);
            objects.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            scenes.Clear();
            resources.Clear();
            pendingLoad = null;
            loadedScene = -1;
            quitRequested = false;
            Time.Reset();
            Input.Clear();
            Screen.SetResolution(1920, 1080, true);
            PlayerPrefs.Reload();
        }

        /// <summary>Loads a scene at once: the old one's objects go (but DontDestroyOnLoad ones).</summary>
        public static void LoadScene(int index)
        {
            // The old roots are destroyed and the new scene is built and woken within this call,
            // while Unity's SceneManager.LoadScene finishes loading in the next frame.
            foreach (GameObject go in objects.ToArray())
                if (go && go.transform.parent == null && !go.inAsset && !go.keepOnLoad) DestroyNow(go);
            loadedScene = index;
            Debug.Log("Loading scene " + index);
            List<GameObject> before = objects.ToList();
            using (Building()) scenes[index]();
            foreach (GameObject go in objects.Except(before).ToList())
                if (go && go.transform.parent == null) AwakeTree(go);
        }

        public static void PressKeys(params KeyCode[] keys) { Input.Press(keys); }
        public static void Touch(Vector2 position) { if (Touched != null) Touched(position); }

        /// <summary>Runs one frame: Start, Update, Invoke, coroutines, end of frame, destroys.</summary>
        public static void Frame(float deltaTime)
        {
            // A frame here calls Start and Update but no FixedUpdate or LateUpdate, which Unity
            // would also call.
            Time.Advance(deltaTime);
            foreach (Behaviour b in Behaviours())
                if (!b.started && b.awoken && b.isActiveAndEnabled && !b.destroyed)
                {
                    b.started = true;
                    object r = Call(b, "Start");
                    if (r is IEnumerator) StartCoroutine((MonoBehaviour)b, (IEnumerator)r);
                }
            foreach (Behaviour b in Behaviours())
                if (b.started && b.isActiveAndEnabled && !b.destroyed) Call(b, "Update");
            RunInvokes();
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && !(c.wait is WaitForEndOfFrame)) Resume(c);
            endOfFrame = true;
            foreach (Coroutine c in coroutines.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame) Resume(c);
            endOfFrame = false;
            foreach (Object o in destroyQueue.ToArray()) if (o) DestroyNow(o);
            destroyQueue.Clear();
            if (pendingLoad != null)
            {
                // An async load reaches 0.9 after one frame and, once allowed, activates in a
                // following frame whatever the scene's size. In Unity, progress follows the real
                // loading.
                if (pendingLoad.progress < 0.9f) pendingLoad.progress = 0.9f;
                else if (pendingLoad.allowSceneActivation)
                {
                    AsyncOperation op = pendingLoad;
                    pendingLoad = null;
                    LoadScene(pendingScene);
                    op.progress = 1;
                    op.isDone = true;
                }
            }
            Input.Clear();
        }

        /// <summary>What the screen would show: each active object with its place and look.</summary>
        public static void Dump(TextWriter w)
        {
            foreach (GameObject go in objects.ToArray())
                if (go && go.transform.parent == null && !go.inAsset) DumpTree(w, go.transform, "");
        }

        static void DumpTree(TextWriter w, Transform t, string path)
        {
            if (!t.gameObject.activeSelf) return;
            path = path + "/" + t.name;
            string line = path + " pos=" + t.position + " scale=" + t.lossyScale;
            RectTransform rt = t as RectTransform;
            if (rt != null) line += " anchored=" + rt.anchoredPosition + " size=" + rt.sizeDelta;
            foreach (Component c in t.gameObject.components)
            {
                UI.Text text = c as UI.Text;
                if (text != null) line += " text=\"" + text.text + "\"";
                UI.Graphic g = c as UI.Graphic;
                if (g != null) line += " alpha=" + (g.color.a * g.crossFadeAlpha).ToString("F2");
                UI.RawImage raw = c as UI.RawImage;
                if (raw != null && raw.texture) line += " texture=" + raw.texture.name;
                UI.Image img = c as UI.Image;
                if (img != null && img.sprite) line += " sprite=" + img.sprite.name;
                Renderer r = c as Renderer;
                if (r != null && r.sharedMaterial) line += " texture=" + (r.sharedMaterial.mainTexture ? r.sharedMaterial.mainTexture.name : "none") + " alpha=" + r.sharedMaterial.color.a.ToString("F2");
                SpriteRenderer s = c as SpriteRenderer;
                if (s != null) line += " alpha=" + s.color.a.ToString("F2");
            }
            w.WriteLine(line);
            foreach (Transform child in t.children.ToArray()) DumpTree(w, child, path);
        }

        internal static void Log(string line) { Action<string> l = Logged; if (l != null) l(line); }

        internal static void Register(GameObject go) { objects.Add(go); }

        internal static IDisposable Building() { building++; return new Scope(); }
        class Scope : IDisposable { public void Dispose() { building--; } }

        internal static IEnumerable<Component> ActiveComponents()
        {
            return objects.ToArray().Where(g => g && !g.inAsset && g.activeInHierarchy).SelectMany(g => g.components.ToArray());
        }

        internal static IEnumerable<Component> AllComponents()
        {
            return objects.ToArray().Where(g => g && !g.inAsset).SelectMany(g => g.components.ToArray());
        }

        static List<Behaviour> Behaviours()
        {
            return ActiveComponents().OfType<Behaviour>().ToList();
        }

        internal static void ComponentAdded(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null && building == 0 && !c.gameObject.inAsset && c.gameObject.activeInHierarchy) Wake(b);
        }

        /// <summary>Awake for each behaviour of an active hierarchy not yet awake.</summary>
        internal static void AwakeTree(GameObject root)
        {
            if (building > 0 || root.inAsset || !root.activeInHierarchy) return;
            foreach (Behaviour b in root.GetComponentsInChildren<Behaviour>())
                if (!b.awoken && !b.destroyed) Wake(b);
        }

        static void Wake(Behaviour b)
        {
            b.awoken = true;
            Call(b, "Awake");
        }

        internal static void ActiveChanged(GameObject go, bool nowActive)
        {
            if (nowActive)
            {
                AwakeTree(go);
                return;
            }
            foreach (Behaviour b in go.GetComponentsInChildren<Behaviour>(true))
                StopCoroutines(c => c.owner == b);
        }

        /// <summary>Calls a message method such as Awake or Update; an exception is logged as in Unity.</summary>
        internal static object Call(Component target, string name)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            string key = type.FullName + "." + name;
            MethodInfo m;
            lock (methods)
            {
                if (methods.TryGetValue(key, out m)) return m;
                for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                methods[key] = m;
            }
            return m;
        }

        internal static void QueueDestroy(Object o) { if (!destroyQueue.Contains(o)) destroyQueue.Add(o); }

        internal static void DestroyNow(Object o)
        {
            GameObject go = o as GameObject;
            Component comp = o as Component;
            if (go != null)
            {
                foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToArray()) DestroyComponent(c);
                if (go.transform.parent != null) go.transform.parent.children.Remove(go.transform);
                go.transform.m_Parent = null;
                objects.Remove(go);
            }
            else if (comp != null)
            {
                // Destroying a Transform does nothing here and does not even mark it destroyed;
                // Unity also refuses it but logs an error.
                if (comp is Transform) return;
                DestroyComponent(comp);
                comp.gameObject.components.Remove(comp);
            }
            o.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            Behaviour b = c as Behaviour;
            if (b != null)
            {
                if (b.awoken) Call(b, "OnDestroy");
                StopCoroutines(x => x.owner == b);
                CancelInvoke((MonoBehaviour)(b as MonoBehaviour), null);
            }
            c.destroyed = true;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, root = routine };
            if (routine == null) { c.done = true; return c; }
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                c.done = true;
                return c;
            }
            c.stack.Push(routine);
            coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(Func<Coroutine, bool> which)
        {
            foreach (Coroutine c in coroutines.Where(which).ToArray())
            {
                c.done = true;
                coroutines.Remove(c);
            }
        }

        static void Resume(Coroutine c)
        {
            object w = c.wait;
            if (c.owner.destroyed) { c.done = true; coroutines.Remove(c); return; }
            // Any other yielded object, including a Coroutine from StartCoroutine, resumes after
            // one frame here, whereas Unity waits until a yielded Coroutine has finished.
            if (w == null || w is WaitForEndOfFrame) { if (Time.frameCount <= c.waitFrame) return; }
            else if (w is WaitForSeconds) { if (Time.time < c.waitUntil) return; }
            else if (w is AsyncOperation) { if (!((AsyncOperation)w).isDone) return; }
            else if (Time.frameCount <= c.waitFrame) return;
            Step(c);
        }

        static void Step(Coroutine c)
        {
            try
            {
                while (c.stack.Count > 0)
                {
                    IEnumerator top = c.stack.Peek();
                    if (!top.MoveNext())
                    {
                        c.stack.Pop();
                        continue;
                    }
                    object cur = top.Current;
                    if (cur is IEnumerator)
                    {
                        c.stack.Push((IEnumerator)cur);
                        continue;
                    }
                    c.wait = cur;
                    // A WaitForEndOfFrame yielded before this frame's end resumes at it.
                    c.waitFrame = cur is WaitForEndOfFrame && !endOfFrame ? Time.frameCount - 1 : Time.frameCount;
                    if (cur is WaitForSeconds) c.waitUntil = Time.time + ((WaitForSeconds)cur).seconds;
                    return;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            c.done = true;
            coroutines.Remove(c);
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float rate)
        {
            invokes.Add(new Invocation { owner = owner, method = method, next = Time.time + time, rate = rate });
        }

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            invokes.RemoveAll(i => i.owner == owner && (method == null || i.method == method));
        }

        static void RunInvokes()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (!invokes.Contains(i) || Time.time < i.next) continue;
                if (i.owner.destroyed) { invokes.Remove(i); continue; }
                if (i.rate > 0) i.next += i.rate;
                else invokes.Remove(i);
                // An invoke whose method name matches no parameterless method is silently skipped
                // here; Unity reports that the method couldn't be called.
                Call(i.owner, i.method);
            }
        }
    }
}
