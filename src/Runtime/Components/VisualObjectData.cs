/*
 * Describes a mesh object placed from an asset GUID, with an optional material override and an
 * object type that decides how it can be interacted with. The type is kept as an enum at runtime
 * and mirrored to a string for serialization: OnSerializing writes the string, and
 * AfterDeserialization parses it back. After deserialization, the object either loses its physics,
 * teleport and grab components, or has them added by type when LoadShallowAssets is set. Exposed
 * child index paths are stored and passed on to the ObjectIdentifierData on the same object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;

namespace WorldBuilder.Core.Components
{
    public class VisualObjectData : DataComponentBase
    {
        #region Member variables

        // Serializable variables
        [JsonIgnore] public string AssetGuid => m_AssetGuid;
        [JsonProperty("AssetGuid")] private string m_AssetGuid = "";
        [JsonProperty("MaterialGuid")] private string m_MaterialGuid = "";
        /// <summary>
        /// String form of m_ObjectType. Enum.Parse throws on an empty or unknown name, so the
        /// default "" cannot be deserialized until OnSerializing has filled it.
        /// </summary>
        [JsonProperty("VisualObjectType")] private string m_VisualObjectType = "";
        /// <summary>
        /// Each array is one index path. The list stays null until SetExposedChildrenIndexPaths is
        /// called.
        /// </summary>
        [JsonProperty("ExposedChildrenIndexPaths")] private List<int[]> m_ExposedChildrenIndexPaths;

        [JsonIgnore] public VisualObjectTypes ObjectType => m_ObjectType;

        // Non-serializable variables
        [JsonIgnore] private VisualObjectTypes m_ObjectType;
        [JsonIgnore] private MeshFilter m_Filter;
        [JsonIgnore] private MeshRenderer m_Renderer;
        public MeshRenderer Renderer => m_Renderer;
        [JsonIgnore] private Collider m_Collider;
        [JsonIgnore] private Rigidbody m_Rigidbody;
        [JsonIgnore] public List<int[]> ExposedChildrenIndexPaths => m_ExposedChildrenIndexPaths;

        #endregion

        /// <summary>
        /// Adds a MeshCollider unless the type is Ghost, and a Rigidbody only for Grabbable, based
        /// on the type held at Awake time. HandleHopperAssets later adds or removes components for
        /// the deserialized type.
        /// </summary>
        private void Awake()
        {
            m_Filter = this.AddOrGetComponent<MeshFilter>();
            m_Renderer = this.AddOrGetComponent<MeshRenderer>();
            if (m_ObjectType != VisualObjectTypes.Ghost)
            {
                m_Collider = this.AddOrGetComponent<MeshCollider>();
            }
            if (m_ObjectType == VisualObjectTypes.Grabbable)
            {
                m_Rigidbody = this.AddOrGetComponent<Rigidbody>();
            }
        }

        /// <summary>
        /// Only stores the GUID. No mesh is loaded here.
        /// </summary>
        public void SetGuid(Guid guid)
        {
            m_AssetGuid = guid.ToString();
        }

        [System.Runtime.Serialization.OnSerializing]
        internal void OnSerializingMethod(System.Runtime.Serialization.StreamingContext context)
        {
            m_VisualObjectType = m_ObjectType.ToString();
        }

        /// <summary>
        /// Always includes m_AssetGuid, even when it is empty. The material GUID is added only when
        /// set.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            List<string> guids = new List<string>();
            guids.Add(m_AssetGuid);
            if (!string.IsNullOrEmpty(m_MaterialGuid))
            {
                guids.Add(m_MaterialGuid);
            }
            return guids;
        }

        /// <summary>
        /// The type is parsed before either handler runs, because HandleHopperAssets switches on
        /// it. Guid.Parse throws on a malformed material GUID.
        /// </summary>
        public override void AfterDeserialization()
        {
            m_Filter = this.AddOrGetComponent<MeshFilter>();
            m_Renderer = this.AddOrGetComponent<MeshRenderer>();
            m_ObjectType = Enum.Parse<VisualObjectTypes>(m_VisualObjectType);

            if (!string.IsNullOrEmpty(m_MaterialGuid))
            {
                ChangeMaterial(Guid.Parse(m_MaterialGuid));
            }

            if (LoadShallowAssets)
            {
                HandleHopperAssets();
            }
            else
            {
                HandleWorldBuilderAssets();
            }
        }

        /// <summary>
        /// Requires an ObjectIdentifierData on the same object. Each path is copied into a list and
        /// passed to AddExposedChildPath.
        /// </summary>
        public void SetExposedChildrenIndexPaths(List<int[]> indexPaths)
        {
            m_ExposedChildrenIndexPaths = indexPaths;

            ObjectIdentifierData identifierData = GetComponent<ObjectIdentifierData>();
            foreach (int[] indexPath in indexPaths)
            {
                identifierData.AddExposedChildPath(indexPath.ToList());
            }
        }

        // Removes physics, teleportation, grabability
        private void HandleWorldBuilderAssets()
        {
            // Only components on this GameObject are removed, not those on its children. Unity's
            // Destroy takes effect at the end of the frame.
            if (TryGetComponent<Rigidbody>(out Rigidbody rigidbody))
            {
                Destroy(rigidbody);
            }

            if (TryGetComponent<TeleportationArea>(out TeleportationArea teleportationArea))
            {
                Destroy(teleportationArea);
            }

            if (TryGetComponent<XRGrabInteractable>(out XRGrabInteractable grabInteractable))
            {
                Destroy(grabInteractable);
            }
        }

        // Adds physics, teleportation, grabability. Or destroys physics if ghost.
        private void HandleHopperAssets()
        {
            // Ghost loses its Rigidbody and MeshCollider, Grabbable gains grab support, and every
            // other type becomes a teleport surface.
            switch (m_ObjectType)
            {
                case VisualObjectTypes.Ghost:
                    if (TryGetComponent<Rigidbody>(out Rigidbody rigidbody))
                    {
                        Destroy(rigidbody);
                    }

                    if (TryGetComponent<MeshCollider>(out MeshCollider meshCollider))
                    {
                        Destroy(meshCollider);
                    }
                    break;

                case VisualObjectTypes.Grabbable:
                    m_Rigidbody = this.AddOrGetComponent<Rigidbody>();
                    // Unity needs convex MeshColliders under a non-kinematic Rigidbody. Colliders
                    // without a shared mesh are left unchanged.
                    MeshCollider[] childColliders = GetComponentsInChildren<MeshCollider>();
                    foreach (MeshCollider collider in childColliders)
                    {
                        if (collider.sharedMesh != null)
                        {
                            collider.convex = true;
                        }
                    }

                    SetLayerWithChildren(transform, INTERACTABLE_LAYER);

                    XRGrabInteractable grabInteractable = this.AddOrGetComponent<XRGrabInteractable>();
                    // Converts the layer index to a single-bit mask. For example, layer 3 would
                    // give a mask of 8.
                    grabInteractable.interactionLayers = 1 << INTERACTABLE_LAYER;
                    grabInteractable.useDynamicAttach = true;
                    grabInteractable.matchAttachPosition = true;
                    grabInteractable.matchAttachRotation = true;
                    grabInteractable.snapToColliderVolume = true;
                    grabInteractable.reinitializeDynamicAttachEverySingleGrab = true;

                    break;

                default:
                    SetLayerWithChildren(transform, TELEPORT_LAYER);
                    TeleportationArea teleportationArea = this.AddOrGetComponent<TeleportationArea>();
                    teleportationArea.interactionLayers = 1 << TELEPORT_LAYER;
                    break;
            }
        }

        /// <summary>
        /// Depth-first pass that sets the layer on the root and every descendant.
        /// </summary>
        private void SetLayerWithChildren(Transform root, int layer)
        {
            root.gameObject.layer = layer;
            foreach (Transform child in root)
            {
                SetLayerWithChildren(child, layer);
            }
        }

        /// <summary>
        /// Changes only the field. Components are not updated until the next AfterDeserialization,
        /// and the string is updated on serialization.
        /// </summary>
        public void ChangeObjectType(VisualObjectTypes objectType)
        {
            m_ObjectType = objectType;
        }

        /// <summary>
        /// Guid.Empty clears the stored GUID and leaves the current materials in place. Otherwise
        /// the GUID is stored even when the lookup returns no material.
        /// </summary>
        public void ChangeMaterial(Guid materialGuid)
        {
            if (materialGuid == Guid.Empty)
            {
                m_MaterialGuid = "";
                return;
            }

            m_MaterialGuid = materialGuid.ToString();
            Material material = GetObjectFromAssetGuid<Material>(m_MaterialGuid);

            if (material != null)
            {
                // Get all renderers in the hierarchy under this object
                Renderer[] renderers = gameObject.GetComponentsInChildren<Renderer>();
                // Every slot of every renderer found is replaced. For example, a renderer with
                // three slots gets the same material in all three.
                foreach (Renderer childRenderer in renderers)
                {
                    // Apply the material to each child renderer
                    Material[] newMaterials = childRenderer.materials;
                    for (int i = 0; i < childRenderer.materials.Length; i++)
                    {
                        newMaterials[i] = material;
                    }

                    // Set the updated materials array back to the renderer
                    childRenderer.materials = newMaterials;
                }
            }
        }
    }
}
