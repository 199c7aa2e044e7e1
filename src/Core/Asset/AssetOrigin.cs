/*
 * Serializable record of an asset's source and creator: source type, creator name and links,
 * license, and a creator icon. Unity's serialization callbacks convert the icon to PNG bytes when
 * saving and rebuild the texture from them when loading.
 */
using Newtonsoft.Json;
using System;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    [Serializable]
    public class AssetOrigin : ISerializationCallbackReceiver
    {
        [JsonProperty] private AssetSourceTypes m_SourceType;
        [JsonProperty] private string m_Creator;
        [JsonProperty] private string m_CreatorUrl;
        [JsonProperty] private string m_WbmUrl;
        [JsonProperty]  private string m_WbbUrl;
        [JsonProperty] private string m_License;
        [JsonProperty] private byte[] m_CreatorIconRaw;

        private Texture2D m_CreatorIcon;

        [JsonIgnore] public string WbbUrl { get { return m_WbbUrl; } }
        
        public void OnBeforeSerialize()
        {
            // A null icon is stored as null, so it round-trips back to null.
            m_CreatorIconRaw = m_CreatorIcon == null ? null : m_CreatorIcon.EncodeToPNG();
        }

        public void OnAfterDeserialize()
        {
            if (m_CreatorIconRaw != null && m_CreatorIconRaw.Length > 0)
            {   
                // 2x2 is a placeholder size that LoadImage replaces with the image's own
                // dimensions.
                m_CreatorIcon = new Texture2D(2, 2);
                m_CreatorIcon.LoadImage(m_CreatorIconRaw);
                return;
            }

            // Empty or missing bytes give a null icon, not a blank texture.
            m_CreatorIcon = null;
            return;
        }
    }
}
