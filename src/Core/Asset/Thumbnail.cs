/*
 * A thumbnail that pairs a type tag with its data: a file path string for image or video
 * thumbnails, or a Texture2D. The constructor checks that the data's exact runtime type matches
 * the tag and downgrades a mismatch to Invalid with null data. ThumbnailSerializable turns paths
 * into UTF-8 bytes and textures into PNG bytes; ThumbnailDeserialized reverses this. AssetMetaData
 * uses this pair to store thumbnails as parallel byte and type lists.
 */
using System;
using System.Text;
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public class Thumbnail
    {
        public object Data;
        public ThumbnailType Type;

        public Thumbnail(ThumbnailType type, object data)
        {
            Type = type;
            Data = data;
            
            if (type == ThumbnailType.VideoFilePath || type == ThumbnailType.ImageFilePath)
            {
                // The check compares exact types, so a subclass of the expected type is also
                // treated as invalid.
                if (data.GetType() != typeof(string))
                {
                    Debug.LogWarning("Couldn't construct Thumbnail properly. Data is not a string, as expected from thumbnail type");
                    Type = ThumbnailType.Invalid;
                    Data = null;
                    return;
                }
            }
            else if (type == ThumbnailType.Texture)
            {
                if (data.GetType() != typeof(Texture2D))
                {
                    Debug.LogWarning("Couldn't construct Thumbnail properly. Data is not a Texture2D, as expected from thumbnail type");
                    Type = ThumbnailType.Invalid;
                    Data = null;
                    return;
                }
            }
        }
        
        public byte[] ThumbnailSerializable()
        {
            // Null data or an Invalid type serializes to null, which AssetMetaData stores as a
            // null element.
            if (Data == null)
            {
                return null;
            }
            
            if (Type == ThumbnailType.Invalid)
            {
                return null;
            }

            if (Type == ThumbnailType.ImageFilePath || Type == ThumbnailType.VideoFilePath)
            {
                return Encoding.UTF8.GetBytes((string)Data);
            }

            if (Type == ThumbnailType.Texture)
            {
                return ((Texture2D)Data).EncodeToPNG();
            }

            return null;
        }
        
        public static Thumbnail ThumbnailDeserialized(ThumbnailType type, byte[] thumbnailSerialized)
        {
            if (type == ThumbnailType.Invalid)
            {
                // Invalid with null data passes the constructor, because neither type check runs
                // for Invalid.
                return new Thumbnail(type, null);
            }
            
            if (type == ThumbnailType.Texture)
            {
                var texture = new Texture2D(2, 2);
                // LoadImage resizes the 2x2 placeholder to the decoded PNG's dimensions.
                texture.LoadImage(thumbnailSerialized);
                return new Thumbnail(type, texture);
            }
            
            if (type == ThumbnailType.ImageFilePath || type == ThumbnailType.VideoFilePath)
            {
                var filePath = Encoding.UTF8.GetString(thumbnailSerialized);
                return new Thumbnail(type, filePath);
            }

            // A type not handled above gives null rather than a Thumbnail.
            return null;
        }

        public enum ThumbnailType
        {
            Invalid,
            Texture,
            ImageFilePath,
            VideoFilePath
        }
    }
}
