// Stand-in for TextMesh Pro's text components (TMPro), written from the callers in src/.
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        string m_text = string.Empty;

        public virtual string text
        {
            get { return m_text; }
            set { m_text = value ?? string.Empty; }
        }
    }

    // The world-space text used on cards.
    public class TextMeshPro : TMP_Text
    {
    }
}
