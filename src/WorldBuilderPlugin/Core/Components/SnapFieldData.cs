/*
 * Makes a trigger zone that snaps entering objects into its own pose, either for any object that
 * passes a tag test, only for instances of one asset, or only for one specific object. On trigger
 * enter the chosen matcher decides. A match frees the object from a grab and moves it onto the
 * field's pose and centre. It then freezes its rigidbody, fires the enter action and hands the
 * object to the signal connector. The hologram is built by the same type switch: a cube for zones,
 * a copy of the asset's model, or a mesh-only clone of the target object. It is rebuilt whenever
 * the type, GUIDs or hologram flag change.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using WorldBuilder.Misc;

namespace WorldBuilder.Core.Components
{
    public partial class SnapFieldData : TriggerZoneData
    {
        /// <summary>
        /// Selects both the matcher in OnTriggerEnter and the kind of hologram GenerateHologram
        /// builds.
        /// </summary>
        [JsonProperty("SnapFieldType")]
        private SnapFieldTypes m_SnapFieldType = SnapFieldTypes.Zone;
        /// <summary>
        /// Only used by the tag behaviours; Object fields never check tags.
        /// </summary>
        [JsonProperty("Tags")]
        private HashSet<string> m_Tags = new HashSet<string>();
        [JsonProperty("SnapBehavior")]
        private SnapBehaviors m_SnapBehavior = SnapBehaviors.All;
        /// <summary>
        /// Orange at 35% opacity by default.
        /// </summary>
        [JsonProperty("ZoneColor")]
        private Color m_ZoneColor = new Color(1f, 0.5f, 0f, 0.35f);
        /// <summary>
        /// Holds Guid.ToString() output, and an empty string means unset. Matching compares these
        /// strings exactly.
        /// </summary>
        [JsonProperty("AssetGuid")]
        private string m_AssetGuid = "";
        [JsonProperty("ObjectGuid")]
        private string m_ObjectGuid = "";
        [JsonProperty("ShowHologram")]
        private bool m_ShowHologram = true;

        [JsonIgnore]
        public SnapFieldTypes SnapFieldType => m_SnapFieldType;
        [JsonIgnore]
        public SnapBehaviors SnapBehavior => m_SnapBehavior;
        [JsonIgnore]
        public HashSet<string> Tags => m_Tags;
        [JsonIgnore]
        public override Color Color => m_ZoneColor;
        [JsonIgnore]
        public string AssetGuid => m_AssetGuid;
        [JsonIgnore]
        public string ObjectGuid => m_ObjectGuid;
        [JsonIgnore]
        public bool ShowHologram => m_ShowHologram;
        /// <summary>
        /// A false value makes the hologram builders skip or strip renderers while keeping
        /// colliders.
        /// </summary>
        [JsonIgnore]
        protected override bool HasRenderer => m_ShowHologram;

        [Serializable]
        public enum SnapBehaviors
        {
            All,
            TagsEqual,
            TagsAny,
            TagsContainedIn
        }

        [Serializable]
        public enum SnapFieldTypes
        {
            Zone,
            Asset,
            Object
        }

        /// <summary>
        /// The type changes the hologram's shape, so the visual is rebuilt.
        /// </summary>
        public void ChangeSnapFieldType(SnapFieldTypes type)
        {
            m_SnapFieldType = type;
            RecreateVisual();
        }

        /// <summary>
        /// Affects matching only, so no visual rebuild is needed.
        /// </summary>
        public void ChangeSnapBehavior(SnapBehaviors behavior)
        {
            m_SnapBehavior = behavior;
        }

        /// <summary>
        /// Recolours the current visual in place, without rebuilding it.
        /// </summary>
        public void ChangeZoneColor(Color color)
        {
            m_ZoneColor = color;
            SetColor(m_Visual);
        }

        public void ChangeAssetGuid(Guid guid)
        {
            m_AssetGuid = guid.ToString();
            RecreateVisual();
        }

        public void ChangeObjectGuid(Guid guid)
        {
            m_ObjectGuid = guid.ToString();
            RecreateVisual();
        }

        public void ChangeShowHologram(bool show)
        {
            m_ShowHologram = show;
            RecreateVisual();
        }

        /// <summary>
        /// Only Asset fields need an asset. The GUID is reported whenever one is set, whatever the
        /// field's type.
        /// </summary>
        public override List<string> GetAssetReferences()
        {
            if (string.IsNullOrEmpty(m_AssetGuid)) return null;
            return new List<string> { m_AssetGuid };
        }

        /// <summary>
        /// Components are looked up in parents, so a hit on any child collider still finds the
        /// object's identifier and rigidbody.
        /// </summary>
        protected override void OnTriggerEnter(Collider other)
        {
            if (!enabled)
            {
                return;
            }

            var otherData = other.GetComponentInParent<ObjectIdentifierData>();
            if (otherData == null)
            {
                return;
            }

            bool result;
            if (SnapFieldType == SnapFieldTypes.Zone)
            {
                result = HandleZone(otherData);
            }
            else if (SnapFieldType == SnapFieldTypes.Asset)
            {
                result = HandleAsset(otherData);
            }
            else
            {
                result = HandleObject(otherData);
            }

            if (!result)
            {
                return;
            }

            // Detach from interactor loosely
            var grabInteractable = other.GetComponentInParent<XRGrabInteractable>();
            if (grabInteractable != null && grabInteractable.firstInteractorSelecting != null)
            {
                // Ends the current selection so the grab no longer drives the object after it has
                // been snapped.
                grabInteractable.interactionManager.SelectExit(grabInteractable.firstInteractorSelecting, grabInteractable);
            }

            // Snap position and rotation
            var zoneCenter = gameObject.GetComponent<TransformData>().Center;

            // Set the right position and rotation
            var otherTransformData = otherData.gameObject.GetComponent<TransformData>();
            otherTransformData.transform.position = transform.position;
            otherTransformData.transform.rotation = transform.rotation;
            // Pose is copied first, then the object is shifted so its centre meets the field's
            // centre under the new rotation.
            otherTransformData.ChangeCenterPosition(zoneCenter);

            // Rigidbody setup
            var otherRigidbody = other.GetComponentInParent<Rigidbody>();
            otherRigidbody.useGravity = false;
            otherRigidbody.velocity = Vector3.zero;
            otherRigidbody.angularVelocity = Vector3.zero;
            // Zeroing velocity and making the body kinematic keeps the snapped object from falling
            // or drifting away.
            otherRigidbody.isKinematic = true;

            // On trigger enter trigger set trigger state
            m_OnTriggerEnterAction?.Invoke();

            m_ObjectSignalConnector.SetObject(otherData);
        }

        private bool HandleZone(ObjectIdentifierData otherData)
        {
            return HandleBehavior(otherData);
        }

        private bool HandleAsset(ObjectIdentifierData otherData)
        {
            // Assets are identified through VisualObjectData, so objects without it never match an
            // Asset field.
            var visualData = otherData.GetComponent<VisualObjectData>();
            if (visualData == null)
            {
                return false;
            }

            // Check for same asset
            if (visualData.AssetGuid != m_AssetGuid)
            {
                return false;
            }

            return HandleBehavior(otherData);
        }

        /// <summary>
        /// Matches only on the exact GUID string; tags and SnapBehavior play no part.
        /// </summary>
        private bool HandleObject(ObjectIdentifierData otherData)
        {
            // Check for same object
            return otherData.GuidString == m_ObjectGuid;
        }

        private bool HandleBehavior(ObjectIdentifierData otherData)
        {
            // Tag behaviors
            if (SnapBehavior == SnapBehaviors.All)
            {
                return true;
            }
            else if (SnapBehavior == SnapBehaviors.TagsEqual)
            {
                return TagsUtility.IsEqual(m_Tags, otherData.Tags);
            }
            else if (SnapBehavior == SnapBehaviors.TagsAny)
            {
                return TagsUtility.HasOverlap(m_Tags, otherData.Tags);
            }
            else
            {
                // Any value beyond TagsAny falls through to IsContainedIn.
                return TagsUtility.IsContainedIn(m_Tags, otherData.Tags);
            }
        }

        /// <summary>
        /// May return null when the target object or asset cannot be found; the colour is applied
        /// to whatever was built.
        /// </summary>
        protected override GameObject CreateVisual()
        {
            var visual = GenerateHologram();
            SetColor(visual);

            return visual;
        }


        private GameObject GenerateHologram()
        {
            if (m_SnapFieldType == SnapFieldTypes.Object)
            {
                return CloneObject();
            }
            else if (m_SnapFieldType == SnapFieldTypes.Asset)
            {
                return SpawnAsset();
            }
            else
            {
                // cube
                return CreateCube();
            }
        }

        private GameObject CloneObject()
        {
            var snappedObjectData = ObjectManager.Instance.GetObjectIdentifierData(m_ObjectGuid);
            if (snappedObjectData == null)
            {
                // Object is not found
                return null;
            }

            // Check if any object
            if (snappedObjectData.gameObject.GetComponent<VisualObjectData>() == null)
            {
                return null;
            }

            var visual = new GameObject("TriggerZoneVisual_" + snappedObjectData.gameObject.name);

            // Starts under the source's parent with its position and scale. The final placement is
            // set after the loop.
            visual.transform.SetParent(snappedObjectData.transform.parent);
            visual.transform.position = snappedObjectData.transform.position;
            visual.transform.localScale = snappedObjectData.transform.localScale;

            foreach (var meshFilter in snappedObjectData.GetComponentsInChildren<MeshFilter>())
            {
                // Ignore meshes for child snap fields
                if (meshFilter.sharedMesh == null || meshFilter.gameObject.GetComponentInParent<TriggerZoneData>() != null)
                {
                    continue;
                }

                // Create subobject
                var subObj = new GameObject(meshFilter.gameObject.name);
                subObj.transform.SetParent(visual.transform);
                subObj.transform.position = meshFilter.transform.position;
                subObj.transform.localRotation = meshFilter.transform.localRotation;
                subObj.transform.localScale = meshFilter.transform.localScale;

                // Mesh setup
                var meshFilterNew = subObj.AddComponent<MeshFilter>();
                // The mesh is copied, so the hologram never shares the source's mesh asset.
                var mesh = UnityEngine.Object.Instantiate(meshFilter.sharedMesh);
                meshFilterNew.sharedMesh = mesh;

                var meshCollider = subObj.AddComponent<MeshCollider>();
                // Unity allows a trigger MeshCollider only when it is convex.
                meshCollider.convex = true;
                meshCollider.isTrigger = true; // needed for snap zones in other snap zones -> otherwise, on select enter -> the rigidbody of the parent snap zone gets removed

                // Add renderer
                if (HasRenderer)
                {
                    var meshRenderer = subObj.AddComponent<MeshRenderer>();
                    meshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                    var snappedMeshRenderer = meshFilter.GetComponent<Renderer>();

                    // One empty slot per material slot of the source renderer, or none when it has
                    // no renderer.
                    var mats = new Material[snappedMeshRenderer != null ? snappedMeshRenderer.sharedMaterials.Length : 0];
                    meshRenderer.materials = mats;
                }
            }

            // Fix the "center-ness" that was destroyed above
            var center = gameObject.GetComponent<TransformData>().Center;
            visual.transform.SetParent(transform);
            var snappedObjectTransform = snappedObjectData.GetComponent<TransformData>();
            visual.transform.position = center;
            visual.transform.rotation = transform.rotation;
            // Placed at the field's centre, then moved by the source's CenterOffset. This shows
            // where the object lands once its centre meets the field's centre.
            visual.transform.Translate(snappedObjectTransform.CenterOffset, Space.World);

            return visual;
        }

        // The hologram of the field's asset: its loaded model, under the field at the field's centre
        private GameObject SpawnAsset()
        {
            // No asset GUID means no hologram.
            if (string.IsNullOrEmpty(m_AssetGuid))
            {
                return null;
            }

            var asset = GetObjectFromAssetGuid<GameObject>(m_AssetGuid);
            if (asset == null)
            {
                return null;
            }

            var visual = UnityEngine.Object.Instantiate(asset);
            visual.name = "TriggerZoneVisual_" + asset.name;
            // Activated explicitly, since the clone keeps the source's active state.
            visual.SetActive(true);

            // All colliders become triggers so the hologram never blocks objects physically; mesh
            // colliders must be convex for that.
            foreach (var collider in visual.GetComponentsInChildren<Collider>())
            {
                if (collider is MeshCollider meshCollider)
                {
                    meshCollider.convex = true;
                }
                collider.isTrigger = true;
            }

            foreach (var visualRenderer in visual.GetComponentsInChildren<Renderer>())
            {
                if (HasRenderer)
                {
                    visualRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                }
                else
                {
                    // With the hologram hidden, only the renderers are removed. The colliders stay
                    // for detection.
                    Destroy(visualRenderer);
                }
            }

            // Unlike CloneObject, no centre offset is applied; the model's own origin sits at the
            // field's centre.
            var center = gameObject.GetComponent<TransformData>().Center;
            visual.transform.SetParent(transform);
            visual.transform.position = center;
            visual.transform.rotation = transform.rotation;

            return visual;
        }
    }
}
