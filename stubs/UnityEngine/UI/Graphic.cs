// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, Text, Image and RawImage (UnityEngine.UI), written from the callers in src/.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum HorizontalWrapMode
    {
        Wrap = 0,
        Overflow = 1
    }

    public enum VerticalWrapMode
    {
        Truncate = 0,
        Overflow = 1
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public bool raycastTarget = true;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }

        // Nothing is drawn, so there is no mesh or material to rebuild.
        public virtual void SetAllDirty()
        {
        }

        public virtual void SetNativeSize()
        {
        }

        // False when a CanvasGroup on the way up (until one that ignores its parents) blocks raycasts.
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }
            for (Transform t = transform; t != null; t = t.parent)
            {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                // Only CanvasGroups are consulted on the way up; Unity's Graphic.Raycast also asks
                // other ICanvasRaycastFilter components, such as a Mask, and stops climbing at a
                // Canvas that overrides sorting.
                if (group != null && group.enabled)
                {
                    if (!group.blocksRaycasts)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";

        public int fontSize = 14;
        public HorizontalWrapMode horizontalOverflow;
        public VerticalWrapMode verticalOverflow;
        public bool alignByGeometry;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        float m_FillAmount = 1f;

        public Sprite sprite;
        public Type type;

        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        // Point anchors and the sprite's pixel size.
        public override void SetNativeSize()
        {
            RectTransform rt = rectTransform;
            if (sprite == null || rt == null)
            {
                return;
            }
            rt.anchorMax = rt.anchorMin;
            // This uses the raw pixel size, while Unity's Image divides it by its pixelsPerUnit,
            // which comes from the sprite and the canvas.
            rt.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
        }
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture;
    }
}
