/*
 * Shows one texture on the screen's mesh and sizes the screen to that texture's shape. SetImage
 * puts the texture on the material at once. It then hands the sizing to a coroutine, because a
 * texture can report zero width or height at first. Once both are nonzero, the coroutine records
 * the width-to-height ratio and calls the base class's AdjustSize.
 */
using System.Collections;
using UnityEngine;

namespace WorldBuilder.Core.Components
{
    public class ImageScreenData : ScreenData
    {
        private Texture2D m_Image = null;

        private Coroutine m_InitialAdjustScreenCoroutine = null;

        public void SetImage(Texture2D image)
        {
            if(image == null)
            {
                return;
            }

            m_Image = image;

            m_MeshRenderer.material.mainTexture = m_Image;
            m_MeshRenderer.material.mainTexture.wrapMode = TextureWrapMode.Clamp;

            // A wait that is still pending is stopped and a new one started, so at most one sizing
            // coroutine runs for this screen.
            if (m_InitialAdjustScreenCoroutine == null)
            {
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            } 
            else
            {
                StopCoroutine(m_InitialAdjustScreenCoroutine);
                m_InitialAdjustScreenCoroutine = StartCoroutine(InitialAdjustScreenCoroutine());
            }
        }

        private void UpdateContentRatio()
        {
            if (m_Image.width == 0 || m_Image.height == 0)
            {
                return;
            }

            // For example, a 1920 by 1080 image gives a ratio of about 1.78.
            m_ContentRatio = (float)(m_Image.width) / m_Image.height;
        }

		IEnumerator InitialAdjustScreenCoroutine()
        {
            yield return new WaitUntil(() => (m_Image.width != 0 && m_Image.height != 0));
            UpdateContentRatio();
            AdjustSize();
            m_InitialAdjustScreenCoroutine = null;
        }
    }
}
