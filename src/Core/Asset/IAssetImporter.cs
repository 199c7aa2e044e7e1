/*
 * Converts streams and paths into Unity objects, one method per asset kind. Audio import is a
 * coroutine that delivers its clip through a callback; the other methods return their result
 * directly.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public interface IAssetImporter
    {
        IEnumerator ImportAudioFromMemoryStream(MemoryStream ms, System.Action<AudioClip> callback, string filename);
        List<TextureFrame> ImportImage(Stream stream, string path);
        string ImportVideoFileUrl(string path);
        GameObject ImportModel(Stream stream, string path);
        string ImportText(Stream stream);
        Material ImportCubemapMaterial(Stream stream, string path);
        WBMaterial ImportMaterial(Stream stream, string path);
    }
}
