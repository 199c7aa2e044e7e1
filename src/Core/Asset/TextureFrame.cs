/*
 * One decoded image, with a millisecond timestamp and a page number.
 */
using UnityEngine;

namespace WorldBuilder.AssetManagment
{
    public class TextureFrame
    {
        public Texture2D Texture;
        public int TimeStampMS;
        public int PageNumber;
    }
}
