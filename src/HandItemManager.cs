/*
 * Singleton that owns the item drag state: the one registered hand item, the selected item and
 * whether it has been picked up. TriggerHandItem places the registered item under the pointer. The
 * event handler then calls SelectItem, PickItem, and finally UseItem or DropItem, each of which
 * updates this state and fires events through Eventer and LuaFunSet. Selecting raises the item's
 * sorting order and stretches its collider vertically, picking stretches it on both axes, and
 * deselecting restores both.
 */
using UnityEngine;
using DG.Tweening;
using UnityEngine.EventSystems;

public class HandItemManager : MonoBehaviour {

    public string HandItemPrefabPath= "Card/HandItem";

    public EventSystem curEventSystem;
    private HandItemAgent currentSelectedItem = null;
    private HandItemAgent oneHandItem;
    /// <summary>
    /// Set in Awake, so the last instance to wake is the one reached through ins, and any access
    /// before that finds null.
    /// </summary>
    public static HandItemManager ins = null;
    /// <summary>
    /// Set by PickItem and cleared by DropItem and UseItem; the handler's IsPickUp reads it through
    /// SelectedItemPicked.
    /// </summary>
    bool selectedItemPicked = false;

    public HandItemAgent CurrentSelectedItem
    {
        get
        {
            return currentSelectedItem;
        }
    }

    public bool SelectedItemPicked
    {
        get
        {
            return selectedItemPicked;
        }
    }

    void Awake()
    {
        ins = this;
    }


    /// <summary>
    /// Registers the item and hides it until TriggerHandItem shows it; a null object is ignored
    /// without a log, and an object without HandItemAgent is logged.
    /// </summary>
    public void SetHandItem(GameObject obj)
    {
        if(null!= obj)
        {
            var handItemAgent = obj.GetComponent<HandItemAgent>();
            if (null != handItemAgent)
            {
                oneHandItem = handItemAgent;
                oneHandItem.gameObject.SetActive(false);
            }
            else
            {
                Log.Error("传入拖动对象为null");
            }
        }
    }

    public void TriggerHandItem()
    {
        if(null==oneHandItem)
        {
            Log.Error("oneHandItem拖动对象为null");
        }
        if (null != oneHandItem)
        {
            oneHandItem.StartPointDown();
        }
    }

    public void ArranageAllHandCards(int recentNewCard )
    {
    }

    private void dragCardAction()
    {
        if (null == currentSelectedItem)
        {
            return;
        }
        currentSelectedItem.PlayDragItemAnima();       
    }
    /// <summary>
    /// 手牌回归原位
    /// </summary>
    private void RangeItemAction()
    {
        if (null == currentSelectedItem)
        {
            return;
        }
        currentSelectedItem.PlayRangeCardAnima();
    }

    /// <summary>
    /// Returns the outgoing selection to its arranged sorting order and original collider size.
    /// </summary>
    private void deselectedItemTween()
    {
        if (null == currentSelectedItem)
        {
            return;
        }

        RangeItemAction();

        currentSelectedItem.RestoreArranagedSortingOrder();
        currentSelectedItem.RestoreCollider();

    }

    private void selectCardTween()
    {
        if (null == currentSelectedItem)
        {
            return;
        }
        // Sorting order 800 is temporary and is replaced by the arranged order in
        // deselectedItemTween; only the Y axis of the collider is stretched while the item is
        // selected.
        currentSelectedItem.SetTempSortingOrder(800);
        currentSelectedItem.ExpandCollider(false, true);
    }


    public void EnterSelectTarget(HandItemAgent Item)
    {
        if (null != Item)
        {
            Item.PlayEnterSelectTarget();
        }
    }

    public void LeaveSelectTarget(HandItemAgent Item)
    {
        if (null != Item)
        {
            Item.PlayLeaveSelectTarget();
        }
        LuaFunSet.FireEvent("TagLeaveSelect", null);
    }

    public void UpdateSelectTarget(HandItemAgent Item)
    {
        if (null != Item)
        {
            Item.UpdateSelectTarget();
        }
    }

    /// <summary>
    /// The previous selection is restored before switching, so it loses its raised order and
    /// stretched collider; passing null works like a drop.
    /// </summary>
    public void SelectItem(HandItemAgent Item)
    {
        if (null != Item)
        {
            deselectedItemTween();
            currentSelectedItem = Item;
            dragCardAction();
            selectCardTween();
        }
        else
        {
            DropItem();
        }
    }

    public void InterruptPickItem(HandItemAgent item)
    {
        if (null == item)
        {
            return;
        }
    }

    public void PickItem(HandItemAgent item)
    {
        if (null == item)
        {
            return;
        }

        // An item that was not selected is selected first, so CurrentSelectedItem below is the
        // picked item.
        if (item!=CurrentSelectedItem)
        {
            SelectItem(item);

        }

        selectedItemPicked = true;
        CurrentSelectedItem.ExpandCollider(true, true);
        LuaFunSet.FireEvent("ItemPicked", CurrentSelectedItem.LogicId);

        Eventer.Fire("CardPicked", CurrentSelectedItem.LogicId);
    }

    /// <summary>
    /// Hides the registered hand item even if a different item was selected, then clears both state
    /// fields and fires the drop events.
    /// </summary>
    public void DropItem()
    {
        deselectedItemTween();
        if (null != oneHandItem)
        {
            oneHandItem.gameObject.SetActive(false);
        }
        currentSelectedItem = null;
        selectedItemPicked = false;
        Eventer.Fire("CardDrop");
        LuaFunSet.FireEvent("DragDown",null);
    }


    public void DragItemEnd(HandItemAgent item)
    {
        if (null != item)
        {
            LuaFunSet.FireEvent("EndDragItem", item.LogicId);
        }
    }

    /// <summary>
    /// The item is used only when there is a selected target, and the use event carries the item's
    /// LogicId, the target's LogicId and SortId. With no target, or no selected item, DragDown
    /// fires instead. In every case the selection and pick flags are cleared.
    /// </summary>
    public void UseItem()
    {
        CurrentCardAgent.instance.ToggleCurrentCard(false);
        bool result = false;
        if (null != currentSelectedItem)
        {
            if (null != CardTargetManager.ins.CurrentSelectedTarget)
            {
                string targetId = CardTargetManager.ins.CurrentSelectedTarget.LogicId;
                
                Eventer.Fire("UseBattleCard", currentSelectedItem.LogicId);
                LuaFunSet.FireEvent("UseBattleItem",currentSelectedItem.LogicId, targetId,currentSelectedItem.SortId);
                        
                result = true;
             }   
            // The selected item is hidden whether or not it found a target.
            currentSelectedItem.gameObject.SetActive(false);
        }
        if (!result)
        {
            LuaFunSet.FireEvent("DragDown", null);
        }
        currentSelectedItem = null;
        selectedItemPicked = false;
    }

}
