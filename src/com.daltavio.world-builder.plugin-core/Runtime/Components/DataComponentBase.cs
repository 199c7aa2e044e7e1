/*
 * Abstract base for serializable data components. Each component supplies its asset references and
 * a post-load hook. It gets helpers to add or reuse a component and to turn an asset GUID into an
 * object. That lookup follows one static mode shared by every component: a shallow-asset
 * dictionary set beforehand, or the AssetDatabase.
 */
using System;

using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Plugins.Serialization;

namespace WorldBuilder.Core.Components
{
    public abstract class DataComponentBase : MonoBehaviour
    {
        public const int TELEPORT_LAYER = 31;
        public const int INTERACTABLE_LAYER = 28;
        public const int PLAYER_LAYER = 30;

        private static bool s_LoadShallowAssets = false;
        private static Dictionary<string, ShallowAsset> s_ShallowAssets = null;

        public abstract List<string> GetAssetReferences();

        public abstract void AfterDeserialization();

        public static void SetLoadShallowAssets(bool loadShallowAssets)
        {
            s_LoadShallowAssets = loadShallowAssets;
        }

        public static bool LoadShallowAssets
        {
            get { return s_LoadShallowAssets; }
        }

        public static void SetShallowAssets(Dictionary<string, ShallowAsset> shallowAssets)
        {
            s_ShallowAssets = shallowAssets;
        }

        protected T AddOrGetComponent<T>() where T : Component
        {
            if (!gameObject.TryGetComponent<T>(out T component))
            {
                return gameObject.AddComponent<T>();
            }

            return component;
        }

        protected T GetObjectFromAssetGuid<T>(string assetGuid) where T : class
        {
            if (s_LoadShallowAssets)
            {
                // SetShallowAssets must have run first. The dictionary indexer throws for an
                // unknown GUID, and `as T` gives null if the type differs.
                return s_ShallowAssets[assetGuid].Object as T;
            }
            else
            {
                return GetObjectFromAssetGuid<T>(new Guid(assetGuid));
            }
        }

        protected T GetObjectFromAssetGuid<T>(Guid assetGuid) where T : class
        {
            if (s_LoadShallowAssets)
            {
                // The two overloads forward to each other by mode, so each mode ends in one
                // lookup: the string key when shallow, otherwise the Guid search.
                return GetObjectFromAssetGuid<T>(assetGuid.ToString());
            }
            else
            {
                return AssetDatabase.Instance.Search(assetGuid)?.GetObject() as T;
            }
        }
    }
}
