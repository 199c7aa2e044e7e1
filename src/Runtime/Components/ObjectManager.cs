/*
 * A process-wide lookup from an object's GuidString to its ObjectIdentifierData; registering a
 * GuidString again keeps the later object, and a null or unknown GuidString looks up as null.
 */
using System.Collections.Generic;

namespace WorldBuilder.Core.Components
{
    public class ObjectManager
    {
        private static ObjectManager s_Instance = new ObjectManager();

        private Dictionary<string, ObjectIdentifierData> m_Objects = new Dictionary<string, ObjectIdentifierData>();

        public static ObjectManager Instance { get { return s_Instance; } }

        public void RegisterObject(ObjectIdentifierData objectIdentifierData)
        {
            m_Objects[objectIdentifierData.GuidString] = objectIdentifierData;
        }

        public void DeregisterObject(ObjectIdentifierData objectIdentifierData)
        {
            // Removes the entry only if it still holds this very instance, so an object
            // deregistering after another took over its GuidString leaves that other one
            // registered.
            if (m_Objects.TryGetValue(objectIdentifierData.GuidString, out ObjectIdentifierData registered)
                && ReferenceEquals(registered, objectIdentifierData))
            {
                m_Objects.Remove(objectIdentifierData.GuidString);
            }
        }

        public ObjectIdentifierData GetObjectIdentifierData(string guid)
        {
            if (guid == null || !m_Objects.TryGetValue(guid, out ObjectIdentifierData objectIdentifierData))
            {
                return null;
            }

            return objectIdentifierData;
        }
    }
}
