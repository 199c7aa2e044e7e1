// Stand-in for the Unity engine (UnityEngine, UnityEngine.Rendering): meshes, materials, renderers, textures
// and sprites as plain values; nothing is rendered. PNG and JPG work is handed on to StbImageSharp and
// StbImageWriteSharp. Not Unity's code: a plain replacement written from the project's calls.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.Rendering;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On
    }

    public enum RenderQueue
    {
        Geometry = 2000,
        Transparent = 3000
    }

    public enum BlendMode
    {
        Zero = 0,
        One = 1,
        SrcAlpha = 5,
        OneMinusSrcAlpha = 10
    }
}

namespace UnityEngine
{
    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader of that name in this stub, unlike Unity, which returns null
        /// for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private HashSet<string> m_Keywords = new HashSet<string>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; set; }
        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureOffset { get; set; }
        public Vector2 mainTextureScale { get; set; } = new Vector2(1, 1);
        public int renderQueue { get; set; } = (int)RenderQueue.Geometry;

        public void SetFloat(string name, float value) => m_Floats[name] = value;
        public void SetInt(string name, int value) => m_Floats[name] = value;
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out float value) ? value : 0f;
        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public int[] triangles { get; set; } = new int[0];
        public Vector3[] normals { get; set; } = new Vector3[0];
        public Vector2[] uv { get; set; } = new Vector2[0];

        internal Mesh Copy()
        {
            return new Mesh
            {
                name = name,
                vertices = (Vector3[])vertices.Clone(),
                triangles = (int[])triangles.Clone(),
                normals = (Vector3[])normals.Clone(),
                uv = (Vector2[])uv.Clone()
            };
        }

        internal static Mesh CreateCube()
        {
            Mesh mesh = new Mesh { name = "Cube" };
            Vector3[] vertices = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                vertices[i] = new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f);
            }
            mesh.vertices = vertices;
            mesh.triangles = new[] { 0, 2, 1, 1, 2, 3, 4, 5, 6, 5, 7, 6, 0, 1, 4, 1, 5, 4, 2, 6, 3, 3, 6, 7, 0, 4, 2, 2, 4, 6, 1, 3, 5, 3, 7, 5 };
            return mesh;
        }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }

        /// <summary>
        /// Gives and sets the shared mesh itself in this stub; Unity's mesh getter makes a copy for
        /// this filter on first use.
        /// </summary>
        public Mesh mesh
        {
            get { return sharedMesh; }
            set { sharedMesh = value; }
        }
    }

    public class Renderer : Component
    {
        private Material[] m_Materials = new Material[1];

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public Material material
        {
            get { return m_Materials.Length > 0 ? m_Materials[0] : null; }
            set
            {
                Material[] newMaterials = m_Materials.Length > 0 ? materials : new Material[1];
                newMaterials[0] = value;
                m_Materials = newMaterials;
            }
        }

        public Material[] materials
        {
            get { return (Material[])m_Materials.Clone(); }
            set { m_Materials = (Material[])value.Clone(); }
        }

        // The stand-in makes no instances of materials, so the shared ones are the same
        public Material[] sharedMaterials => materials;
    }

    public class MeshRenderer : Renderer
    {
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private byte[] m_Pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            m_Pixels = new byte[width * height * 4];
        }

        public void SetPixel(int x, int y, Color color)
        {
            int index = (y * width + x) * 4;
            m_Pixels[index] = ToByte(color.r);
            m_Pixels[index + 1] = ToByte(color.g);
            m_Pixels[index + 2] = ToByte(color.b);
            m_Pixels[index + 3] = ToByte(color.a);
        }

        /// <summary>
        /// Coordinates outside the texture read a wrong pixel or throw in this stub, unlike Unity,
        /// which clamps or repeats them by wrapMode.
        /// </summary>
        public Color GetPixel(int x, int y)
        {
            int index = (y * width + x) * 4;
            return new Color(m_Pixels[index] / 255f, m_Pixels[index + 1] / 255f, m_Pixels[index + 2] / 255f, m_Pixels[index + 3] / 255f);
        }

        // Uploads the pixels to the graphics card in Unity; here there is none, and the pixels are already held
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(m_Pixels, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
                return stream.ToArray();
            }
        }

        public bool LoadImage(byte[] data)
        {
            try
            {
                StbImageSharp.ImageResult image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                width = image.Width;
                height = image.Height;
                m_Pixels = image.Data;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static byte ToByte(float value)
        {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public string sortingLayerName { get; set; }
    }

    public static class SortingLayer
    {
        private static List<string> s_Names = new List<string>();

        /// <summary>
        /// Any name gets an id here, numbered from 1 in order of first use, unlike Unity, where
        /// only the project's defined layers have ids.
        /// </summary>
        public static int NameToID(string name)
        {
            if (!s_Names.Contains(name))
            {
                s_Names.Add(name);
            }
            return s_Names.IndexOf(name) + 1;
        }
    }
}
