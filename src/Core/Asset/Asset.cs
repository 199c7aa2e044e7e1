/*
 * Wraps an asset's provider, metadata, local path and a load process, and hands out the loaded
 * object once that process has succeeded. Load goes ahead only when the object is not yet loaded
 * and the process reports Finished status. It then binds the process to this asset, subscribes to
 * its completion and starts it. On Success it copies the process's LoadedObject, sets IsLoaded and
 * raises OnAssetLoaded.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

namespace WorldBuilder.AssetManagment
{
    public class Asset
    {
        private Plugins.IAssetsProvider m_Provider;
        private AssetMetaData m_MetaData;
        private bool m_IsLoaded;
        private string m_LocalAssetPath;
        private bool m_IsDownloaded;
        private object m_Object;
        private Action<Asset> m_DeleteFunction;
        private Action<Asset> m_OpenEditWindowFunction;
        /// <summary>
        /// Produces the object that Load stores; it may be null, in which case Load returns without
        /// doing anything.
        /// </summary>
        private LoadAssetProcessBase m_LoadProcess;
        
        public event Action<Asset> OnAssetLoaded;
        private Action<Asset> OnAssetDownloaded;
        
        public Plugins.IAssetsProvider Provider { get { return m_Provider; } }
        public AssetMetaData MetaData { get { return m_MetaData; } }
        public string LocalAssetPath { get { return m_LocalAssetPath; } }

        public Asset(Plugins.IAssetsProvider provider, AssetMetaData metaData, string localAssetPath, LoadAssetProcessBase loadProcess)
        {
            m_Provider = provider;
            m_MetaData = metaData;
            m_LocalAssetPath = localAssetPath;
            m_LoadProcess = loadProcess;
        }
        
        /// <summary>
        /// Returns null until a Load has finished with Success.
        /// </summary>
        public object GetObject()
        {
            return m_Object;
        }

        public bool IsLoaded
        {
            get { return m_IsLoaded; }
        }

        public void Load()
        {
            // Calling Load again on a loaded asset returns early, so the process is not restarted.
            if (m_IsLoaded) return; 
            
            // Process needs to be finished
            if (m_LoadProcess == null || m_LoadProcess.Status != Daltavio.Processes.Process.ProcessStatus.Finished) 
                return;
            
            // Binds the process to this asset before it starts, so the process can refer back to
            // it while running.
            m_LoadProcess.SetAsset(this);
            
            m_LoadProcess.onFinished += (status) =>
            {
                // Only a Success status stores the object and raises OnAssetLoaded; any other
                // outcome leaves IsLoaded false.
                if (status == Daltavio.Processes.Process.ProcessStatus.Success)
                {
                    m_Object = m_LoadProcess.LoadedObject;
                    
                    m_IsLoaded = true;
                    
                    OnAssetLoaded?.Invoke(this);
                }
            };
            
            m_LoadProcess.Start();
        }
    }
}
