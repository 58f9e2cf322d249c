// Stand-in for Unity's rendering and physics types, kept as data: nothing is drawn. Materials hold
// their properties, textures their pixels (decoded by StbImageSharp), cameras map screen points to
// the world, and Physics.Raycast tests rays against the world bounds of colliders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        internal HashSet<string> properties;

        /// <summary>Registers a shader for Shader.Find (the host's part: the project's shaders).</summary>
        public static Shader Create(string name, params string[] properties) =>
            known[name] = new Shader { name = name, properties = new HashSet<string>(properties) };
        public static Shader Find(string name) =>
            known.TryGetValue(name, out var s) ? s : name == "Standard" ? Create(name, "_Color", "_MainTex", "_Glossiness", "_Metallic") : null;

        public static void SetGlobalFloat(string name, float v) => globals[name] = v;
        public static void SetGlobalColor(string name, Color c) => globals[name] = c;
        public static float GetGlobalFloat(string name) => globals.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public static Color GetGlobalColor(string name) => globals.TryGetValue(name, out var v) && v is Color c ? c : default;
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; color = Color.white; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            values = new Dictionary<string, object>(source.values);
        }
        public bool HasProperty(string name) => shader?.properties?.Contains(name) == true;
        public float GetFloat(string name) => values.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public void SetFloat(string name, float v) => values[name] = v;
        public Color GetColor(string name) => values.TryGetValue(name, out var v) && v is Color c ? c : default;
        public void SetColor(string name, Color c) => values[name] = c;
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => values.TryGetValue("_MainTex", out var t) ? (Texture)t : null; set => values["_MainTex"] = value; }
        public Vector2 mainTextureScale { get => values.TryGetValue("_MainTex_ST", out var v) ? (Vector2)v : Vector2.one; set => values["_MainTex_ST"] = value; }
        public Vector2 mainTextureOffset { get => values.TryGetValue("_MainTex_Offset", out var v) ? (Vector2)v : Vector2.zero; set => values["_MainTex_Offset"] = value; }
    }

    public class Renderer : Component
    {
        Material shared;
        bool ownsShared;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => shared; set { shared = value; ownsShared = false; } }
        /// <summary>The first read after an assignment gives the renderer its own copy, as in Unity.</summary>
        public Material material
        {
            get
            {
                if (!ownsShared && shared != null) { shared = new Material(shared) { name = shared.name + " (Instance)" }; ownsShared = true; }
                return shared;
            }
            set { shared = value; ownsShared = false; }
        }
    }
    public class MeshRenderer : Renderer { }

    public enum MeshTopology { Triangles, Quads, Lines, LineStrip, Points }
    public struct CombineInstance { public Mesh mesh; public Matrix4x4 transform; }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        int[] indices = new int[0];
        public MeshTopology topology { get; private set; } = MeshTopology.Triangles;
        public Rendering.IndexFormat indexFormat { get; set; }
        public int[] triangles { get => indices; set { indices = value; topology = MeshTopology.Triangles; } }
        public void SetVertices(List<Vector3> v) => vertices = v.ToArray();
        /// <summary>
        /// The submesh and calculateBounds arguments are ignored, so every call replaces the one
        /// index list, unlike Unity, which keeps a list per submesh.
        /// </summary>
        public void SetIndices(int[] idx, MeshTopology t, int submesh, bool calculateBounds = true) { indices = idx; topology = t; }
        public void SetIndices(List<int> idx, MeshTopology t, int submesh, bool calculateBounds = true) => SetIndices(idx.ToArray(), t, submesh);
        /// <summary>
        /// mergeSubMeshes is ignored: all meshes always end in one index list, and the topology is
        /// that of the last non-null mesh, whereas Unity keeps separate submeshes when it is false.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true)
        {
            var v = new List<Vector3>();
            var idx = new List<int>();
            foreach (var c in combine.Where(c => c.mesh != null))
            {
                idx.AddRange(c.mesh.indices.Select(i => i + v.Count));
                v.AddRange(c.mesh.vertices.Select(c.transform.MultiplyPoint3x4));
                topology = c.mesh.topology;
            }
            vertices = v.ToArray();
            indices = idx.ToArray();
        }
        internal static Mesh Primitive(PrimitiveType type)
        {
            // A box (corner index x*4 + y*2 + z) for the solids, one quad for Plane and Quad.
            float e = type == PrimitiveType.Plane ? 5f : 0.5f;
            if (type == PrimitiveType.Plane || type == PrimitiveType.Quad)
                return new Mesh
                {
                    name = type.ToString(),
                    vertices = type == PrimitiveType.Plane
                        ? new[] { new Vector3(-e, 0, -e), new Vector3(-e, 0, e), new Vector3(e, 0, -e), new Vector3(e, 0, e) }
                        : new[] { new Vector3(-e, -e, 0), new Vector3(-e, e, 0), new Vector3(e, -e, 0), new Vector3(e, e, 0) },
                    triangles = new[] { 0, 1, 2, 2, 1, 3 },
                };
            // Every type other than Plane and Quad gets this same eight-corner box, where Unity
            // builds rounded meshes for spheres, capsules and cylinders.
            var corners = new List<Vector3>();
            foreach (var x in new[] { -e, e }) foreach (var y in new[] { -e, e }) foreach (var z in new[] { -e, e })
                corners.Add(new Vector3(x, y, z));
            return new Mesh
            {
                name = type.ToString(),
                vertices = corners.ToArray(),
                triangles = new[] { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 },
            };
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public enum TextureFormat { RGBA32, RGB24, ARGB32 }

    public class Texture : Object
    {
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format and mipChain arguments are ignored; pixels are always stored as Color32.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
        void Resize(int w, int h) { width = w; height = h; pixels = new Color32[w * h]; }

        /// <summary>Decodes PNG, JPEG or BMP bytes; rows are kept bottom-up as in Unity.</summary>
        public bool LoadImage(byte[] data)
        {
            ImageResult img;
            try { img = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { return false; }
            if (img == null) return false;
            Resize(img.Width, img.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    int s = ((height - 1 - y) * width + x) * 4;
                    pixels[y * width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }
        public void SetPixels32(Color32[] colors) => pixels = (Color32[])colors.Clone();
        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        /// <summary>
        /// Empty because SetPixels32 already stores the pixels; in Unity, Apply uploads changes to
        /// the GPU.
        /// </summary>
        public void Apply() { }
    }

    public class RenderTexture : Texture
    {
        public int depth { get; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        /// <summary>
        /// The pivot argument is ignored and not kept on the sprite, unlike Unity, where it sets
        /// the sprite's pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture, rect = rect };
    }

    public class Camera : Behaviour
    {
        /// <summary>
        /// Starts orthographic here, whereas a new Unity camera is perspective by default.
        /// </summary>
        public bool orthographic { get; set; } = true;
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public RenderTexture targetTexture { get; set; }
        public int targetDisplay { get; set; }

        public static Camera main => Engine.SceneObjects()
            .Where(g => g.activeInHierarchy && g.tag == "MainCamera").SelectMany(g => g.components.OfType<Camera>()).FirstOrDefault(c => c.enabled);

        int PixelWidth => targetTexture ? targetTexture.width : Screen.width;
        int PixelHeight => targetTexture ? targetTexture.height : Screen.height;
        float Aspect => (float)PixelWidth / PixelHeight;
        float Tan => (float)Math.Tan(fieldOfView * Math.PI / 360);

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float nx = s.x / PixelWidth * 2 - 1, ny = s.y / PixelHeight * 2 - 1;
            var local = orthographic
                ? new Vector3(nx * orthographicSize * Aspect, ny * orthographicSize, s.z)
                : new Vector3(nx * Tan * Aspect * s.z, ny * Tan * s.z, s.z);
            return transform.position + transform.rotation * local;
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var local = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float nx = orthographic ? local.x / (orthographicSize * Aspect) : local.x / (local.z * Tan * Aspect);
            float ny = orthographic ? local.y / orthographicSize : local.y / (local.z * Tan);
            return new Vector3((nx + 1) / 2 * PixelWidth, (ny + 1) / 2 * PixelHeight, local.z);
        }
        public Ray ScreenPointToRay(Vector3 s) => orthographic
            ? new Ray(ScreenToWorldPoint(new Vector3(s.x, s.y, nearClipPlane)), transform.forward)
            : new Ray(transform.position, ScreenToWorldPoint(new Vector3(s.x, s.y, 1)) - transform.position);
    }

    public static class ScreenCapture
    {
        /// <summary>No renderer: writes a blank PNG of the screen's size times superSize.</summary>
        public static void CaptureScreenshot(string path, int superSize = 1)
        {
            int w = Screen.width * superSize, h = Screen.height * superSize;
            using (var f = File.Create(path))
                new ImageWriter().WritePng(new byte[w * h * 3], w, h, StbImageWriteSharp.ColorComponents.RedGreenBlue, f);
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        internal virtual IEnumerable<Vector3> LocalCorners()
        {
            foreach (var x in new[] { -0.5f, 0.5f }) foreach (var y in new[] { -0.5f, 0.5f }) foreach (var z in new[] { -0.5f, 0.5f })
                yield return new Vector3(x, y, z);
        }
    }
    public class BoxCollider : Collider { }
    public class SphereCollider : Collider { }
    public class MeshCollider : Collider
    {
        internal override IEnumerable<Vector3> LocalCorners() => GetComponent<MeshFilter>()?.sharedMesh?.vertices ?? base.LocalCorners();
    }

    public struct RaycastHit
    {
        public Transform transform { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance = float.PositiveInfinity)
        {
            hit = default;
            bool found = false;
            // Each collider is tested as the axis-aligned box around its transformed corners, so
            // spheres, rotated boxes and mesh shapes are hit wherever that box is, not on their
            // exact surface as in Unity.
            foreach (var c in Engine.SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Collider>()).Where(c => c.enabled))
            {
                var pts = c.LocalCorners().Select(c.transform.TransformPoint).ToList();
                if (pts.Count == 0) continue;
                Vector3 min = new Vector3(pts.Min(p => p.x), pts.Min(p => p.y), pts.Min(p => p.z)) - Vector3.one * 1e-4f;
                Vector3 max = new Vector3(pts.Max(p => p.x), pts.Max(p => p.y), pts.Max(p => p.z)) + Vector3.one * 1e-4f;
                if (Slab(ray, min, max, out float d) && d <= maxDistance && (!found || d < hit.distance))
                {
                    found = true;
                    hit = new RaycastHit { transform = c.transform, point = ray.GetPoint(d), distance = d };
                }
            }
            return found;
        }
        static bool Slab(Ray r, Vector3 min, Vector3 max, out float t)
        {
            float t0 = 0, t1 = float.PositiveInfinity;
            float[] o = { r.origin.x, r.origin.y, r.origin.z }, d = { r.direction.x, r.direction.y, r.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) { t = 0; return false; } continue; }
                float a = (lo[i] - o[i]) / d[i], b = (hi[i] - o[i]) / d[i];
                t0 = Math.Max(t0, Math.Min(a, b));
                t1 = Math.Min(t1, Math.Max(a, b));
            }
            t = t0;
            // A ray starting inside a box gets t0 = 0 and counts as a hit at distance 0, whereas
            // Unity reports no hit for a collider the ray starts inside.
            return t0 <= t1;
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }
}
