// Stand-in for UnityEngine.UI's HorizontalOrVerticalLayoutGroup, HorizontalLayoutGroup, VerticalLayoutGroup and LayoutRebuilder (UnityEngine.UI), written from the callers in src/.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    // Places the active child rects in a row (or column) from the top-left, spacing apart, aligned by
    // childAlignment. A controlled child that is forced to expand takes an equal share of the room.
    public abstract class HorizontalOrVerticalLayoutGroup : UIBehaviour
    {
        public TextAnchor childAlignment;
        public float spacing;
        public bool childForceExpandWidth = true;
        public bool childForceExpandHeight = true;
        public bool childControlWidth;
        public bool childControlHeight;

        internal void SetLayout()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null)
            {
                return;
            }
            var kids = new List<RectTransform>();
            for (int i = 0; i < rt.childCount; i++)
            {
                RectTransform c = rt.GetChild(i) as RectTransform;
                if (c != null && c.gameObject.activeSelf)
                {
                    kids.Add(c);
                }
            }
            int main = this is VerticalLayoutGroup ? 1 : 0;
            Vector2 room = rt.rect.size;
            bool[] control = { childControlWidth, childControlHeight };
            bool[] expand = { childForceExpandWidth, childForceExpandHeight };
            float[] align = { (int)childAlignment % 3 * 0.5f, (int)childAlignment / 3 * 0.5f };
            var sizes = new Vector2[kids.Count];
            float total = spacing * (kids.Count - 1);
            for (int i = 0; i < kids.Count; i++)
            {
                Vector2 s = kids[i].rect.size;
                for (int axis = 0; axis < 2; axis++)
                {
                    if (control[axis] && expand[axis])
                    {
                        s[axis] = axis == main ? (room[main] - spacing * (kids.Count - 1)) / kids.Count : room[axis];
                    }
                }
                sizes[i] = s;
                total += s[main];
            }
            float pos = (room[main] - total) * align[main];
            int cross = 1 - main;
            for (int i = 0; i < kids.Count; i++)
            {
                SetChild(kids[i], main, pos, sizes[i][main]);
                SetChild(kids[i], cross, (room[cross] - sizes[i][cross]) * align[cross], sizes[i][cross]);
                pos += sizes[i][main] + spacing;
            }
        }

        // pos is measured from the parent's left edge (axis 0) or top edge (axis 1).
        static void SetChild(RectTransform rect, int axis, float pos, float size)
        {
            rect.anchorMin = new Vector2(0f, 1f);
            rect.anchorMax = new Vector2(0f, 1f);
            Vector2 sd = rect.sizeDelta;
            sd[axis] = size;
            rect.sizeDelta = sd;
            Vector2 ap = rect.anchoredPosition;
            ap[axis] = axis == 0 ? pos + size * rect.pivot.x : -pos - size * (1f - rect.pivot.y);
            rect.anchoredPosition = ap;
        }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public static class LayoutRebuilder
    {
        // Lays out every layout group under layoutRoot, parents before children.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
            foreach (HorizontalOrVerticalLayoutGroup group in layoutRoot.GetComponentsInChildren<HorizontalOrVerticalLayoutGroup>())
            {
                if (group.isActiveAndEnabled)
                {
                    group.SetLayout();
                }
            }
        }
    }
}
