// Stand-in for TMPro (TextMeshPro), written for this project: the base of TextMeshPro texts; keeps its state.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = "";
        [SerializeField] private float m_fontSize = 36f;
        [SerializeField] private TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] private FontStyles m_fontStyle = FontStyles.Normal;

        public virtual string text { get => m_text; set => m_text = value; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }
        public FontStyles fontStyle { get => m_fontStyle; set => m_fontStyle = value; }
    }
}
