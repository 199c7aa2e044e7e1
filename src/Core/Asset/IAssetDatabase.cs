/*
 * Finds an asset by Guid; callers handle a null result.
 */
using System;
using WorldBuilder.Core;

namespace WorldBuilder.AssetManagment
{
    public interface IAssetDatabase 
    {
        Asset Search(Guid id);
    }
}
