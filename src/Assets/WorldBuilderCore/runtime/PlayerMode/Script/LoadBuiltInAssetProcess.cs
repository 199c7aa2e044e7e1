/*
 * Loads an asset that ships with the application from Unity's Resources folder, using the
 * metadata's Origin.WbbUrl as the resource path and picking the Unity type from the asset type.
 * The result goes into m_LoadedObject; asset types without a case leave it unchanged. The
 * coroutine finishes in its first step because Resources.Load is synchronous.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;

namespace Scripts.Serialization
{
    public class LoadBuiltInAssetProcess : LoadAssetProcessBase
    {
        AssetMetaData m_MetaData;

        public LoadBuiltInAssetProcess(AssetMetaData metaData) : base(metaData)
        {
            m_MetaData = metaData;
        }

        protected override IEnumerator ProcessFunc()
        {

            if (m_Asset != null)
            {
                // Metadata from an already attached asset takes precedence over the metadata given
                // to the constructor.
                m_MetaData = m_Asset.MetaData;
            }


            switch (m_MetaData.AssetType)
            {
                case AssetTypes.Audio:
                    {
                        m_LoadedObject = Resources.Load<AudioClip>(m_MetaData.Origin.WbbUrl);
                        break;
                    }
                case AssetTypes.Model3d:
                // Models, avatars and prototypes all load as GameObject prefabs.
                case AssetTypes.Avatar:
                case AssetTypes.Prototype:
                    {
                        m_LoadedObject = Resources.Load<GameObject>(m_MetaData.Origin.WbbUrl);
                        break;
                    }
                case AssetTypes.Image:
                case AssetTypes.Texture:
                    {
                        m_LoadedObject = Resources.Load<Texture2D>(m_MetaData.Origin.WbbUrl);
                        break;
                    }
                case AssetTypes.Material:
                case AssetTypes.SkyBox:

                    {
                        m_LoadedObject = Resources.Load<Material>(m_MetaData.Origin.WbbUrl);
                        break;
                    }
                case AssetTypes.Script:

                    {
                        // Scripts are stored as their text rather than as the TextAsset.
                        m_LoadedObject = Resources.Load<TextAsset>(m_MetaData.Origin.WbbUrl).text;
                        break;
                    }
                case AssetTypes.Video:
                    {
                        m_LoadedObject = Resources.Load<UnityEngine.Video.VideoClip>(m_MetaData.Origin.WbbUrl);

                        break;
                    }

            }

            yield break;
        }
    }
}
