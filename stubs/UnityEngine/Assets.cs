// Stand-in for the Unity engine's textures, sprites, fonts, cameras, canvases, resources, layers and
// render settings. They hold the values that the plug-ins set and read; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureFormat { RGBA32 = 4 }
    public enum RenderTextureFormat { ARGB32 = 0, Default = 7, DefaultHDR = 9 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode;
    }

    public class Texture2D : Texture
    {
        private readonly Color[] pixels;
        private bool isReadable = true;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        /// <summary>
        /// Out-of-range coordinates are not clamped or repeated as the engine does by wrap mode;
        /// here they reach another pixel or throw.
        /// </summary>
        public void SetPixel(int x, int y, Color color)
        {
            if (!isReadable) throw new InvalidOperationException("Texture '" + name + "' is not readable.");
            pixels[y * width + x] = color;
        }

        /// <summary>
        /// Only the readable flag changes; nothing is uploaded to a GPU and no mipmaps are built.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { if (makeNoLongerReadable) isReadable = false; }
    }

    public struct RenderTextureDescriptor
    {
        public int width, height, depthBufferBits;
        public RenderTextureFormat colorFormat;

        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits)
        {
            this.width = width;
            this.height = height;
            this.colorFormat = colorFormat;
            this.depthBufferBits = depthBufferBits;
        }
    }

    public class RenderTexture : Texture
    {
        private bool created;

        public RenderTexture(RenderTextureDescriptor desc) { width = desc.width; height = desc.height; }
        public RenderTexture(int width, int height, int depth) : this(new RenderTextureDescriptor(width, height, RenderTextureFormat.Default, depth)) { }

        public bool Create() => created = true;
        public void Release() => created = false;
        public bool IsCreated() => created;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture };
    }

    public class Font : Object { }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public int pixelWidth => targetTexture ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture ? targetTexture.height : Screen.height;
    }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode;
        public Camera worldCamera;
        public int sortingOrder;
        public bool overrideSorting;
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts = true;
    }

    public static class Resources
    {
        private static readonly Dictionary<string, Object> Builtin = new Dictionary<string, Object>();

        /// <summary>Every live object of the type, loaded assets and inactive objects included.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object => Object.Live.OfType<T>().ToArray();

        /// <summary>
        /// Any path gives a new object named after its file, whereas the engine loads only its own
        /// built-in resources and returns null for other paths.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object, new()
        {
            if (!Builtin.TryGetValue(path, out var asset) || !asset)
                Builtin[path] = asset = new T { name = Path.GetFileNameWithoutExtension(path) };
            return (T)asset;
        }
    }

    public static class LayerMask
    {
        private static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        public static int NameToLayer(string layerName) => Array.IndexOf(Names, layerName);
    }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
    }
}
