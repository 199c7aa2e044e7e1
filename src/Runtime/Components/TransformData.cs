/*
 * A data component that carries its object's local position, rotation and scale through Json.NET,
 * and measures or moves the object by the centre of its meshes. Serializing first copies the live
 * transform into the fields; loading only fills the fields, so AfterDeserialization must be called
 * afterwards to push them onto the transform.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    public class TransformData : DataComponentBase
    {
        [JsonProperty("LocalPosition")] private Vector3 m_LocalPosition = Vector3.zero;
        [JsonProperty("LocalRotation")] private Quaternion m_LocalRotation = Quaternion.identity;
        [JsonProperty("LocalScale")] private Vector3 m_LocalScale = Vector3.one;

        // The centre of the world bounds of the meshes under this object, or its position when it has none
        [JsonIgnore]
        public Vector3 Center
        {
            get
            {
                bool hasBounds = false;
                Vector3 min = Vector3.zero;
                Vector3 max = Vector3.zero;
                foreach (MeshFilter meshFilter in GetComponentsInChildren<MeshFilter>())
                {
                    if (meshFilter.sharedMesh == null)
                    {
                        continue;
                    }

                    foreach (Vector3 vertex in meshFilter.sharedMesh.vertices)
                    {
                        Vector3 point = meshFilter.transform.TransformPoint(vertex);
                        // The first vertex seeds both corners, so the zero start values don't pull
                        // the box toward the origin: world x values 2 and 4 give min 2 and max 4,
                        // not 0 and 4.
                        min = hasBounds ? Vector3.Min(min, point) : point;
                        max = hasBounds ? Vector3.Max(max, point) : point;
                        hasBounds = true;
                    }
                }

                return hasBounds ? (min + max) / 2f : transform.position;
            }
        }

        [JsonIgnore] public Vector3 CenterOffset { get { return transform.position - Center; } }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            m_LocalPosition = transform.localPosition;
            m_LocalRotation = transform.localRotation;
            m_LocalScale = transform.localScale;
        }

        public void ChangeCenterPosition(Vector3 center)
        {
            // Shifts the whole object by the gap between the wanted and the current centre: a
            // centre at x 1 asked to go to x 3 adds 2 to the position's x.
            transform.position += center - Center;
        }

        public override List<string> GetAssetReferences()
        {
            return null;
        }

        public override void AfterDeserialization()
        {
            transform.localPosition = m_LocalPosition;
            transform.localRotation = m_LocalRotation;
            transform.localScale = m_LocalScale;
        }
    }
}
