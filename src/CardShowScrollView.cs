/*
 * Keeps the registered card items and, on every scroll change, sorts them by screen position.
 * Items far off screen are reported to Lua one by one for removal. The indexes of the rest go to
 * Lua as one list. Items are registered with AddCardItemList and dropped with ClearCardItemList,
 * and Refresh reads whatever list is current.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

//卡显（策划配置界面） 滚动加载卡牌系统
public class CardShowScrollView : MonoBehaviour
{

    public ScrollRect mScrollRect;
    public RectTransform mGridContent;
    List<CardShowScrollViewItem> itemList = new List<CardShowScrollViewItem>();
    public bool initFinish = false;

    void Start()
    {

        if (mScrollRect == null)
        {
            return;
        }

        // Replacing the event object discards any listeners attached before Start, so
        // OnScrollValueChanged is the only one left.
        mScrollRect.onValueChanged = new ScrollRect.ScrollRectEvent();
        mScrollRect.onValueChanged.AddListener(OnScrollValueChanged);
    }

    public void AddCardItemList(GameObject obj)
    {
        // Only the first item component found under obj is kept, and objects without one are
        // silently skipped.
        CardShowScrollViewItem item = obj.GetComponentInChildren<CardShowScrollViewItem>();
        if (item)
        {
            itemList.Add(item);
        }
    }

    public void ClearCardItemList()
    {
        itemList.Clear();
    }

    // 刷新显示可以被看见的卡片
    public void Refresh()
    {
        //屏幕上下边界  
        float up_border = BaseHelper.GetScreenHeight();

        float grid_y = mGridContent.anchoredPosition.y;
        LuaInterface.LuaTable tb = ZBSingleton<LuaManager>.Ins.NewLuaTable();

        int count = 0;
        if (itemList != null)
        {
            for (int i = 0; i < itemList.Count; i++)
            {
                CardShowScrollViewItem item = itemList[i];
                float item_y = item.GetCardItemScenePos().y;
                // There is a 400-pixel margin beyond the top of the screen and below its bottom (y
                // = 0), so cards just outside the view stay alive.
                if (item_y > up_border + 400 || item_y < -400)
                {
                    LuaFunSet.FireEvent("RemoveCardShowItemControl", item.Index);
                }
                else
                {
                    count++;
                    // Count is raised before the write, so the Lua table is filled from key 1, as
                    // Lua sequences expect.
                    tb[count] = item.Index;
                }
            }
        }

        // When no item is visible, SetCurCardShowList is not fired, and Lua keeps its previous
        // list.
        if (count > 0)
        {

            LuaFunSet.FireEvent("SetCurCardShowList", tb);
        }
    }

    //滚动回调  
    private void OnScrollValueChanged(Vector2 vec)
    {
        Refresh();
    }
}
