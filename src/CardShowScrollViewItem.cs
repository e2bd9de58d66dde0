/*
 * Holds the index that Lua uses to identify one card slot, reports the slot's screen position
 * through UGUIHelper, and tells whether any child has been attached under it yet.
 */
using UnityEngine;

//卡显（策划配置界面资源） scrollview item 界面脚本
public class CardShowScrollViewItem : MonoBehaviour
{

    private int index;
    public int Index
    {
        get
        {
            return index;
        }
        set
        {
            index = value;
        }
    }

    //设置CardItem 序列索引
    public void SetCardShowItemIndex(int i)
    {
        // Same effect as assigning Index.
        index = i;
    }

    //获得CardItem对应的界面坐标
    public Vector3 GetCardItemScenePos()
    {
        return UGUIHelper.GetScreenPos(gameObject);
    }

    //检查卡片cardItem是否创建
    public bool CheckItemPrefabAdd()
    {
        if (transform.childCount > 0)
        {
            return true;
        }
        return false;
    }

}
