/*
 * Pairs a Unity Material with the GUID of its texture asset for JSON. Only the material and the
 * GUID's text form are written; the text is set only when the GUID is not Guid.Empty and stays
 * null otherwise.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

public class WBMaterial
{
    [JsonProperty("Material")]
    private Material m_Material;

    [JsonProperty("TextureAssetGuid")]
    private string m_TextureAssetGuidAsString;
    [JsonIgnore]
    private Guid m_TextureAssetGuid;

    [JsonIgnore]
    public Material Material{ get { return m_Material; } }

    [JsonIgnore]
    public string TextureAssetGuidAsString { get { return m_TextureAssetGuidAsString; } }

    public WBMaterial(Material material, Guid textureAssetGuid)
    {
        m_Material = material;
        m_TextureAssetGuid = textureAssetGuid;
        if (m_TextureAssetGuid != Guid.Empty)
        {
            m_TextureAssetGuidAsString = m_TextureAssetGuid.ToString();
        }
    }
}
