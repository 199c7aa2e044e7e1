using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using WorldBuilder.AssetManagment;

namespace WorldBuilder.Core.Components
{
    /// <summary>
    /// Screen that cycles through the texture frames of an image collection asset, switching every
    /// DisplayInterval seconds. Only the string form of the asset guid is serialized; m_AssetGuid
    /// is rebuilt from it after loading.
    /// </summary>
    public class ImageCollectionScreenData : ScreenData
    {
        [JsonProperty("AssetGuidAsString")] private string m_AssetGuidAsString;
        [JsonIgnore] private Guid m_AssetGuid;
        [JsonIgnore] private List<TextureFrame> m_TextureFrames;
        [JsonIgnore] private int m_Index;
        [JsonIgnore] private Coroutine m_InitialAdjustScreenCoroutine;
        [JsonIgnore] private float m_NextUpdate = 0f;
        [JsonProperty("IsLooping")] private bool m_IsLooping = true;
        [JsonProperty("DisplayInterval")] private float m_DisplayInterval = 3f;
        [JsonIgnore] public bool IsLooping { get { return m_IsLooping; } }
        [JsonIgnore] public float DisplayInterval { get { return m_DisplayInterval; } }
        [JsonIgnore] public Guid AssetGuid { get { return m_AssetGuid; } }

        /// <summary>
        /// Nothing cycles until a non-empty frame list is set. The next switch is scheduled from
        /// the current time, not from the previous deadline, so a late frame delays later switches
        /// instead of catching up.
        /// </summary>
        private void Update()
        {
            if (m_TextureFrames == null || m_TextureFrames.Count == 0)
            {
                return;
            }

            if (m_NextUpdate <= Time.time)
            {
                m_NextUpdate = Time.time + m_DisplayInterval;
                NextImage();
            }
        }
        /// <summary>
        /// Applies the screen dimensions first, then loads the asset and shows frame 0.
        /// </summary>
        public void SetData(Guid guid, float height, float width, bool isDoubleSided, ScreenTypes screenTypes, bool hasShadows)
        {
            SetData(height, width, isDoubleSided, screenTypes, hasShadows);
            m_AssetGuid = guid;
            ChangeImageCollectionAsset(m_AssetGuid, 0);
        }

        public override void AfterDeserialization()
        {
            base.AfterDeserialization();
            // The lookup uses the serialized string, which is also the key in shallow asset mode.
            List<TextureFrame> textureFrames = GetObjectFromAssetGuid<List<TextureFrame>>(m_AssetGuidAsString);
            SetImages(textureFrames, 0);
            m_AssetGuid = Guid.Parse(m_AssetGuidAsString);
        }

        public override List<string> GetAssetReferences()
        {
            List<string> result = new List<string>();
            result.Add(m_AssetGuidAsString);
            return result;
        }

        /// <summary>
        /// Keeps m_AssetGuid and m_AssetGuidAsString in step, so GetAssetReferences and the next
        /// save report the asset now set.
        /// </summary>
        public void ChangeImageCollectionAsset(Guid assetGuid, int startIndex)
        {
            List<TextureFrame> textureFrames = GetObjectFromAssetGuid<List<TextureFrame>>(assetGuid);
            SetImages(textureFrames, startIndex);
            m_AssetGuid = assetGuid;
            m_AssetGuidAsString = assetGuid.ToString();
        }

        /// <summary>
        /// sets an image list and displays the currently selected image
        /// </summary>
        /// <param name="textureFrames">list of texture frames or images that should be displayed</param>
        /// <param name="startIndex">index of the first image</param>
        public void SetImages(List<TextureFrame> textureFrames, int startIndex)
        {
            // A null list is ignored and the previous frames stay on screen.
            if (textureFrames == null)
            {
                return;
            }

            m_TextureFrames = textureFrames;
            // The index is kept even when it is out of range. For example, with 3 frames and
            // startIndex 3, 3 < 4 returns here with m_Index at 3 and nothing displayed.
            m_Index = startIndex;
            if(m_TextureFrames.Count < (startIndex + 1))
            {
                return;
            }

            if (m_TextureFrames[startIndex] == null)
            {
                return;
            }

            m_MeshRenderer.material.mainTexture = m_TextureFrames[m_Index].Texture;
            m_MeshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;

            // Only one sizing coroutine runs at a time. A call while one is pending does not
            // restart it, so sizing uses the frame that was current when it started.
            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }

            // Restarts the timer so the frame just set stays for a full interval.
            m_NextUpdate = Time.time + m_DisplayInterval;
        }

        /// <summary>
        /// changes the screen to the next per asset set image; when looping, the
        /// first image is displayed in case of index overflow, otherwise the last image stays
        /// </summary>
        public void NextImage()
        {
            // With 3 frames at index 2, looping gives (2 + 1) % 3 = 0, while non-looping stays at
            // 2.
            if (IsLooping)
            {
                m_Index = (m_Index + 1) % m_TextureFrames.Count;
            }
            else
            {
                if(m_Index >= m_TextureFrames.Count - 1)
                {
                    return;
                }
                m_Index++;
            }
            UpdateImage();
        }

        /// <summary>
        /// changes the screen to the previous per asset set image; nothing happens
        /// if the first image is displayed
        /// </summary>
        public void PreviousImage()
        {
            // Never wraps backwards, even when looping.
            if (m_Index <= 0)
            {
                return;
            }
            m_Index--;
            UpdateImage();
        }

        /// <summary>
        /// sets whether to loop over the images or not.
        /// 'true' -> the images are displayed in a cyclical way e.g. image0->image1->image2->image0->image1->...
        /// 'false' -> the images are displayed linear e.g. image1->image2->image3->image3 ..
        /// </summary>
        /// <param name="isLooping"></param>
        public void ChangeIsLooping(bool isLooping)
        {
            m_IsLooping = isLooping;
        }

        /// <summary>
        /// changes the interval between image changes
        /// </summary>
        /// <param name="displayInterval">interval of display in seconds</param>
        public void ChangeDisplayInterval(float displayInterval)
        {
            m_DisplayInterval = displayInterval;
        }

        /// <summary>
        /// A texture can report 0 width or height until it is loaded. Waiting for both to be
        /// non-zero keeps the ratio from dividing by zero. The texture is captured once, so index
        /// changes during the wait do not affect it.
        /// </summary>
        IEnumerator InitialAdjustScreenCoroutine()
        {
            var texture = m_TextureFrames[m_Index].Texture;
            yield return new WaitUntil(() => (texture.width != 0 && texture.height != 0));
            UpdateContentRatio();
            AdjustSize();
            m_InitialAdjustScreenCoroutine = null;
        }

        private void UpdateContentRatio()
        {
            var texture = m_TextureFrames[m_Index].Texture;
            // Keeps the previous ratio while a dimension is still 0.
            if (texture.width == 0 || texture.height == 0)
            {
                return;
            }

            // For example, 1920 x 1080 gives about 1.78.
            m_ContentRatio = (float)(texture.width) / texture.height;
        }

        private void UpdateImage()
        {
            if(m_TextureFrames == null || m_Index < 0 || m_Index >= m_TextureFrames.Count)
            {
                return;
            }

            TextureFrame textureFrame = m_TextureFrames[m_Index];

            if(textureFrame == null)
            {
                return;
            }

            var texture = textureFrame.Texture;
            // Resizes only when the aspect ratio changes, so frames with equal ratios just swap
            // textures.
            var oldRatio = m_ContentRatio;
            UpdateContentRatio();

            if (oldRatio != m_ContentRatio)
                AdjustSize();

            m_MeshRenderer.material.mainTexture = texture;
            m_MeshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;
        }
    }
}
