// Stand-in for the Unity engine's rendering side (Mesh, Material, Renderer, MeshRenderer,
// SpriteRenderer, MeshFilter, Texture, Texture2D, RenderTexture, Graphics, ImageConversion,
// Canvas, RenderSettings, AnimationCurve, AudioSource): nothing is drawn; meshes are named placeholders,
// materials keep the values set on them and textures are pixel buffers.
using System;
using System.Collections.Generic;
using System.IO;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Mesh : Object { }

    public class Canvas : Behaviour { }

    public class Material : Object
    {
        public readonly SortedDictionary<string, object> values = new SortedDictionary<string, object>();
        public readonly SortedSet<string> keywords = new SortedSet<string>();

        public Material(string name)
        {
            this.name = name;
            Engine.materials.Add(this);
        }

        public Material(Material source) : this(source.name)
        {
            foreach (var pair in source.values)
            {
                values[pair.Key] = pair.Value;
            }
            keywords.UnionWith(source.keywords);
        }

        public void SetColor(string property, Color value) => values[property] = value;
        public void SetFloat(string property, float value) => values[property] = value;
        public void EnableKeyword(string keyword) => keywords.Add(keyword);
        public void DisableKeyword(string keyword) => keywords.Remove(keyword);
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Material sharedMaterial
        {
            get => sharedMaterials.Length > 0 ? sharedMaterials[0] : null;
            set => sharedMaterials = new[] { value };
        }
        /// <summary>
        /// Unlike Unity, which gives a renderer its own copy on first access to material, this
        /// reads and writes the shared material, so a change shows on every renderer that shares
        /// it.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
    }

    public class MeshRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Vector2 size { get; set; }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
        /// <summary>
        /// Unlike Unity, where reading mesh hands the filter its own copy, this is the shared mesh
        /// itself.
        /// </summary>
        public Mesh mesh { get => sharedMesh; set => sharedMesh = value; }
    }

    public enum TextureFormat { RGB24 = 3 }

    public class Texture : Object
    {
        internal Color[] pixels = new Color[0];
        internal int w, h;
        public int width => w;
        public int height => h;

        internal void Resize(int width, int height)
        {
            w = width;
            h = height;
            pixels = new Color[width * height];
        }

        internal Color Sample(int x, int y) => pixels[Math.Clamp(y, 0, h - 1) * w + Math.Clamp(x, 0, w - 1)];
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) { Resize(width, height); }
        /// <summary>
        /// The format and mip chain are ignored and pixels keep their alpha, where an RGB24 texture
        /// in Unity reads back with alpha 1.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        public Color GetPixel(int x, int y) => Sample(x, y);

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < w && y < h)
            {
                pixels[y * w + x] = color;
            }
        }

        public Color32[] GetPixels32() => Array.ConvertAll(pixels, c => (Color32)c);
        public void SetPixels32(Color32[] colors) => pixels = Array.ConvertAll(colors, c => (Color)c);
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    SetPixel(destX + x, destY + y, from.Sample((int)source.x + x, (int)source.y + y));
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public RenderTexture(int width, int height) { Resize(width, height); }
    }

    public class Graphics
    {
        /// <summary>Fills dest by sampling source at uv * scale + offset, uv at each pixel's centre.</summary>
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            for (int y = 0; y < dest.h; y++)
            {
                for (int x = 0; x < dest.w; x++)
                {
                    float u = (x + 0.5f) / dest.w * scale.x + offset.x;
                    float v = (y + 0.5f) / dest.h * scale.y + offset.y;
                    dest.pixels[y * dest.w + x] = source.Sample((int)Math.Floor(u * source.w), (int)Math.Floor(v * source.h));
                }
            }
        }
    }

    public static class ImageConversion
    {
        /// <summary>Decodes PNG or JPEG; the texture takes the image's size. For data that is no
        /// image: false, and the texture becomes an 8 x 8 error image, as Unity leaves it.</summary>
        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            ImageResult image;
            try
            {
                image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                tex.Resize(8, 8);
                Array.Fill(tex.pixels, new Color(1, 0, 1, 1));
                return false;
            }
            tex.Resize(image.Width, image.Height);
            for (int y = 0; y < image.Height; y++)
            {
                for (int x = 0; x < image.Width; x++)
                {
                    int i = ((image.Height - 1 - y) * image.Width + x) * 4;
                    tex.pixels[y * image.Width + x] = new Color32(image.Data[i], image.Data[i + 1], image.Data[i + 2], image.Data[i + 3]);
                }
            }
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            var data = new byte[tex.w * tex.h * 4];
            for (int y = 0; y < tex.h; y++)
            {
                for (int x = 0; x < tex.w; x++)
                {
                    Color32 c = tex.pixels[y * tex.w + x];
                    int i = ((tex.h - 1 - y) * tex.w + x) * 4;
                    data[i] = c.r;
                    data[i + 1] = c.g;
                    data[i + 2] = c.b;
                    data[i + 3] = c.a;
                }
            }
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(data, tex.w, tex.h, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    public class RenderSettings : Object
    {
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public class AnimationCurve
    {
        readonly Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        /// <summary>Linear between keys, clamped to the first and last.</summary>
        public float Evaluate(float time)
        {
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    float t = (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time);
                    return keys[i - 1].value + (keys[i].value - keys[i - 1].value) * t;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public class AudioSource : Behaviour
    {
        public int plays;
        /// <summary>
        /// Nothing is played; the call only counts up plays.
        /// </summary>
        public void Play() => plays++;
    }
}
