// Stand-in for UnityEngine.UI.Text (Unity UI): a label; holds its text and font size.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = string.Empty;
        [SerializeField] int m_FontSize = 14;

        // Null reads back as empty, as in Unity.
        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
        public int fontSize { get { return m_FontSize; } set { m_FontSize = value; } }
    }
}
