/*
 * Turns the object into a box trigger that reports on two signal connectors: a boolean set true
 * when a collider enters and false when one leaves, and an object signal carrying the
 * ObjectIdentifierData on or above the entering collider. Awake adds the trigger collider and
 * builds a child cube visual; AfterDeserialization sets up both connectors and rebuilds the visual
 * so a loaded colour shows.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Rendering;
using WorldBuilder.AssetManagment;
using WorldBuilder.Signals;

namespace WorldBuilder.Core.Components
{
    public class TriggerZoneData : DataComponentBase
    {
        private const string SHADER_NAME = "Universal Render Pipeline/Lit";

        /// <summary>
        /// Saved as "Color"; defaults to green at alpha 0.35, so the zone can be seen through.
        /// </summary>
        [JsonProperty("Color")]
        private Color m_Color = new Color(0f, 1f, 0f, 0.35f);
        [JsonProperty("IsTriggeredSignalConnector")]
        private SignalConnector m_IsTriggeredSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Boolean);
        [JsonProperty("ObjectSignalConnector")]
        protected SignalConnector m_ObjectSignalConnector = new SignalConnector(SignalTypes.Unknown, SignalTypes.Object);

        [JsonIgnore]
        protected GameObject m_Visual;
        /// <summary>
        /// Run first on each enter; Awake makes it set the boolean signal true, and subclasses may
        /// replace it.
        /// </summary>
        [JsonIgnore]
        protected Action m_OnTriggerEnterAction;

        /// <summary>
        /// SetColor reads this property, not the field, so an override decides the visual's colour.
        /// </summary>
        [JsonIgnore]
        public virtual Color Color => m_Color;
        /// <summary>
        /// When false, CreateCube removes the cube's MeshRenderer, leaving the zone unseen.
        /// </summary>
        [JsonIgnore]
        protected virtual bool HasRenderer => true;
        [JsonIgnore]
        public SignalConnector IsTriggeredSignalConnector => m_IsTriggeredSignalConnector;
        [JsonIgnore]
        public SignalConnector ObjectSignalConnector => m_ObjectSignalConnector;

        private void Awake()
        {
            // Reuses a BoxCollider already on the object; as a trigger it reports entries and
            // exits and stops nothing.
            BoxCollider triggerCollider = AddOrGetComponent<BoxCollider>();
            triggerCollider.isTrigger = true;
            m_OnTriggerEnterAction = () => m_IsTriggeredSignalConnector.SetBool(true);
            m_Visual = CreateVisual();
        }

        public override List<string> GetAssetReferences()
        {
            return null;
        }

        public override void AfterDeserialization()
        {
            m_IsTriggeredSignalConnector.Setup();
            m_ObjectSignalConnector.Setup();

            RecreateVisual();
        }

        protected virtual void OnTriggerEnter(Collider other)
        {
            // Unity delivers trigger messages to disabled behaviours too, so this check keeps a
            // disabled zone silent.
            if (!enabled)
            {
                return;
            }

            m_OnTriggerEnterAction?.Invoke();

            // Searches the collider's own object and then its parents, so a collider on a child of
            // an identified object still gives that object; with none found only the boolean is
            // raised.
            var otherData = other.GetComponentInParent<ObjectIdentifierData>();
            if (otherData != null)
            {
                m_ObjectSignalConnector.SetObject(otherData);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (!enabled)
            {
                return;
            }

            m_IsTriggeredSignalConnector.SetBool(false);
        }

        protected virtual GameObject CreateVisual()
        {
            var visual = CreateCube();
            SetColor(visual);

            return visual;
        }

        protected void RecreateVisual()
        {
            if (m_Visual != null)
            {
                // The materials are the visual's own, made by SetColor
                foreach (var visualRenderer in m_Visual.GetComponentsInChildren<Renderer>())
                {
                    Array.ForEach(visualRenderer.sharedMaterials, Destroy);
                }
                Destroy(m_Visual);
            }

            m_Visual = CreateVisual();
        }

        protected GameObject CreateCube()
        {
            var cube = GameObject.CreatePrimitive(PrimitiveType.Cube);
            cube.name = "TriggerZoneVisual";
            cube.transform.SetParent(transform);
            cube.transform.localPosition = Vector3.zero;
            cube.transform.localRotation = Quaternion.identity;
            cube.transform.localScale = Vector3.one;
            // The visual's own collider is a trigger too, so the cube never pushes or blocks
            // anything.
            cube.GetComponent<Collider>().isTrigger = true;

            var meshRenderer = cube.GetComponent<MeshRenderer>();
            if (HasRenderer)
            {
                meshRenderer.shadowCastingMode = ShadowCastingMode.Off;
            }
            else
            {
                Destroy(meshRenderer);
            }

            return cube;
        }

        // Gives the visual's renderers transparent materials of the zone's colour
        protected void SetColor(GameObject visual)
        {
            if (visual == null)
            {
                return;
            }

            foreach (var visualRenderer in visual.GetComponentsInChildren<Renderer>())
            {
                var materials = visualRenderer.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    // A new material for each slot, so every visual owns its materials, which
                    // RecreateVisual destroys.
                    materials[i] = new Material(Shader.Find(SHADER_NAME));
                    MaterialSurfaceType.SetSurfaceType(materials[i], MaterialSurfaceType.SurfaceType.Transparent);
                    materials[i].color = Color;
                }

                // Assigned back whole, because the materials getter hands out a copy of the array.
                visualRenderer.materials = materials;
            }
        }
    }
}
