/*
 * A process-wide registry of assets keyed by the Id in each asset's MetaData: a second asset with
 * the same Id replaces the first, and Search returns null for an unknown Id.
 */
using System;
using System.Collections.Generic;

namespace WorldBuilder.AssetManagment
{
    public class AssetDatabase : IAssetDatabase
    {
        private static AssetDatabase s_Instance = new AssetDatabase();

        private Dictionary<Guid, Asset> m_Assets = new Dictionary<Guid, Asset>();

        public static AssetDatabase Instance { get { return s_Instance; } }

        public Asset Search(Guid id)
        {
            return m_Assets.TryGetValue(id, out Asset asset) ? asset : null;
        }

        public void Add(Asset asset)
        {
            m_Assets[asset.MetaData.Id] = asset;
        }
    }
}
