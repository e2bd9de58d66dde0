/*
 * Item handler that sends each drag hook to the HandItemManager singleton, casting the agent to
 * HandItemAgent. Selection, pick-up, target display and use of the item therefore all take place
 * in the manager. The casts need the agent on this object to be a HandItemAgent.
 */
using Assets.Script.CardInteraction.DragBase;
using UnityEngine;
using UnityEngine.EventSystems;

public class HandItemEventAction : EventHandActionBase
{
    public override void SelectAgent(HandAgentBase handlerAgent)
    {
        HandItemManager.ins.SelectItem((HandItemAgent)handlerAgent);
    }

    public override void DropAgent()
    {
        HandItemManager.ins.DropItem();
    }

    public override void EnterSelectTargetShow(HandAgentBase handlerAgent)
    {
        HandItemManager.ins.EnterSelectTarget((HandItemAgent)handlerAgent);
    }

    public override void LeaveSelectTargetShow(HandAgentBase handlerAgent)
    {
        HandItemManager.ins.LeaveSelectTarget((HandItemAgent)handlerAgent);
    }

    public override void UpdateSelectTargetShow(HandAgentBase handlerAgent)
    {
        HandItemManager.ins.UpdateSelectTarget((HandItemAgent)handlerAgent);
    }

    /// <summary>
    /// Pick-up is never refused for items.
    /// </summary>
    public override bool CheckUse(HandAgentBase handlerAgent)
    {
        return true;
    }

    public override void InterruptPickAgent(HandAgentBase handlerAgent)
    {
        base.InterruptPickAgent(handlerAgent);
    }

    public override void PickUpAgent(HandAgentBase handlerAgent)
    {
        HandItemManager.ins.PickItem((HandItemAgent)handlerAgent);
    }

    /// <summary>
    /// Only the item the manager holds as selected responds to drag movement.
    /// </summary>
    public override bool CheckIsMainAgent(HandAgentBase agentBase)
    {
        return HandItemManager.ins.CurrentSelectedItem == agentBase;
    }

    public override bool IsPickUp()
    {
        return HandItemManager.ins.SelectedItemPicked;
    }

    public override void HandAgentUse()
    {
        HandItemManager.ins.UseItem();
    }

    /// <summary>
    /// A drag ends in use only when CardTargetManager has a selected target; otherwise OnEndDrag
    /// drops the item.
    /// </summary>
    public override bool PickEndCheckOtherCondition()
    {
        return CardTargetManager.ins.CurrentSelectedTarget != null;
    }

    public override void HandAgentEnd(HandAgentBase agentBase)
    {
        HandItemManager.ins.DragItemEnd((HandItemAgent)agentBase);
    }

    public override bool CheckPickAgentSuccess()
    {
        return true;
    }
}
