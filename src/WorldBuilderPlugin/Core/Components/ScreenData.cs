/*
 * Builds a flat rectangular screen in the XY plane and keeps its mesh, box collider, material and
 * shadow mode in line with the stored width, height and screen type. Awake and
 * AfterDeserialization create the mesh filter, renderer and an own material, then build the mesh
 * and collider. The Change methods edit the fields and rebuild, and the screen type decides which
 * side follows the content ratio. ChangeScreenType resets the texture mapping, then AdjustSize
 * re-enters ChangeWidth or ChangeHeight with ignoreScreenType set so the type checks are skipped.
 */
using UnityEngine;
using UnityEngine.Rendering;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace WorldBuilder.Core.Components
{
    public class ScreenData : DataComponentBase
    {
        [JsonProperty("Height")]
        protected float m_Height = 0.9f; // in m

        [JsonProperty("Width")]
        protected float m_Width = 1.6f; // in m

        [JsonProperty("IsDoubleSided")]
        protected bool m_IsDoubleSided = false;

        [JsonProperty("ScreenType")]
        protected ScreenTypes m_ScreenType = ScreenTypes.FixedWidth;

        [JsonProperty("HasShadow")]
        protected bool m_HasShadow = true;

        /// <summary>
        /// Not serialized and never reassigned here, so every derived size uses 16:9; a 1.6 m wide
        /// FixedWidth screen gets 1.6 / (16/9) = 0.9 m of height.
        /// </summary>
        [JsonIgnore]
        protected float m_ContentRatio = 16f / 9f; // default video ratio
        private const string SHADER_NAME = "Universal Render Pipeline/Simple Lit";

        [JsonIgnore]
        private MeshFilter m_MeshFilter;
        [JsonIgnore]
        protected MeshRenderer m_MeshRenderer;

        [JsonIgnore]
        public float Height => m_Height;
        [JsonIgnore]
        public float Width => m_Width;
        [JsonIgnore]
        public bool IsDoubleSided => m_IsDoubleSided;
        [JsonIgnore]
        public ScreenTypes ScreenType => m_ScreenType;
        [JsonIgnore]
        public bool HasShadow => m_HasShadow;

        protected virtual void Awake()
        {
            // The filter must exist before GenerateMesh, which returns without building anything
            // when no mesh filter is set.
            m_MeshFilter = AddOrGetComponent<MeshFilter>();
            m_MeshRenderer = AddOrGetComponent<MeshRenderer>();
            // Each screen gets its own material, so the texture scale and offset set by
            // CenterContentInMesh stay local to this screen.
            m_MeshRenderer.material = new Material(Shader.Find(SHADER_NAME));
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
            ScaleCollider(m_Width, m_Height);
        }

        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
        }

        /// <summary>
        /// Sizes of zero or less are ignored. Without ignoreScreenType, FixedHeight screens refuse
        /// width edits and FixedWidth screens derive the height from the width.
        /// </summary>
        public virtual void ChangeWidth(float width, bool ignoreScreenType = false)
        {
            if (width <= 0)
            {
                return;
            }

            if (m_ScreenType == ScreenTypes.FixedHeight && !ignoreScreenType)
            {
                return;
            }

            m_Width = width;

            if (!ignoreScreenType)
            {
                if (m_ScreenType == ScreenTypes.FixedWidth)
                {
                    // 3.2 m of width gives 3.2 / (16/9) = 1.8 m of height.
                    m_Height = m_Width / m_ContentRatio;
                }
                else if (m_ScreenType == ScreenTypes.FixedWidthAndFixedHeight)
                {
                    // Both sides are kept as given, so the texture is scaled and offset to keep
                    // the content ratio instead.
                    CenterContentInMesh();
                }
            }

            // Runs even with ignoreScreenType set, which is how AdjustSize gets a rebuilt mesh and
            // collider.
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
            ScaleCollider(m_Width, m_Height);
        }

        /// <summary>
        /// Only assigns fields; the mesh, collider and shadow mode are applied later by
        /// AfterDeserialization or the Change methods.
        /// </summary>
        public void SetData(float height, float width, bool isDoubleSided, ScreenTypes screenTypes, bool hasShadows)
        {
            m_Height = height;
            m_Width = width;
            m_IsDoubleSided = isDoubleSided;
            m_ScreenType = screenTypes;
            m_HasShadow = hasShadows;
        }

        public virtual void ChangeHeight(float height, bool ignoreScreenType = false)
        {
            if (height <= 0)
            {
                return;
            }

            // FixedWidth derives the height, so a direct height edit is refused unless
            // ignoreScreenType is set.
            if (m_ScreenType == ScreenTypes.FixedWidth && !ignoreScreenType)
            {
                return;
            }

            m_Height = height;

            if (!ignoreScreenType)
            {
                if (m_ScreenType == ScreenTypes.FixedHeight)
                {
                    // 0.9 m of height gives 0.9 × 16/9 = 1.6 m of width.
                    m_Width = m_Height * m_ContentRatio;
                }
                else if (m_ScreenType == ScreenTypes.FixedWidthAndFixedHeight)
                {
                    CenterContentInMesh();
                }
            }

            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
            ScaleCollider(m_Width, m_Height);
        }

        /// <summary>
        /// Only the mesh is rebuilt; the collider depends on width and height alone.
        /// </summary>
        public void ChangeIsDoubleSided(bool isDoubleSided)
        {
            m_IsDoubleSided = isDoubleSided;
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
        }

        public void ChangeScreenType(ScreenTypes screenType)
        {
            // Before Awake or AfterDeserialization there is no renderer, and the new type is not
            // stored at all.
            if (m_MeshRenderer == null || m_MeshRenderer.material == null)
            {
                return;
            }

            m_ScreenType = screenType;

            // Clears any crop left by FixedWidthAndFixedHeight, since the other types map the full
            // texture.
            m_MeshRenderer.material.mainTextureOffset = new Vector2(0, 0);
            m_MeshRenderer.material.mainTextureScale = new Vector2(1, 1);

            AdjustSize();
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
        }

        /// <summary>
        /// The value is stored even without a renderer, so AfterDeserialization can apply it later.
        /// </summary>
        public virtual void ChangeHasShadow(bool value)
        {
            m_HasShadow = value;
            if (m_MeshRenderer == null)
            {
                return;
            }

            m_MeshRenderer.shadowCastingMode = value ? ShadowCastingMode.On : ShadowCastingMode.Off;
        }

        /// <summary>
        /// Null means the screen references no assets.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            return null;
        }

        public override void AfterDeserialization()
        {
            m_MeshFilter = AddOrGetComponent<MeshFilter>();
            m_MeshRenderer = AddOrGetComponent<MeshRenderer>();

            // The previous material is destroyed before it is replaced, so it does not stay alive
            // unused.
            Destroy(m_MeshRenderer.material);
            m_MeshRenderer.material = new Material(Shader.Find(SHADER_NAME));

            // Awake never sets the shadow mode, so the stored value is applied here.
            ChangeHasShadow(m_HasShadow);
            GenerateMesh(m_Width, m_Height, m_IsDoubleSided, m_ScreenType);
            ScaleCollider(m_Width, m_Height);
        }

        /// <summary>
        /// With no meshFilter argument the mesh goes to the component's own filter, and nothing is
        /// built when that is missing too.
        /// </summary>
        protected void GenerateMesh(float width, float height, bool isDoubleSided, ScreenTypes screenType, MeshFilter meshFilter = null)
        {
            if (meshFilter == null)
            {
                if (m_MeshFilter == null)
                {
                    return;
                }
            }

            // The quad's pivot is its bottom-left corner, with the top-right corner at (width,
            // height).
            Mesh mesh = new Mesh();

            // Vertices
            Vector3[] vertices = new Vector3[4]
            {
                new Vector3(0, 0, 0),
                new Vector3(width, 0, 0),
                new Vector3(0, height, 0),
                new Vector3(width, height, 0),
            };
            mesh.vertices = vertices;

            // Triangles
            int[] tris = new int[6] { 0, 2, 1, 2, 3, 1 };
            // Two triangles, (0,2,1) and (2,3,1), cover the quad. Their normals all point along
            // -Z.
            mesh.triangles = tris;

            // Normals
            Vector3[] normals = new Vector3[4]
            {
            -Vector3.forward,
            -Vector3.forward,
            -Vector3.forward,
            -Vector3.forward,
            };

            mesh.normals = normals;

            // UV
            Vector2[] uv = new Vector2[4]
            {
            new Vector2(0, 0),
            new Vector2(1, 0),
            new Vector2(0, 1),
            new Vector2(1, 1),
            };

            // UVs always span the whole texture; cropping is done by the material's texture scale
            // and offset.
            mesh.uv = uv;

            if (meshFilter == null)
            {
                m_MeshFilter.mesh = mesh;
            }
            else
            {
                meshFilter.mesh = mesh;
            }
        }

        protected virtual void ScaleCollider(float width, float height)
        {
            BoxCollider collider = AddOrGetComponent<BoxCollider>();

            collider.size = new Vector3(width, height, collider.size.z);
            // The centre sits at half the size because the mesh starts at the origin. The
            // collider's z size and z centre are kept.
            collider.center = new Vector3(width / 2, height / 2, collider.center.z);
        }

        protected void CenterContentInMesh()
        {
            if (m_MeshRenderer == null || m_MeshRenderer.material == null)
            {
                return;
            }

            // For 1 m × 0.9 m, 0.9 × 16/9 = 1.6 ≥ 1, so scale is (1, 1.6) and the y offset is
            // -(1.6 − 1) / 1 / 2 = -0.3. For 3.2 m × 0.9 m, the else branch gives scale (2, 1) and
            // an x offset of -(3.2 − 1.6) / 1.6 / 2 = -0.5.
            if (m_Width <= m_Height * m_ContentRatio)
            {
                m_MeshRenderer.material.mainTextureScale = new Vector2(1f, m_Height * m_ContentRatio / m_Width);
                m_MeshRenderer.material.mainTextureOffset = new Vector2(0f, -(m_Height * m_ContentRatio - m_Width) / m_Width / 2f);
            }
            else
            {
                m_MeshRenderer.material.mainTextureScale = new Vector2(m_Width / m_Height / m_ContentRatio, 1f);
                m_MeshRenderer.material.mainTextureOffset = new Vector2(-(m_Width - m_Height * m_ContentRatio) / (m_Height * m_ContentRatio) / 2f, 0f);
            }
        }

        /// <summary>
        /// Called after a type change. It derives the dependent side through ChangeHeight or
        /// ChangeWidth with ignoreScreenType set, so the new type's guard cannot block it.
        /// </summary>
        protected void AdjustSize()
        {
            if (m_ScreenType == ScreenTypes.FixedWidth)
            {
                float newHeight = m_Width / m_ContentRatio;
                ChangeHeight(newHeight, true);
            }
            else if (m_ScreenType == ScreenTypes.FixedHeight)
            {
                float newWidth = m_Height * m_ContentRatio;
                ChangeWidth(newWidth, true);
            }
            else if (m_ScreenType == ScreenTypes.FixedWidthAndFixedHeight)
            {
                CenterContentInMesh();
            }
        }

        /// <summary>
        /// Stored as a byte-backed enum; the serialized field uses these three values.
        /// </summary>
        [System.Serializable]
        public enum ScreenTypes : byte
        {
            FixedWidth,
            FixedHeight,
            FixedWidthAndFixedHeight
        }
    }
}
