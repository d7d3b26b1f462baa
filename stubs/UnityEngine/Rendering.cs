// Engine stand-in (Unity is not rebuilt): cameras, textures, materials, renderers and raycasts.
// Nothing is drawn: the renderer is not rebuilt, so these keep the state that Host.Dump shows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public float nearClipPlane = 0.3f;
        public bool orthographic;
        public float orthographicSize = 5;

        /// <summary>The enabled camera tagged MainCamera.</summary>
        public static Camera main
        {
            get { return Host.ActiveComponents().OfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera")); }
        }

        float aspect { get { return (float)Screen.width / Screen.height; } }
        float halfHeight(float z) { return orthographic ? orthographicSize : z * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 l = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float h = halfHeight(l.z);
            return new Vector3((l.x / (h * aspect) + 1) * 0.5f * Screen.width, (l.y / h + 1) * 0.5f * Screen.height, l.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float h = halfHeight(s.z);
            Vector3 l = new Vector3((2 * s.x / Screen.width - 1) * h * aspect, (2 * s.y / Screen.height - 1) * h, s.z);
            return transform.position + transform.rotation * l;
        }

        public Ray ScreenPointToRay(Vector3 s)
        {
            Vector3 near = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane));
            Vector3 far = ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane + 1));
            return new Ray(near, far - near);
        }
    }

    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
        public float planeDistance = 100;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        /// <summary>
        /// Width and height change at once and the fullscreen flag is ignored; Unity applies a
        /// resolution change only after the current frame ends.
        /// </summary>
        public static void SetResolution(int w, int h, bool full) { width = w; height = h; }
    }

    public class Texture : Object { }

    public enum TextureFormat { RGB24 }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { }

        /// <summary>The bytes are not kept.</summary>
        public void LoadRawTextureData(byte[] bytes) { }
        public void Apply() { }
    }

    public sealed class WebCamTexture : Texture { }
    public struct WebCamDevice { public string name { get; internal set; } }

    public sealed class Mesh : Object { }

    public class Material : Object
    {
        public Texture mainTexture;
        public Color color = Color.white;
        public Material(Material source)
        {
            name = source.name;
            mainTexture = source.mainTexture;
            color = source.color;
        }
        public Material() { }
        /// <summary>
        /// Only _Color is kept, in color, and any other property name is dropped, while Unity's
        /// SetColor sets the named property.
        /// </summary>
        public void SetColor(string property, Color value) { if (property == "_Color") color = value; }
    }

    public class Renderer : Component
    {
        Material m_Material;
        [NonSerialized] bool ownsMaterial;

        public Material sharedMaterial { get { return m_Material; } set { m_Material = value; ownsMaterial = false; } }

        /// <summary>The renderer's own copy, made on first use, as Unity does.</summary>
        public Material material
        {
            get
            {
                if (!ownsMaterial && m_Material != null)
                {
                    m_Material = new Material(m_Material) { name = m_Material.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return m_Material;
            }
            set { m_Material = value; ownsMaterial = true; }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public sealed class Sprite : Object { }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

    public struct CharacterInfo
    {
        public int advance;
    }

    /// <summary>Glyph advances are plain: half the size for ASCII, the full size for the rest.</summary>
    public sealed class Font : Object
    {
        public Font(string name) { this.name = name; }
        public void RequestCharactersInTexture(string characters, int size = 0, FontStyle style = FontStyle.Normal) { }
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size)
        {
            // Every character succeeds, requested or not, so size 15 gives an advance of 8 for
            // 'A'; Unity returns false for a character not yet in the font texture.
            info = new CharacterInfo { advance = ch < 0x80 ? (size + 1) / 2 : size };
            return true;
        }
    }

    public class Collider : Component { }

    public sealed class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
    }

    public static class Physics
    {
        /// <summary>The nearest BoxCollider of an active object along the ray.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            float best = float.MaxValue;
            foreach (BoxCollider box in Host.ActiveComponents().OfType<BoxCollider>())
            {
                Vector3 o = box.transform.InverseTransformPoint(ray.origin);
                Vector3 d = box.transform.InverseTransformVector(ray.direction);
                // Because tmin starts at 0, a ray that starts inside a box hits it at distance 0,
                // whereas Unity's raycast does not detect a collider that holds the ray's origin.
                float tmin = 0, tmax = maxDistance;
                if (!Slab(o.x, d.x, box.size.x, ref tmin, ref tmax) || !Slab(o.y, d.y, box.size.y, ref tmin, ref tmax) || !Slab(o.z, d.z, box.size.z, ref tmin, ref tmax))
                    continue;
                if (tmin < best)
                {
                    best = tmin;
                    hitInfo.collider = box;
                    hitInfo.distance = tmin;
                    hitInfo.point = ray.GetPoint(tmin);
                }
            }
            return hitInfo.collider != null;
        }

        static bool Slab(float o, float d, float size, ref float tmin, ref float tmax)
        {
            float h = size * 0.5f + 1e-4f;
            if (Math.Abs(d) < 1e-9f) return o >= -h && o <= h;
            float t1 = (-h - o) / d, t2 = (h - o) / d;
            if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
            tmin = Math.Max(tmin, t1);
            tmax = Math.Min(tmax, t2);
            return tmin <= tmax;
        }
    }
}
