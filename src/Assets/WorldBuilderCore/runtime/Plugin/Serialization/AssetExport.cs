/*
 * JSON records for exported assets. Each entry holds the asset's GUID as text, its file name and
 * its type, and AssetExportList gathers them, starting empty.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Plugins.Serialization
{
    [System.Serializable]
    public class AssetExport
    {
        [JsonProperty]
        public string Guid;

        [JsonProperty]
        public string AssetFilename;

        [JsonProperty]
        public AssetTypes AssetType;
    }

    [System.Serializable]
    public class AssetExportList
    {
        [JsonProperty]
        public List<AssetExport> Assets = new List<AssetExport>();
    }
}
