// Stand-in for the Unity engine (UnityEngine): textures, sprites, materials, renderers, meshes, canvas (nothing is drawn).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat { ARGB32 = 5 }

    public class Texture : Object
    {
        internal int w;
        internal int h;

        protected Texture() { }

        public int width { get { return w; } }
    }

    /// <summary>Keeps the bytes it was loaded from and the size from a PNG/JPEG header; no pixels.</summary>
    public sealed class Texture2D : Texture
    {
        byte[] data;

        public Texture2D(int width, int height)
        {
            w = width;
            h = height;
        }

        /// <summary>
        /// textureFormat and mipChain are ignored here, unlike Unity, which uses them for the pixel
        /// format and mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height) { }

        /// <summary>Takes PNG or JPEG data (size from its header); other data returns false and leaves the texture as is.</summary>
        public bool LoadImage(byte[] data)
        {
            int iw, ih;
            if (!ReadSize(data, out iw, out ih)) return false;
            w = iw;
            h = ih;
            this.data = (byte[])data.Clone();
            return true;
        }

        /// <summary>The bytes it was loaded from, else a blank (transparent) PNG of its size.</summary>
        public byte[] EncodeToPNG()
        {
            // Data loaded from a JPEG comes back as those JPEG bytes here, unlike Unity, which
            // always encodes a PNG from the pixels.
            return data != null ? (byte[])data.Clone() : BlankPng(w, h);
        }

        static bool ReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (d == null) return false;
            byte[] sig = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A };
            if (d.Length >= 24 && StartsWith(d, sig) && d[12] == 'I' && d[13] == 'H' && d[14] == 'D' && d[15] == 'R')
            {
                width = BE32(d, 16);
                height = BE32(d, 20);
                return width > 0 && height > 0;
            }
            if (d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
            {
                int pos = 2;
                while (pos + 4 <= d.Length)
                {
                    if (d[pos] != 0xFF) return false;
                    int marker = d[pos + 1];
                    if (marker == 0xFF) { pos++; continue; }
                    if (marker == 0x01 || (marker >= 0xD0 && marker <= 0xD8)) { pos += 2; continue; }
                    int len = (d[pos + 2] << 8) | d[pos + 3];
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        if (pos + 9 > d.Length) return false;
                        height = (d[pos + 5] << 8) | d[pos + 6];
                        width = (d[pos + 7] << 8) | d[pos + 8];
                        return width > 0 && height > 0;
                    }
                    pos += 2 + len;
                }
            }
            return false;
        }

        static bool StartsWith(byte[] d, byte[] prefix)
        {
            for (int i = 0; i < prefix.Length; i++)
            {
                if (d[i] != prefix[i]) return false;
            }
            return true;
        }

        static int BE32(byte[] d, int pos)
        {
            return (d[pos] << 24) | (d[pos + 1] << 16) | (d[pos + 2] << 8) | d[pos + 3];
        }

        internal static byte[] BlankPng(int width, int height)
        {
            width = Math.Max(1, width);
            height = Math.Max(1, height);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            byte[] ihdr = new byte[13];
            PutBE32(ihdr, 0, width);
            PutBE32(ihdr, 4, height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // RGBA
            WriteChunk(png, "IHDR", ihdr);
            MemoryStream pixels = new MemoryStream();
            using (ZLibStream z = new ZLibStream(pixels, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + width * 4];
                for (int y = 0; y < height; y++) z.Write(row, 0, row.Length);
            }
            WriteChunk(png, "IDAT", pixels.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        static void PutBE32(byte[] d, int pos, int v)
        {
            d[pos] = (byte)(v >> 24);
            d[pos + 1] = (byte)(v >> 16);
            d[pos + 2] = (byte)(v >> 8);
            d[pos + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] body)
        {
            byte[] head = new byte[8];
            PutBE32(head, 0, body.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(body, 0, body.Length);
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8; i++) crc = Crc(crc, head[i]);
            foreach (byte b in body) crc = Crc(crc, b);
            byte[] tail = new byte[4];
            PutBE32(tail, 0, (int)(crc ^ 0xFFFFFFFF));
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte b)
        {
            crc ^= b;
            for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            return crc;
        }
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { }
    }

    public class Material : Object
    {
        Color m_Color = new Color(1f, 1f, 1f, 1f);

        internal Material() { }

        public Material(Material source)
        {
            name = source.name;
            m_Color = source.m_Color;
        }

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    /// <summary>As in Unity, reading material gives this renderer its own copy of the material it shares
    /// (a white one when it has none).</summary>
    public class Renderer : Component
    {
        Material m_Material;
        [NonSerialized] bool ownsMaterial;

        public Material material
        {
            get
            {
                if (!ownsMaterial)
                {
                    // The copy keeps the shared material's name, unlike Unity, which names the
                    // instance with " (Instance)" added.
                    m_Material = m_Material != null ? new Material(m_Material) : new Material();
                    ownsMaterial = true;
                }
                return m_Material;
            }
        }
    }

    public sealed class SpriteRenderer : Renderer
    {
        Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public sealed class Mesh : Object
    {
        /// <summary>
        /// Empty here, since this stub mesh holds no geometry; Unity's Clear removes the mesh's
        /// vertices and triangles.
        /// </summary>
        public void Clear() { }
    }

    /// <summary>As in Unity, reading mesh gives this filter its own copy of the shared mesh.</summary>
    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        [NonSerialized] bool ownsMesh;

        public Mesh mesh
        {
            get
            {
                if (!ownsMesh)
                {
                    Mesh copy = new Mesh();
                    if (m_Mesh != null) copy.name = m_Mesh.name + " Instance";
                    m_Mesh = copy;
                    ownsMesh = true;
                }
                return m_Mesh;
            }
        }

        public Mesh sharedMesh
        {
            get { return m_Mesh; }
        }
    }

    public sealed class Canvas : Behaviour
    {
    }
}
