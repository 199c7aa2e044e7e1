/*
 * Asset metadata that round-trips through both Unity serialization and Newtonsoft JSON. Both paths
 * call the same pair of methods. Before serializing, the runtime values are turned into storable
 * forms: the Guid becomes a string, the icon becomes PNG bytes, and thumbnails become two parallel
 * lists of bytes and types. After deserializing, those values are rebuilt, with textures decoded
 * from PNG data. The runtime fields are not marked for JSON, so only the serialized forms are
 * written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using UnityEngine;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    [Serializable]
    public class AssetMetaData : ISerializationCallbackReceiver
    {
        [JsonProperty] private string m_IdString;
        [JsonProperty] private AssetTypes m_AssetType;
        [JsonProperty] private AssetOrigin m_Origin = new AssetOrigin();

        [JsonProperty] private string m_Name;
        [JsonProperty] private string m_Description;
        [JsonProperty] private byte[] m_IconRaw;
        /// <summary>
        /// Element i holds the serialized form of the thumbnail whose type is at index i of
        /// m_ThumbnailTypesSerialized, so both lists must stay the same length.
        /// </summary>
        [JsonProperty] private List<byte[]> m_ThumbnailsSerialized = new List<byte[]>();
        [JsonProperty] private List<Thumbnail.ThumbnailType> m_ThumbnailTypesSerialized = new List<Thumbnail.ThumbnailType>();
        
        // These are initialized at deserialization based on the strings, ints, and bytes above
        private Guid m_Id;
        private Texture2D m_Icon;
        private List<Thumbnail> m_Thumbnails;

        [JsonIgnore] public Guid Id { get { return m_Id; } }
        [JsonIgnore] public AssetTypes AssetType { get { return m_AssetType; } }
        [JsonIgnore] public AssetOrigin Origin { get { return m_Origin; } }
        [JsonIgnore] public string Name { get { return m_Name; } }
        
        
        public void OnBeforeSerialize()
        {
            m_IdString = m_Id.ToString();
            m_IconRaw = m_Icon == null ? null : m_Icon.EncodeToPNG();
            
            // The lists are cleared first so that repeated serialization does not append duplicate
            // thumbnails.
            m_ThumbnailsSerialized.Clear();
            m_ThumbnailTypesSerialized.Clear();
            
            if (m_Thumbnails != null)
            {
                foreach (var thumbnail in m_Thumbnails)
                {
                    m_ThumbnailsSerialized.Add(thumbnail.ThumbnailSerializable());
                    m_ThumbnailTypesSerialized.Add(thumbnail.Type);
                }
            }
        }

        /// <summary>
        /// Newtonsoft does not call Unity's callback interface, so this hook runs the same
        /// conversion for JSON.
        /// </summary>
        [OnSerializing]
        internal void OnSerializingMethod(StreamingContext context)
        {
            OnBeforeSerialize();
        }
        
        public void OnAfterDeserialize()
        {
            // The Guid constructor throws if m_IdString is null or not in a valid Guid format.
            m_Id = new Guid(m_IdString);
            
            LoadIconAndThumbnails();
        }

        [OnDeserialized]
        internal void OnDeserializedMethod(StreamingContext context)
        {
            OnAfterDeserialize();
        }

        public void LoadIconAndThumbnails()
        {
            // Load icon
            if (m_IconRaw != null && m_IconRaw.Length > 0)
            {   
                // The 2x2 size is only a placeholder; LoadImage resizes the texture to the decoded
                // image.
                m_Icon = new Texture2D(2, 2);
                m_Icon.LoadImage(m_IconRaw);
            }
            else
            {
                m_Icon = null;
            }

            // Load thumbnails
            if (m_Thumbnails != null)
            {
                // An existing list is reused and emptied. If there is no list and no stored types,
                // m_Thumbnails stays null and the loop below does not run.
                m_Thumbnails.Clear();
            }
            else if (m_ThumbnailTypesSerialized != null && m_ThumbnailTypesSerialized.Count > 0)
            {
                m_Thumbnails = new List<Thumbnail>();
            }

            for (int i = 0; i < m_ThumbnailTypesSerialized.Count; i++)
            {
                // Reads the same index from both parallel lists, so a bytes list shorter than the
                // types list would go out of range.
                var thumbnail = Thumbnail.ThumbnailDeserialized(m_ThumbnailTypesSerialized[i],
                    m_ThumbnailsSerialized[i]);
                
                m_Thumbnails.Add(thumbnail);
            }
        }
    }
    
    /// <summary>
    /// Where an asset comes from; stored as AssetOrigin's source type.
    /// </summary>
    [Serializable]
    public enum AssetSourceTypes
    {
        BuiltIn,
        Local,
        Remote
    }
}
