/*
 * A coroutine process that turns named memory streams into one loaded Unity object, picking the
 * import route from a single asset type. It gets the importer through the reference provider. For
 * most types each entry overwrites LoadedObject, so with several entries the last one wins. Image
 * sequences are the exception: they append frames to a growing list. Videos are first written to a
 * temp file, either from the stream into an extraction directory or by extracting the entry from
 * the .wbb archive beside the local asset path. Both routes check that the target path stays
 * inside its base directory. Materials look up their texture asset in the asset database and apply
 * it at once, or when that asset finishes loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using WorldBuilder.Plugins;

namespace WorldBuilder.AssetManagment
{
    public class LoadAssetFromMemoryStreamProcess : Daltavio.Processes.Process
    {
        /// <summary>
        /// Keys are entry paths inside the asset package; they also choose temp file names and
        /// image-sequence formats.
        /// </summary>
        private Dictionary<string, MemoryStream> m_AssetMemoryStreams;
        private AssetTypes m_AssetType;
        private IReferenceProvider m_ReferenceProvider;
        private string m_LocalAssetPath;
        private string m_VideoExtractionDirectory;
        /// <summary>
        /// True writes the video from its stream into m_VideoExtractionDirectory; false extracts it
        /// again from the archive at m_LocalAssetPath.
        /// </summary>
        private bool m_LoadVideoFromStream;
        
        /// <summary>
        /// Stays null for Avatar, Prototype and any type the switch does not list.
        /// </summary>
        public object LoadedObject;
        
        public LoadAssetFromMemoryStreamProcess(Dictionary<string, MemoryStream> assetMemoryStreams, AssetTypes assetType, IReferenceProvider referenceProvider, string localAssetPath, string videoExtractionDirectory = null, bool loadVideoFromStream = false) : base("Load Asset From Memory Stream Process")
        {
            m_AssetMemoryStreams = assetMemoryStreams;
            m_AssetType = assetType;
            m_ReferenceProvider = referenceProvider;
            m_LocalAssetPath = localAssetPath;
            m_LoadVideoFromStream = loadVideoFromStream;
            m_VideoExtractionDirectory = videoExtractionDirectory;
        }

        protected override IEnumerator ProcessFunc()
        {
            foreach (var kvp in m_AssetMemoryStreams)
            {
                string path = kvp.Key;
                IAssetImporter assetImporter = m_ReferenceProvider.AssetImporter;
                
                switch (m_AssetType)
                {
                    case AssetTypes.Audio:

                        // Yielding the importer's coroutine makes the process wait until the audio
                        // import completes, when the callback has set LoadedObject.
                        yield return assetImporter.ImportAudioFromMemoryStream(kvp.Value, new Action<AudioClip>((clip) =>
                        {
                            LoadedObject = clip;
                        }), path);
                        
                        break;
                    case AssetTypes.Model3d:

                        var gameObject = assetImporter.ImportModel(kvp.Value, path);
                        var parent = m_ReferenceProvider.HiddenVisualObjectsParent;
                        // Parents the imported model under the provider's
                        // HiddenVisualObjectsParent transform.
                        gameObject.transform.SetParent(parent);
                        LoadedObject = gameObject;
                        
                        break;
                    case AssetTypes.Image:

                        // Only the first frame of the imported list is kept; an empty list would
                        // throw here.
                        LoadedObject = assetImporter.ImportImage(kvp.Value, path)[0];
                        
                        break;
                    case AssetTypes.Texture:

                        LoadedObject = assetImporter.ImportImage(kvp.Value, path)[0];
                        
                        break;
                    case AssetTypes.ImageSequence:

                        // The coroutine appends to any list already in LoadedObject, so the
                        // entries together form one sequence.
                        yield return LoadImageSequenceCoroutine(kvp.Value, path, assetImporter);
                        
                        break;
                    case AssetTypes.SkyBox:

                        LoadedObject = assetImporter.ImportCubemapMaterial(kvp.Value, path);
                        
                        break;
                    case AssetTypes.Material:

                        WBMaterial wbMaterial = assetImporter.ImportMaterial(kvp.Value, path);
                        LoadedObject = CreateMaterialFromWBMaterial(wbMaterial);
                        
                        break;
                    case AssetTypes.Text:

                        LoadedObject = assetImporter.ImportText(kvp.Value);
                        
                        break;
                    case AssetTypes.Video:

                        // Example: with a local path of "/assets/pack.wbb" and an entry named
                        // "clip.mp4", the archive route produces "/assets/pack_clip.mp4".
                        string videoUrl = m_LoadVideoFromStream ? CreateTempFileFromZipEntry(kvp.Value, path) : CreateTempFileFromZipEntry(path);
                        LoadedObject = assetImporter.ImportVideoFileUrl(videoUrl);
                        break;
                    case AssetTypes.Avatar:
                        
                        break;
                    case AssetTypes.Prototype:
                        
                        break;
                }
            }

            yield return null;
        }

        private string CreateTempFileFromZipEntry(Stream stream, string zipEntryName)
        {
            // Path.Combine returns the entry name alone if it is rooted; the check below then
            // rejects that path.
            string tempFilePath = Path.Combine(m_VideoExtractionDirectory, zipEntryName);
            
            // The check runs before any write, so an entry name such as "../x.mp4" throws an
            // IOException instead of creating a file outside the directory.
            EnsurePathInsideDirectory(m_VideoExtractionDirectory, tempFilePath, zipEntryName);

            // An existing file is reused as is and is not re-registered, so each temp path is
            // added once per new write.
            if (!File.Exists(tempFilePath))
            {
                byte[] data = ReadFully(stream);
                
                File.WriteAllBytes(tempFilePath, data);
                
                AssetFileHandler.RegisterTempFilePath(tempFilePath);
            }
            
            return tempFilePath;
        }
        
        public static byte[] ReadFully(Stream input)
        {
            // Copies in 16 KB chunks from the stream's current position until Read returns 0.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        private string CreateTempFileFromZipEntry(string zipEntryName)
        {
            // Replace swaps every ".wbb" in the path, including any in directory names.
            string tempFilePath = m_LocalAssetPath.Replace(".wbb", "_" + zipEntryName);

            EnsurePathInsideDirectory(Path.GetDirectoryName(m_LocalAssetPath), tempFilePath, zipEntryName);

            if (!File.Exists(tempFilePath))
            {
                byte[] data = AssetFileHandler.GetDataFromZipFile(m_LocalAssetPath, zipEntryName);
                File.WriteAllBytes(tempFilePath, data);
                AssetFileHandler.RegisterTempFilePath(tempFilePath);
            }
            
            return tempFilePath;
        }
        
        private static void EnsurePathInsideDirectory(string baseDirectory, string filePath, string zipEntryName)
        {
            // A null or empty base directory resolves to the current working directory.
            string basePath = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            // The trailing separator stops "/data/a" from matching a sibling such as
            // "/data/ab/file".
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                basePath += Path.DirectorySeparatorChar;

            string fullPath = Path.GetFullPath(filePath);
            // Ordinal comparison is case-sensitive, so a path that differs only in letter case is
            // rejected.
            if (!fullPath.StartsWith(basePath, StringComparison.Ordinal))
                throw new IOException($"Entry '{zipEntryName}' resolves to a path outside of '{basePath}'.");
        }
        
        private IEnumerator LoadImageSequenceCoroutine(Stream stream, string path, IAssetImporter assetImporter)
        {
            // Continues the list built by earlier entries, or starts a new one on the first.
            List<TextureFrame> textureFrames = LoadedObject as List<TextureFrame>;
            if (textureFrames == null)
                textureFrames = new List<TextureFrame>();
            List<TextureFrame> newTextureFrames = null;
            // The extension is lowercased, so ".PNG" and ".png" take the same branch.
            switch (Path.GetExtension(path).ToLower())
            {
                case ".jpg":
                case ".jpeg":
                case ".png":
                case ".webp":

                    newTextureFrames = assetImporter.ImportImage(stream, path);
                
                    // Names the first frame's texture after its entry path, so frames can be told
                    // apart.
                    newTextureFrames[0].Texture.name = path;
                
                    break;
                
                // A ".pdf" adds no frames, but LoadedObject is still set to the list.
                case ".pdf":

                    newTextureFrames = new List<TextureFrame>();
                    
                    break;
                    
                default:
                    // Unsupported extensions end the coroutine without changing LoadedObject.
                    yield break; // Unsupported image format
            }

            if (newTextureFrames != null && newTextureFrames.Count > 0)
            {
                textureFrames.AddRange(newTextureFrames);
            }
            
            LoadedObject = textureFrames;
            
            yield break;
        }
        
        private Material CreateMaterialFromWBMaterial(WBMaterial wbMaterial)
        {
            // Returns the imported material at once. When the texture asset is not loaded yet, the
            // texture is assigned later by the OnAssetLoaded handler, so the material may start
            // without it.
            Material material = wbMaterial.Material;

            if (!string.IsNullOrEmpty(wbMaterial.TextureAssetGuidAsString))
            {
                // Guid.Parse throws a FormatException for a malformed non-empty string.
                Guid textureAssetGuid = System.Guid.Parse(wbMaterial.TextureAssetGuidAsString);
                var textureAsset = m_ReferenceProvider.AssetDatabase.Search(textureAssetGuid);
                
                if (textureAsset != null)
                {
                    if (textureAsset.IsLoaded)
                    {
                        ApplyTextureAssetToMaterial(material, textureAsset);
                    }
                    else
                    {
                        textureAsset.OnAssetLoaded += (Asset asset) =>
                        {
                            ApplyTextureAssetToMaterial(material, textureAsset);
                        };
                        
                        textureAsset.Load();
                    }
                }
            }

            return material;
        }

        private void ApplyTextureAssetToMaterial(Material material, Asset textureAsset)
        {
            // A texture asset's object may be a Texture2D or a TextureFrame, since the Image and
            // Texture types store a TextureFrame.
            Texture2D texture = textureAsset.GetObject() as Texture2D;

            if (texture == null)
            {
                texture = (textureAsset.GetObject() as TextureFrame).Texture;
            }
            
            material.mainTexture = texture;
        }
    }
}
