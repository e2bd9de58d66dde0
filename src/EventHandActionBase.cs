/*
 * Middle layer between AgentEventHanderBase and concrete handlers. Every hook is overridden here
 * only to call the base version, so behaviour matches the base class, and subclasses can override
 * any hook from this level.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class EventHandActionBase : AgentEventHanderBase
{
    public override void SelectAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        base.SelectAgent(handlerAgent);
    }

    public override void DropAgent()
    {
        base.DropAgent();
    }

    /// <summary>
    /// Still reaches CardTargetManager through the base, so subclasses that leave this alone keep
    /// that gate on target scanning.
    /// </summary>
    public override bool SelectSpecialTarget(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        return base.SelectSpecialTarget(handlerAgent);
    }

    public override void EnterSelectTargetShow(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        base.EnterSelectTargetShow(handlerAgent);
    }

    public override void LeaveSelectTargetShow(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        base.LeaveSelectTargetShow(handlerAgent);
    }

    public override void UpdateSelectTargetShow(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        base.UpdateSelectTargetShow(handlerAgent);
    }

    /// <summary>
    /// The base returns true, so pick-up is never refused unless a subclass overrides this.
    /// </summary>
    public override bool CheckUse(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        return base.CheckUse(handlerAgent);
    }

    public override void InterruptPickAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        base.InterruptPickAgent(handlerAgent);
    }

    public override void PickUpAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        base.PickUpAgent(handlerAgent);
    }

    /// <summary>
    /// The base returns false, which makes OnDrag ignore the agent completely; a concrete handler
    /// has to override this for dragging to move anything.
    /// </summary>
    public override bool CheckIsMainAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase agentBase)
    {
        return base.CheckIsMainAgent(agentBase);
    }

    public override bool IsPickUp()
    {
        return base.IsPickUp();
    }

    public override void HandAgentUse()
    {
        base.HandAgentUse();
    }

    public override bool PickEndCheckOtherCondition()
    {
        return base.PickEndCheckOtherCondition();
    }

    public override void HandAgentEnd(Assets.Script.CardInteraction.DragBase.HandAgentBase agentBase)
    {
        base.HandAgentEnd(agentBase);
    }

    /// <summary>
    /// The base accepts every pointer enter, down and up.
    /// </summary>
    public override bool CheckPickAgentSuccess()
    {
        return base.CheckPickAgentSuccess();
    }
}
