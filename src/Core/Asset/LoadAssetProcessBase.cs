/*
 * Base process for loading an asset. Its display name comes from the metadata name, which is
 * null-conditional, so null metadata gives "Load asset: ". Asset.Load attaches the owning asset
 * through SetAsset; subclasses fill m_LoadedObject for Asset to read.
 */
using Daltavio.Processes;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    public class LoadAssetProcessBase : Daltavio.Processes.Process
    {
        public LoadAssetProcessBase(AssetMetaData metaData) : base("Load asset: " + metaData?.Name)
        {
        }

        protected Asset m_Asset;
        protected object m_LoadedObject;
        public object LoadedObject {  get { return m_LoadedObject; } }

        
        public void SetAsset(Asset asset)
        {
            m_Asset = asset;
        }
    }
}
