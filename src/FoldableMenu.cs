/*
 * Builds an accordion layout from the direct children of content. Each child is a header carrying
 * a ParentMenu. Lua sends a header index through the ClickButtonByLua event. Opening a header
 * pushes every later header down by childHeight and grows content by the same amount, and closing
 * reverses both. The open state is read from ParentMenu before its own OnButtonClick flips it, so
 * that order must stay.
 */
using UnityEngine;

public class FoldableMenu : MonoBehaviourX
{
    public RectTransform content;
    public float parentHeight;
    public float childHeight;
    public float Space;
    public float Top;

    private RectTransform[] parentArr;

    void Awake()
    {
        Init();
        // The listener is registered right after Init, so headers are already collected when Lua
        // clicks arrive.
        scope.Listen("ClickButtonByLua", ClickButtonByLua);
    }

    void OnDestroy()
    {
        if(scope != null)
        {
            scope.ClearEvent();
            scope = null;
        }
    }
    private void ClickButtonByLua(object[] args)
    {
        if(args == null || args[0] == null)
        {
            return;
        }
        int index = 0;
        // A first argument that does not parse as an integer is ignored.
        if(int.TryParse(args[0].ToString(), out index))
        {
            OnButtonClick(index);
        }
    }
    void Init()
    {
        if (content == null)
        {
            return;
        }

        // The header list is fixed at Awake, so children added later are neither moved nor
        // counted.
        parentArr = new RectTransform[content.childCount];

        for (int i = 0; i < content.childCount; i++)
        {
            parentArr[i] = content.GetChild(i).GetComponent<RectTransform>();
        }

        // For example, 3 headers with parentHeight 100, Space 10 and Top 20 give 300 + 20 + 20 =
        // 340.
        content.sizeDelta = new Vector2(0, parentArr.Length * parentHeight + Space * (parentArr.Length - 1) + Top);
    }

    void OnButtonClick(int i)
    {
        ParentMenu parent = parentArr[i].GetComponent<ParentMenu>();

        if (parent == null || !parent.isCanClick)
        {
            return;
        }

        // Chosen from the state before the toggle: a closed header expands here, and then
        // ParentMenu shows its child.
        if (!parent.isOpening)
        {
            MenuDown(i);
        }
        else
        {
            MenuUp(i);
        }
        parent.OnButtonClick();
    }

    private void MenuDown(int index)
    {
        // The new height builds on the current rect height, so repeated opens and closes stack by
        // exactly childHeight each.
        content.sizeDelta = new Vector2(0, content.rect.height + childHeight);

        // Only headers after the clicked one move, which leaves room for the opened child directly
        // below it.
        for (int i = index + 1; i < parentArr.Length; i++)
        {
            RectTransform rect = parentArr[i];
            rect.localPosition = rect.localPosition - childHeight * Vector3.up;
            parentArr[i].ForceUpdateRectTransforms();
        }
    }

    private void MenuUp(int index)
    {
        content.sizeDelta = new Vector2(0, content.rect.height - childHeight);

        for (int i = index + 1; i < parentArr.Length; i++)
        {
            RectTransform rect = parentArr[i];
            rect.localPosition = rect.localPosition + childHeight * Vector3.up;
            parentArr[i].ForceUpdateRectTransforms();
        }
    }
}
