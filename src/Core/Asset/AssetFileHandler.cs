/*
 * Static helpers for asset files: GetDataFromZipFile reads one zip entry fully into a byte array,
 * DecodeString turns bytes into UTF-8 text, and RegisterTempFilePath records paths of temporary
 * files that loaders write to disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public static class AssetFileHandler
    {
        /// <summary>
        /// Paths are only appended here and are never removed.
        /// </summary>
        private static List<string> tempFiles = new List<string>();
        
        public static byte[] GetDataFromZipFile(string path, string entryName)
        {
            using (ZipArchive zip = System.IO.Compression.ZipFile.OpenRead(path))
            {
                // Entry names are matched against the archive's full entry paths, such as
                // "media/clip.mp4".
                ZipArchiveEntry entry = zip.GetEntry(entryName);

                if (entry != null)
                {
                    using (Stream entryStream = entry.Open())
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        entryStream.CopyTo(memoryStream);
                        // The whole entry is held in memory, so large entries cost their full size
                        // in RAM.
                        return memoryStream.ToArray();
                    }
                }
                else
                {
                    Debug.LogWarning($"Entry '{entryName}' not found in the zip archive.");
                    // A missing entry gives null plus a warning rather than an exception, so
                    // callers must check for null.
                    return null;
                }
            }
        }

        public static string DecodeString(byte[] data)
        {
            return System.Text.Encoding.UTF8.GetString(data);
        }

        public static void RegisterTempFilePath(string filePath)
        {
            tempFiles.Add(filePath);
        }
    }
}
