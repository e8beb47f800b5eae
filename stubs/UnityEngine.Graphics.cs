// Stand-in for Unity's UnityEngine maths and graphics types (Color, vectors, textures, materials,
// renderers, cameras, resources, WWW): not the engine, a plain replacement that lets the game's scripts run.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine;

public struct Color
{
    public float r, g, b, a;

    public Color(float r, float g, float b) : this(r, g, b, 1f)
    {
    }

    public Color(float r, float g, float b, float a)
    {
        this.r = r;
        this.g = g;
        this.b = b;
        this.a = a;
    }

    public static Color white => new Color(1f, 1f, 1f, 1f);
    public static Color black => new Color(0f, 0f, 0f, 1f);
    public static Color clear => new Color(0f, 0f, 0f, 0f);
    public static Color gray => new Color(0.5f, 0.5f, 0.5f, 1f);

    public static bool operator ==(Color x, Color y)
    {
        float dr = x.r - y.r, dg = x.g - y.g, db = x.b - y.b, da = x.a - y.a;
        return dr * dr + dg * dg + db * db + da * da < 9.99999944E-11f;
    }

    public static bool operator !=(Color x, Color y) => !(x == y);

    public override bool Equals(object other) => other is Color c && r.Equals(c.r) && g.Equals(c.g) && b.Equals(c.b) && a.Equals(c.a);

    public override int GetHashCode() => HashCode.Combine(r, g, b, a);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
}

public struct Vector2
{
    public float x, y;

    public Vector2(float x, float y)
    {
        this.x = x;
        this.y = y;
    }

    public static Vector2 zero => new Vector2(0f, 0f);

    public float magnitude => (float)Math.Sqrt(x * x + y * y);

    public static float Distance(Vector2 a, Vector2 b) => (a - b).magnitude;

    public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.x + b.x, a.y + b.y);
    public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.x - b.x, a.y - b.y);
    public static Vector2 operator -(Vector2 a) => new Vector2(-a.x, -a.y);
    public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator *(float d, Vector2 a) => new Vector2(a.x * d, a.y * d);
    public static Vector2 operator /(Vector2 a, float d) => new Vector2(a.x / d, a.y / d);
    public static bool operator ==(Vector2 a, Vector2 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0f);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);

    public override bool Equals(object other) => other is Vector2 v && x.Equals(v.x) && y.Equals(v.y);

    public override int GetHashCode() => HashCode.Combine(x, y);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2})", x, y);
}

public struct Vector3
{
    public float x, y, z;

    public Vector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public Vector3(float x, float y) : this(x, y, 0f)
    {
    }

    public static Vector3 zero => new Vector3(0f, 0f, 0f);
    public static Vector3 one => new Vector3(1f, 1f, 1f);

    public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator -(Vector3 a) => new Vector3(-a.x, -a.y, -a.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator *(float d, Vector3 a) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    public static bool operator ==(Vector3 a, Vector3 b) => (a - b).magnitude < 1e-5f;
    public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

    public override bool Equals(object other) => other is Vector3 v && x.Equals(v.x) && y.Equals(v.y) && z.Equals(v.z);

    public override int GetHashCode() => HashCode.Combine(x, y, z);

    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "({0:F2}, {1:F2}, {2:F2})", x, y, z);
}

public struct Rect
{
    public float x, y, width, height;

    public Rect(float x, float y, float width, float height)
    {
        this.x = x;
        this.y = y;
        this.width = width;
        this.height = height;
    }
}

public enum TextureFormat
{
    RGB24,
    RGBA32
}

public enum FilterMode
{
    Point,
    Bilinear,
    Trilinear
}

// Pixels are kept as Color, rows bottom-up, as Unity's GetPixels returns them.
public class Texture : Object
{
    internal Color[] pixels = new Color[0];

    public int width { get; internal set; }

    public int height { get; internal set; }

    public FilterMode filterMode { get; set; }
}

public class Texture2D : Texture
{
    private TextureFormat format;

    public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
    {
    }

    public Texture2D(int width, int height, TextureFormat format, bool mipChain)
    {
        this.format = format;
        Resize(width, height);
    }

    // Stand-in only: a new size with cleared pixels (for TextureScale).
    public void Resize(int width, int height)
    {
        this.width = width;
        this.height = height;
        pixels = new Color[width * height];
    }

    private Color Stored(Color c)
    {
        if (format == TextureFormat.RGB24)
        {
            c.a = 1f;
        }
        return c;
    }

    /// <summary>
    /// Out-of-range coordinates are always clamped to the edge here; Unity clamps or repeats them
    /// by the texture's wrap mode.
    /// </summary>
    public Color GetPixel(int x, int y) => pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];

    public Color[] GetPixels() => (Color[])pixels.Clone();

    public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
    {
        if (x < 0 || y < 0 || blockWidth < 0 || blockHeight < 0 || x + blockWidth > width || y + blockHeight > height)
        {
            throw new ArgumentException("Texture rectangle is out of bounds");
        }
        var block = new Color[blockWidth * blockHeight];
        for (int j = 0; j < blockHeight; j++)
        {
            Array.Copy(pixels, (y + j) * width + x, block, j * blockWidth, blockWidth);
        }
        return block;
    }

    public void SetPixel(int x, int y, Color color)
    {
        // Out-of-range coordinates are dropped here; Unity clamps or repeats them by the texture's
        // wrap mode.
        if (x >= 0 && y >= 0 && x < width && y < height)
        {
            pixels[y * width + x] = Stored(color);
        }
    }

    public void SetPixels(Color[] colors)
    {
        if (colors == null || colors.Length != pixels.Length)
        {
            throw new ArgumentException("SetPixels: the array size must be width * height");
        }
        for (int i = 0; i < colors.Length; i++)
        {
            pixels[i] = Stored(colors[i]);
        }
    }

    /// <summary>
    /// Empty here because pixels live only in the array; Unity's Apply uploads the set pixels to
    /// the GPU.
    /// </summary>
    public void Apply()
    {
    }

    public void ReadPixels(Rect source, int destX, int destY)
    {
        RenderTexture from = RenderTexture.active;
        // Throws when no target is active here; Unity reads from the screen when
        // RenderTexture.active is null.
        if (from is null)
        {
            throw new InvalidOperationException("ReadPixels: RenderTexture.active is not set");
        }
        for (int j = 0; j < (int)source.height; j++)
        {
            for (int i = 0; i < (int)source.width; i++)
            {
                int sx = (int)source.x + i, sy = (int)source.y + j, tx = destX + i, ty = destY + j;
                if (sx >= 0 && sy >= 0 && sx < from.width && sy < from.height && tx >= 0 && ty >= 0 && tx < width && ty < height)
                {
                    pixels[ty * width + tx] = Stored(from.pixels[sy * from.width + sx]);
                }
            }
        }
    }

    public bool LoadImage(byte[] data)
    {
        ImageResult image;
        try
        {
            image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
        }
        catch (Exception)
        {
            return false;
        }
        // JPG data also becomes RGBA32 here, whereas Unity loads JPG into RGB24.
        format = TextureFormat.RGBA32;
        Resize(image.Width, image.Height);
        byte[] d = image.Data;
        for (int i = 0; i < pixels.Length; i++)
        {
            int s = Flip(i);
            pixels[i] = new Color(d[s] / 255f, d[s + 1] / 255f, d[s + 2] / 255f, d[s + 3] / 255f);
        }
        return true;
    }

    public byte[] EncodeToPNG()
    {
        var data = new byte[width * height * 4];
        for (int i = 0; i < pixels.Length; i++)
        {
            Color c = pixels[i];
            int s = Flip(i);
            data[s] = ToByte(c.r);
            data[s + 1] = ToByte(c.g);
            data[s + 2] = ToByte(c.b);
            data[s + 3] = ToByte(c.a);
        }
        using (var stream = new MemoryStream())
        {
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    // The byte offset, in a top-down RGBA image, of the texture's pixel i (rows bottom-up).
    private int Flip(int i) => ((height - 1 - i / width) * width + i % width) * 4;

    private static byte ToByte(float c) => (byte)Math.Round(Math.Clamp(c, 0f, 1f) * 255f);
}

public class RenderTexture : Texture
{
    public static RenderTexture active { get; set; }

    public RenderTexture(int width, int height, int depth)
    {
        this.width = width;
        this.height = height;
        pixels = new Color[width * height];
    }
}

public class Material : Object
{
    public Texture mainTexture { get; set; }

    public Color color { get; set; } = Color.white;
}

public class Renderer : Component
{
    private Material shared;
    [NonSerialized] private bool ownCopy;

    public bool enabled { get; set; } = true;

    public Material sharedMaterial
    {
        get => shared;
        set
        {
            shared = value;
            ownCopy = false;
        }
    }

    // The renderer's own copy, made on first use, as Unity's Renderer.material.
    public Material material
    {
        get
        {
            if (!ownCopy)
            {
                shared = shared is null ? new Material() : (Material)shared.CloneMembers();
                ownCopy = true;
            }
            return shared;
        }
        set
        {
            shared = value;
            ownCopy = true;
        }
    }
}

public class Camera : Behaviour
{
    public float orthographicSize { get; set; } = 5f;

    public RenderTexture targetTexture { get; set; }

    /// <summary>
    /// The mapping is always orthographic and ignores rotation here; Unity uses the camera's
    /// projection and rotation.
    /// </summary>
    private float UnitsPerPixel => 2f * orthographicSize / Screen.height;

    public Vector3 ScreenToWorldPoint(Vector3 screen)
    {
        Vector3 p = transform.position;
        float k = UnitsPerPixel;
        return new Vector3(p.x + (screen.x - Screen.width / 2f) * k, p.y + (screen.y - Screen.height / 2f) * k, p.z + screen.z);
    }

    public Vector3 ViewportToWorldPoint(Vector3 v) => ScreenToWorldPoint(new Vector3(v.x * Screen.width, v.y * Screen.height, v.z));

    // Stand-in only: the inverse of ScreenToWorldPoint, for the Player's taps.
    public Vector3 WorldToScreenPoint(Vector3 world)
    {
        Vector3 p = transform.position;
        float k = UnitsPerPixel;
        return new Vector3((world.x - p.x) / k + Screen.width / 2f, (world.y - p.y) / k + Screen.height / 2f, world.z - p.z);
    }

    // Copies each active renderer's main texture over the whole target (nearest texel), in
    // hierarchy order: no scene is rendered.
    public void Render()
    {
        Texture t = targetTexture;
        foreach (GameObject go in t is null ? new List<GameObject>() : Engine.Objects())
        {
            foreach (Renderer r in go.components.OfType<Renderer>())
            {
                Texture s = r.sharedMaterial?.mainTexture;
                if (s is null || s.pixels.Length == 0 || !r.enabled || !go.activeInHierarchy)
                {
                    continue;
                }
                for (int i = 0; i < t.pixels.Length; i++)
                {
                    t.pixels[i] = s.pixels[i / t.width * s.height / t.height * s.width + i % t.width * s.width / t.width];
                }
            }
        }
    }
}

public class TextAsset : Object
{
    public byte[] bytes { get; internal set; }

    public string text => Encoding.UTF8.GetString(bytes);
}

public static class Resources
{
    // A TextAsset from the Resources folder beside the program, or null.
    public static Object Load(string path, Type systemTypeInstance)
    {
        string stem = Path.Combine(AppContext.BaseDirectory, "Resources", path);
        foreach (string extension in new[] { ".bytes", ".json", ".txt", "" })
        {
            if (File.Exists(stem + extension))
            {
                return new TextAsset { name = Path.GetFileName(path), bytes = File.ReadAllBytes(stem + extension) };
            }
        }
        return null;
    }
}

// Only file:// urls: the file is read and decoded at once, so Dispose has nothing to free.
public class WWW : IDisposable
{
    public WWW(string url)
    {
        texture = new Texture2D(2, 2);
        // A missing file throws here; Unity's WWW instead reports failures through its error
        // property.
        texture.LoadImage(File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url));
    }

    public Texture2D texture { get; }

    public void Dispose()
    {
    }
}
