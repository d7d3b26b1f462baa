// Engine stand-in (Unity is not rebuilt): objects, components, behaviours and transforms, with
// Unity's null for destroyed objects, its lifecycle order and Instantiate's cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        string m_Name = "";
        [NonSerialized] internal bool destroyed;
        public virtual string name { get { return m_Name; } set { m_Name = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = ReferenceEquals(a, null) || a.destroyed, bn = ReferenceEquals(b, null) || b.destroyed;
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object o) { return this == o as Object; }
        public override int GetHashCode() { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }
        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        /// <summary>
        /// The delay t is not passed on, so the object is queued for destruction at once. Unity
        /// waits t seconds before destroying it.
        /// </summary>
        public static void Destroy(Object obj, float t = 0) { if (obj) Host.QueueDestroy(obj); }
        public static void DestroyImmediate(Object obj) { if (obj) Host.DestroyNow(obj); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            // For an object below a root, this marks its root to be kept. Unity applies
            // DontDestroyOnLoad only to root GameObjects and components on them, and gives a
            // warning for any other object.
            if (go) go.transform.root.gameObject.keepOnLoad = true;
        }

        public static T FindObjectOfType<T>() where T : Object
        {
            return Host.ActiveComponents().OfType<T>().FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object { return Host.ActiveComponents().OfType<T>().ToArray(); }

        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, position, rotation);
        }
    }

    public sealed class GameObject : Object
    {
        [NonSerialized] Transform m_Transform;
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool isAsset;
        [NonSerialized] internal bool keepOnLoad;
        bool m_Active = true;
        public string tag = "Untagged";

        public GameObject(string name, params Type[] types)
        {
            this.name = name;
            // Only RectTransform in types has an effect here: it picks the kind of transform.
            // Unity also adds a component of each other listed type, which this constructor does
            // not do.
            m_Transform = types.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform();
            m_Transform.gameObject = this;
            components.Add(m_Transform);
            Host.Register(this);
        }

        public Transform transform { get { return m_Transform; } }
        public GameObject gameObject { get { return this; } }
        public bool activeSelf { get { return m_Active; } }
        public bool activeInHierarchy
        {
            get { return m_Active && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); }
        }
        internal bool inAsset { get { return m_Transform.root.gameObject.isAsset; } }

        public void SetActive(bool value)
        {
            if (m_Active == value) return;
            bool was = activeInHierarchy;
            m_Active = value;
            if (was != activeInHierarchy) Host.ActiveChanged(this, !was);
        }

        /// <summary>
        /// A plain string comparison, so a tag that is not defined just gives false. Unity reports
        /// an error for a tag that is not defined.
        /// </summary>
        public bool CompareTag(string t) { return tag == t; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            if (type == typeof(RectTransform) || type.Namespace == "UnityEngine.UI")
                EnsureRectTransform();
            if (type == typeof(RectTransform)) return m_Transform;
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            Host.ComponentAdded(c);
            return c;
        }

        void EnsureRectTransform()
        {
            if (m_Transform is RectTransform) return;
            RectTransform rt = new RectTransform();
            rt.CopyFrom(m_Transform);
            rt.gameObject = this;
            Transform parent = m_Transform.parent;
            foreach (Transform child in m_Transform.children.ToArray()) child.SetParent(rt, false);
            if (parent != null)
            {
                int i = parent.children.IndexOf(m_Transform);
                parent.children[i] = rt;
                rt.m_Parent = parent;
            }
            components[components.IndexOf(m_Transform)] = rt;
            m_Transform = rt;
        }

        public T GetComponent<T>() { return components.OfType<T>().FirstOrDefault(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(m_Transform, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(Transform t, bool includeInactive, List<T> list)
        {
            if (!includeInactive && !t.gameObject.activeInHierarchy) return;
            list.AddRange(t.gameObject.components.OfType<T>());
            foreach (Transform c in t.children) Collect(c, includeInactive, list);
        }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject m_GameObject;
        public GameObject gameObject { get { return m_GameObject; } internal set { m_GameObject = value; } }
        public Transform transform { get { return m_GameObject.transform; } }
        public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
        public string tag { get { return m_GameObject.tag; } set { m_GameObject.tag = value; } }
        public bool CompareTag(string t) { return m_GameObject.CompareTag(t); }
        public T GetComponent<T>() { return m_GameObject.GetComponent<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return m_GameObject.GetComponentsInChildren<T>(includeInactive); }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        [NonSerialized] internal bool awoken, started;
        public bool enabled
        {
            get { return m_Enabled; }
            // The setter only stores the flag. Unity also calls OnEnable or OnDisable when the
            // value changes on an active object.
            set { m_Enabled = value; }
        }
        public bool isActiveAndEnabled { get { return m_Enabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Host.StartCoroutine(this, routine); }
        public void StopCoroutine(IEnumerator routine) { Host.StopCoroutines(c => c.owner == this && c.root == routine); }
        public void StopAllCoroutines() { Host.StopCoroutines(c => c.owner == this); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Host.AddInvoke(this, methodName, time, repeatRate); }
        public void CancelInvoke(string methodName) { Host.CancelInvoke(this, methodName); }
    }

    public enum Space { Self }

    public class Transform : Component, IEnumerable
    {
        Vector3 m_LocalPosition = Vector3.zero;
        Quaternion m_LocalRotation = Quaternion.identity;
        Vector3 m_LocalScale = Vector3.one;
        [NonSerialized] internal Transform m_Parent;
        [NonSerialized] internal readonly List<Transform> children = new List<Transform>();

        internal virtual void CopyFrom(Transform t)
        {
            m_LocalPosition = t.m_LocalPosition;
            m_LocalRotation = t.m_LocalRotation;
            m_LocalScale = t.m_LocalScale;
        }

        public Transform parent { get { return m_Parent; } set { SetParent(value, true); } }
        public Transform root { get { return m_Parent == null ? this : m_Parent.root; } }
        public int childCount { get { return children.Count; } }
        public Transform GetChild(int index) { return children[index]; }
        public IEnumerator GetEnumerator() { return children.ToArray().GetEnumerator(); }

        public void SetParent(Transform p) { SetParent(p, true); }
        public void SetParent(Transform p, bool worldPositionStays)
        {
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (m_Parent != null) m_Parent.children.Remove(this);
            m_Parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : Vector3.one;
                m_LocalScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            if (wasActive != gameObject.activeInHierarchy) Host.ActiveChanged(gameObject, !wasActive);
        }

        static float Div(float a, float b) { return Math.Abs(b) < 1e-8f ? a : a / b; }

        public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
        public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
        public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }
        public Vector3 localEulerAngles { get { return m_LocalRotation.eulerAngles; } set { m_LocalRotation = Quaternion.Euler(value); } }
        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
            set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
            set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
        }

        public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = m_LocalRotation * Vector3.Scale(m_LocalScale, p) + m_LocalPosition;
            return m_Parent == null ? local : m_Parent.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
            return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
        }

        public Vector3 TransformVector(Vector3 v) { return TransformPoint(v) - TransformPoint(Vector3.zero); }
        public Vector3 InverseTransformVector(Vector3 v) { return InverseTransformPoint(v + position) - InverseTransformPoint(position); }

        public void Rotate(Vector3 eulers, Space relativeTo) { m_LocalRotation = m_LocalRotation * Quaternion.Euler(eulers); }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta = new Vector2(100, 100);
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);

        internal override void CopyFrom(Transform t)
        {
            base.CopyFrom(t);
            RectTransform r = t as RectTransform;
            if (r == null) return;
            sizeDelta = r.sizeDelta;
            anchorMin = r.anchorMin;
            anchorMax = r.anchorMax;
            pivot = r.pivot;
        }

        /// <summary>The layout is not rebuilt: the anchored position is the local x and y.</summary>
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }

    /// <summary>
    /// Instantiate: copies a hierarchy with its serialized field values and points references that
    /// lead inside the copied hierarchy at the copies.
    /// </summary>
    static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, Vector3? pos, Quaternion? rot)
        {
            GameObject src = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy;
            using (Host.Building())
            {
                copy = CloneTree(src, map);
                copy.name = src.name + "(Clone)";
                foreach (var pair in map)
                    if (pair.Key is Component && !(pair.Key is Transform)) CopyFields(pair.Key, pair.Value, map);
                if (pos.HasValue)
                {
                    copy.transform.position = pos.Value;
                    copy.transform.rotation = rot.Value;
                }
                if (parent != null) copy.transform.SetParent(parent, false);
            }
            Host.AwakeTree(copy);
            return original is GameObject ? copy : map[original];
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map)
        {
            GameObject go = src.transform is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name);
            map[src] = go;
            map[src.transform] = go.transform;
            go.tag = src.tag;
            go.transform.CopyFrom(src.transform);
            if (!src.activeSelf) go.SetActive(false);
            foreach (Component c in src.components)
            {
                if (c is Transform) continue;
                Component n = (Component)Activator.CreateInstance(c.GetType(), true);
                n.gameObject = go;
                go.components.Add(n);
                map[c] = n;
            }
            foreach (Transform child in src.transform.children)
                ((GameObject)CloneTree(child.gameObject, map)).transform.SetParent(go.transform, false);
            return go;
        }

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map)
        {
            for (Type t = src.GetType(); t != typeof(Component) && t != typeof(Object) && t != null; t = t.BaseType)
            {
                bool engine = t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsNotSerialized || f.IsInitOnly) continue;
                    if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    object v = f.GetValue(src);
                    if (!Serializable(f.FieldType, engine)) continue;
                    f.SetValue(dst, Remap(v, map));
                }
            }
        }

        static bool Serializable(Type t, bool engine)
        {
            if (engine || t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return Serializable(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], false);
            // A [Serializable] type such as Dictionary passes this test, so its fields are copied.
            // Unity does not serialize dictionaries.
            return t.IsSerializable && !typeof(Delegate).IsAssignableFrom(t);
        }

        static object Remap(object v, Dictionary<Object, Object> map)
        {
            Object o = v as Object;
            if (!ReferenceEquals(o, null)) { Object m; return map.TryGetValue(o, out m) ? m : o; }
            Array a = v as Array;
            if (a != null)
            {
                Array n = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) n.SetValue(Remap(a.GetValue(i), map), i);
                return n;
            }
            IList l = v as IList;
            if (l != null && v.GetType().IsGenericType)
            {
                IList n = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in l) n.Add(Remap(e, map));
                return n;
            }
            // Any other value, including an instance of a [Serializable] class, is passed on as
            // the same reference, so source and clone share it. Unity serializes such instances
            // inline, which gives the clone its own copy.
            return v;
        }
    }
}
