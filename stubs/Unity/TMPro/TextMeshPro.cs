// Stand-in for TextMeshPro (TMPro): the text component as plain values; nothing is rendered.
// Not TextMeshPro's code: a plain replacement written from the project's calls.
using UnityEngine;

namespace TMPro
{
    public enum HorizontalAlignmentOptions
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignmentOptions
    {
        Top,
        Middle,
        Bottom
    }

    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(MeshRenderer))]
    public class TextMeshPro : MonoBehaviour
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
        public HorizontalAlignmentOptions horizontalAlignment { get; set; }
        public VerticalAlignmentOptions verticalAlignment { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public int sortingLayerID { get; set; }
    }
}
