/*
 * Collects shared references for loaders: asset lookup, importer, loaded location, the parent
 * transform for imported models, and the hopper reference.
 */
using UnityEngine;
using WorldBuilder.AssetManagment;
using WorldBuilder.Core;
using WorldBuilder.Hopper;


namespace WorldBuilder.Plugins
{
    public interface IReferenceProvider
    {
        IAssetDatabase AssetDatabase { get; }
        IAssetImporter AssetImporter { get; }
        ILocation LoadedLocation { get; }
        Transform HiddenVisualObjectsParent { get; }
        IHopperReference HopperReference { get; }
    }
}
