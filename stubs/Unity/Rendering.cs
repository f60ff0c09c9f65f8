// Stand-in for Unity's rendering types (UnityEngine, UnityEngine.Rendering, UnityEngine.Rendering.HighDefinition):
// Camera, textures, Sprite, Material, Shader, renderers, meshes, Light, Canvas, CanvasRenderer and HDRP's camera data.
// It is a stand-in: nothing is drawn; each holds its values, and texture pixels that are set can be read back.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each type keeps what is set on it so tests can read it back; Texture2D wraps or clamps pixel
    /// coordinates by its wrap mode, and Renderer takes its bounds from its mesh.
    /// </summary>
    public enum CameraClearFlags { SolidColor = 2 }
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Camera : Behaviour
    {
        public CameraClearFlags clearFlags { get; set; }
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public RenderTexture targetTexture { get; set; }
        public void Render() { }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
    }

    public sealed class Texture2D : Texture
    {
        private readonly Color[] _pixels;
        private readonly TextureFormat _format;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _format = textureFormat;
            _pixels = new Color[width * height];
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat) { x = ((x % width) + width) % width; y = ((y % height) + height) % height; }
            else { x = Math.Max(0, Math.Min(width - 1, x)); y = Math.Max(0, Math.Min(height - 1, y)); }
            return y * width + x;
        }

        public void SetPixel(int x, int y, Color color) => _pixels[Index(x, y)] = color;
        public Color GetPixel(int x, int y) => _pixels[Index(x, y)];

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < _pixels.Length && i < colors.Length; i++) _pixels[i] = Color.From(colors[i]);
        }

        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        /// <summary>
        /// Leaves the pixels as they were, unlike Unity, which copies them from the active render
        /// texture.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }

        public void LoadRawTextureData(byte[] data)
        {
            // Only RGBA32 data is read; an RGB24 texture keeps its pixels, whereas Unity loads raw
            // data in any format.
            if (_format == TextureFormat.RGBA32)
                for (int i = 0; i < _pixels.Length && i * 4 + 3 < data.Length; i++)
                    _pixels[i] = Color.From(new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]));
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public bool Create() => true;
        public void Release() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>
        /// Rect and pivot are ignored here; Unity cuts the sprite to rect and places its pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { texture = texture };
    }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Gives a new shader for any name, where Unity gives null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> _textures = new Dictionary<string, Texture>();
        private readonly Dictionary<string, Color> _colors = new Dictionary<string, Color>();
        private readonly Dictionary<string, float> _floats = new Dictionary<string, float>();

        public Shader shader { get; set; }

        public Material(Shader shader) { this.shader = shader; }

        public Material(Material source)
        {
            name = source.name;
            shader = source.shader;
            foreach (var kv in source._textures) _textures[kv.Key] = kv.Value;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
        }

        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

        public string[] GetTexturePropertyNames() => _textures.Keys.ToArray();
        public Texture GetTexture(string name) => _textures.TryGetValue(name, out var t) ? t : null;
        public void SetTexture(string name, Texture value) => _textures[name] = value;
        public void SetColor(string name, Color value) => _colors[name] = value;
        public void SetFloat(string name, float value) => _floats[name] = value;
        /// <summary>
        /// True only for properties set on this material, where Unity asks its shader.
        /// </summary>
        public bool HasProperty(string name) => _textures.ContainsKey(name) || _colors.ContainsKey(name) || _floats.ContainsKey(name);
    }

    public sealed class Mesh : Object
    {
        private readonly List<Rendering.SubMeshDescriptor> _subMeshes = new List<Rendering.SubMeshDescriptor>();

        public Bounds bounds { get; set; }

        public int subMeshCount
        {
            get => _subMeshes.Count;
            set { while (_subMeshes.Count > value) _subMeshes.RemoveAt(_subMeshes.Count - 1); while (_subMeshes.Count < value) _subMeshes.Add(default); }
        }

        public Rendering.SubMeshDescriptor GetSubMesh(int index) => _subMeshes[index];

        public void SetSubMesh(int index, Rendering.SubMeshDescriptor desc)
        {
            // Grows the list to fit, where Unity requires an index below subMeshCount.
            if (index >= _subMeshes.Count) subMeshCount = index + 1;
            _subMeshes[index] = desc;
        }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public Material sharedMaterial
        {
            get => _materials.Length > 0 ? _materials[0] : null;
            set { if (_materials.Length == 0) _materials = new[] { value }; else _materials[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])_materials.Clone();
            set => _materials = value == null ? new Material[0] : (Material[])value.Clone();
        }

        public Bounds bounds
        {
            get
            {
                var mesh = GetComponent<MeshFilter>()?.sharedMesh;
                if (mesh == null) return new Bounds(transform.position, Vector3.zero);
                return Bounds.Around(mesh.bounds.center, mesh.bounds.size, transform.TransformPoint);
            }
        }
    }

    public sealed class MeshRenderer : Renderer { }

    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases() { }

        // no Canvas above it
        internal bool IsRoot
        {
            get
            {
                for (var t = transform.parent; t != null; t = t.parent)
                    if (t.gameObject.GetComponent<Canvas>() != null) return false;
                return true;
            }
        }

        // the screen it covers: the camera's target texture, else a 1920x1080 screen
        internal Vector2 ScreenSize
        {
            get
            {
                var tex = renderMode == RenderMode.ScreenSpaceCamera && worldCamera != null ? worldCamera.targetTexture : null;
                return tex != null ? new Vector2(tex.width, tex.height) : new Vector2(1920, 1080);
            }
        }
    }

    public sealed class CanvasRenderer : Component { }
}

namespace UnityEngine.Rendering
{
    public struct SubMeshDescriptor
    {
        public Bounds bounds { get; set; }
    }
}

namespace UnityEngine.Rendering.HighDefinition
{
    public sealed class HDAdditionalCameraData : MonoBehaviour
    {
        public enum ClearColorMode { Color, BackgroundColor, None }

        public ClearColorMode clearColorMode { get; set; }
        public Color backgroundColorHDR { get; set; }
        public int volumeLayerMask { get; set; } = 1;

        /// <summary>
        /// Only these three settings are copied; Unity copies the camera data's other settings too.
        /// </summary>
        public void CopyTo(HDAdditionalCameraData data)
        {
            data.clearColorMode = clearColorMode;
            data.backgroundColorHDR = backgroundColorHDR;
            data.volumeLayerMask = volumeLayerMask;
        }
    }
}
