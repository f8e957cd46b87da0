// Stand-in for TextMesh Pro's text components (part of the Unity engine's packages, which can't run here); nothing is drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        TopLeft,
        Center,
        Midline
    }

    /// <summary>A text: only its string and settings are kept.</summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;

        public virtual string text { get => m_text; set => m_text = value ?? ""; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
    }

    /// <summary>A text in the world (not on a canvas).</summary>
    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }
    }

    /// <summary>A text on a canvas.</summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
