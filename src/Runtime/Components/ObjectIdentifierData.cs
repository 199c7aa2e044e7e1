/*
 * Gives a scene object a GUID, a name, tags and an optional parent GUID, and registers it with
 * ObjectManager. It also records exposed children: descendants reached by a list of child indices
 * from this transform. Each path is paired by position with a GUID in a parallel list. When a path
 * is added or loaded, that descendant gets its own ObjectIdentifierData, VisibilityData and
 * TransformData. It then takes the paired GUID, is marked as an exposed child and is registered.
 * Serializing copies the live GUID and object name into the stored strings, and
 * AfterDeserialization reverses this. ReconstructParents restores parenting from the stored parent
 * GUID, so the parent must already be registered.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    public class ObjectIdentifierData : DataComponentBase
    {
        [JsonProperty("GuidString")] private string m_GuidString = "";
        [JsonProperty("ObjectName")] private string m_ObjectName = "";
        [JsonProperty("ExposedChildPaths")] private List<List<int>> m_ExposedChildPaths = new List<List<int>>();
        [JsonProperty("ExposedChildGuids")] private List<string> m_ExposedChildGuids = new List<string>();
        [JsonProperty("IsExposedChildren")] private bool m_IsExposedChildren = false;
        [JsonProperty("Tags")] private HashSet<string> m_Tags = new HashSet<string>();
        [JsonProperty("ParentGuid")] private string m_ParentGuid;

        /// <summary>
        /// A new GUID is made at creation. It is replaced by the stored one in
        /// AfterDeserialization, or by the one SetGuidAndParentAndRegister receives.
        /// </summary>
        [JsonIgnore] private Guid m_Guid = Guid.NewGuid();

        [JsonIgnore] public Guid Guid { get { return m_Guid; } }
        /// <summary>
        /// Reads the live m_Guid, not m_GuidString, which is only refreshed while serializing.
        /// </summary>
        [JsonIgnore] public string GuidString { get { return m_Guid.ToString(); } }

        [JsonIgnore] public string Name { get { return m_ObjectName; } }
        [JsonIgnore] public List<List<int>> ExposedChildPaths { get { return m_ExposedChildPaths; } }
        [JsonIgnore] public List<string> ExposedChildGuids { get { return m_ExposedChildGuids; } }
        [JsonIgnore] public bool IsExposedChildren { get { return m_IsExposedChildren; } }
        [JsonIgnore] public string ParentGuidAsString { get { return m_ParentGuid; } }
        [JsonIgnore] public HashSet<string> Tags { get { return m_Tags; } }

        private void OnDestroy()
        {
            ObjectManager.Instance?.DeregisterObject(this);
        }

        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            m_GuidString = m_Guid.ToString();
            // Unity's overloaded equality makes this false once the component is destroyed, so the
            // name is not read from a destroyed object.
            if (this != null && gameObject != null)
            {
                m_ObjectName = gameObject.name;
            }
        }

        public void ChangeName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            m_ObjectName = name;
            gameObject.name = name;
        }

        public void AddExposedChildPath(List<int> path)
        {
            // The first index is removed from the caller's own list before the path is compared
            // and stored; for example, [0, 2, 1] becomes [2, 1].
            path.RemoveAt(0);
            if(ContainsChildPath(path))
            {
                return;
            }

            if (path != null && path.Count > 0)
            {
                // The new GUID is appended to its list in step with the path, so index i in one
                // list matches index i in the other.
                string guid = System.Guid.NewGuid().ToString();
                m_ExposedChildPaths.Add(path);
                m_ExposedChildGuids.Add(guid);
                EnsureObjectIdentifierDataOnExposedChild(path, guid);
            }
        }

        public bool ContainsChildPath(List<int> childPath)
        {
            // First keep only stored paths of the same length, then drop any that differ at each
            // position. For example, stored [[1,2],[1,3],[4]] and query [1,3] leave [1,2],[1,3]
            // after the length filter, and [1,3] after position 1. Exactly one match gives true.
            List<List<int>> matchings = m_ExposedChildPaths.FindAll(delegate (List<int> x) {
                return childPath.Count == x.Count;
            });
            for (int i = 0; i < childPath.Count; ++i)
            { 
                matchings.RemoveAll(delegate (List<int> x) { return x[i] != childPath[i]; });
            }
            return matchings.Count == 1;
        }

        public void RemoveExposedChildPath(List<int> path)
        {
            // IndexOf compares List<int> by reference, so only the very list instance that was
            // stored is found. The GUID at the same index is removed too, to keep both lists
            // aligned.
            int index = m_ExposedChildPaths.IndexOf(path);
            if (index >= 0)
            {
                m_ExposedChildPaths.RemoveAt(index);
                m_ExposedChildGuids.RemoveAt(index);
            }
        }

        public void ClearExposedChildPaths()
        {
            m_ExposedChildPaths.Clear();
            m_ExposedChildGuids.Clear();
        }

        public List<ObjectIdentifierData> GetExposedChildrenObjectIdentifiers()
        {
            List<ObjectIdentifierData> result = new List<ObjectIdentifierData>();
            foreach (List<int> path in m_ExposedChildPaths)
            {
                // Paths that no longer resolve are skipped. Resolved children without an
                // identifier get one added by the helper.
                var data = GetChildObjectIdentifierDataByPath(path);

                if (data != null)
                {
                    result.Add(data);
                }
            }

            return result;
        }

        private ObjectIdentifierData GetChildObjectIdentifierDataByPath(List<int> path)
        {
            var gameObject = GetChildByPath(path);

            if(gameObject != null)
            {
                var identifier = gameObject.GetComponent<ObjectIdentifierData>();
                if(identifier == null)
                {
                    identifier = gameObject.AddComponent<ObjectIdentifierData>();
                }
                return identifier;
            }

            return null;
        }

        private void EnsureObjectIdentifierDataOnExposedChild(List<int> path, string guid)
        {
            var identifier = GetChildObjectIdentifierDataByPath(path);
            if (identifier != null)
            {
                identifier.AddOrGetComponent<VisibilityData>();
                identifier.AddOrGetComponent<TransformData>();

                // This object's GUID becomes the child's parent GUID; the child takes the GUID
                // from the parallel list.
                identifier.SetGuidAndParentAndRegister(m_Guid.ToString(), guid);
            }
        }

        public void SetGuidAndParentAndRegister(string parentGuid, string childGuid)
        {
            // The object is deregistered before its GUID changes and registered again after, so
            // the manager sees it only under the new GUID.
            ObjectManager.Instance?.DeregisterObject(this);
            m_ParentGuid = parentGuid;
            m_Guid = new Guid(childGuid);
            m_IsExposedChildren = true;
            ObjectManager.Instance?.RegisterObject(this);
        }

        public void SetParent(ObjectIdentifierData parent)
        {
            if (parent == null)
            {
                m_ParentGuid = null;
                // A null parent moves the object to the scene root and clears the stored parent
                // GUID.
                transform.SetParent(null);
                return;
            }
            m_ParentGuid = parent.GuidString;
            transform.SetParent(parent.transform);
        }

        private GameObject GetChildByPath(List<int> path)
        {
            Transform currentTransform = transform;

            foreach (int index in path)
            {
                // Each index picks a child of the previous transform; [2, 1] means the third
                // child, then that child's second child. Any out-of-range index logs a warning and
                // gives null.
                if (index < 0 || index >= currentTransform.childCount)
                {
                    Debug.LogWarning($"Invalid path index {index} for object {gameObject.name}");
                    return null;
                }
                currentTransform = currentTransform.GetChild(index);
            }

            return currentTransform.gameObject;
        }

        public override List<string> GetAssetReferences()
        {
            return null;
        }

        public void ReconstructParents()
        {
            if(string.IsNullOrEmpty(m_ParentGuid))
            {
                return;
            }

            // When no ObjectManager instance exists, this yields null, and SetParent then detaches
            // the object and clears m_ParentGuid.
            var parent = ObjectManager.Instance?.GetObjectIdentifierData(m_ParentGuid);

            SetParent(parent);
        }

        public override void AfterDeserialization()
        {
            ObjectManager.Instance?.DeregisterObject(this);

            // The stored GUID string replaces the one made at construction; registration is redone
            // around the change.
            m_Guid = new Guid(m_GuidString);

            ObjectManager.Instance?.RegisterObject(this);
            // An empty stored name takes the object's current name; otherwise the stored name is
            // applied to the object.
            if (string.IsNullOrEmpty(m_ObjectName))
            {
                m_ObjectName = gameObject.name;
            }
            else
            {
                gameObject.name = m_ObjectName;
            }

            if (m_ExposedChildPaths == null)
            {
                m_ExposedChildPaths = new List<List<int>>();
            }
            int i = 0;
            // GUIDs are read by the same index as paths, so m_ExposedChildGuids needs at least as
            // many entries as m_ExposedChildPaths.
            foreach(List<int> path in m_ExposedChildPaths)
            {
                string guid = m_ExposedChildGuids[i];
                EnsureObjectIdentifierDataOnExposedChild(path, guid);
                i++;
            }
        }
    }
}
