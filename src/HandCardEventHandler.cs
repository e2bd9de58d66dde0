/*
 * Connects the drag framework to the hand-card system. Each override forwards to the
 * HandCardsManager singleton or reads its selection state, casting agents with as. An agent that
 * is not a HandCardAgent arrives as null: SelectCard turns that into a drop, and the other
 * forwarded methods skip their card work.
 */
using Assets.Script.CardInteraction.DragBase;

public class HandCardEventHandler : EventHandActionBase
{
	public override void SelectAgent(HandAgentBase handlerAgent)
	{
		HandCardsManager.ins.SelectCard(handlerAgent as HandCardAgent);
	}

	public override void DropAgent()
	{
		HandCardsManager.ins.DropCard();
	}

	public override void EnterSelectTargetShow(HandAgentBase handlerAgent)
	{
		HandCardsManager.ins.EnterSelectTarget(handlerAgent as HandCardAgent);
	}

	public override void LeaveSelectTargetShow(HandAgentBase handlerAgent)
	{
		HandCardsManager.ins.LeaveSelectTarget(handlerAgent as HandCardAgent);
	}

	public override void UpdateSelectTargetShow(HandAgentBase handlerAgent)
	{
		HandCardsManager.ins.UpdateSelectTarget(handlerAgent as HandCardAgent);
	}

	/// <summary>
	/// With no agent, or one that is not a HandCardAgent, the base class rule decides usability.
	/// </summary>
	public override bool CheckUse(HandAgentBase handlerAgent)
	{
		if (null != (handlerAgent as HandCardAgent))
			return (handlerAgent as HandCardAgent).CanUse;
		return base.CheckUse(handlerAgent);
	}

	public override void InterruptPickAgent(HandAgentBase handlerAgent)
	{
		HandCardsManager.ins.InterruptPickCard(handlerAgent as HandCardAgent);
	}

	public override void PickUpAgent(HandAgentBase handlerAgent)
	{
		HandCardsManager.ins.PickCard(handlerAgent as HandCardAgent);
	}

	/// <summary>
	/// Reference comparison: only the card the manager currently has selected counts as the main
	/// agent.
	/// </summary>
	public override bool CheckIsMainAgent(HandAgentBase agentBase)
	{
		return HandCardsManager.ins.CurrentSelectedCard == agentBase;
	}

	public override bool IsPickUp()
	{
		return HandCardsManager.ins.SelectedCardPicked;
	}

	public override void HandAgentUse()
	{
		HandCardsManager.ins.UseCard();
	}

	/// <summary>
	/// Ending a pick counts only when the target manager has a target chosen.
	/// </summary>
	public override bool PickEndCheckOtherCondition()
	{
		return CardTargetManager.ins.CurrentSelectedTarget != null;
	}

	public override void HandAgentEnd(HandAgentBase agentBase)
	{
		HandCardsManager.ins.DragCardEnd(agentBase as HandCardAgent);
	}

	/// <summary>
	/// A pick succeeds only if the CurrentCardAgent singleton exists, since selection and picking
	/// both call into it.
	/// </summary>
	public override bool CheckPickAgentSuccess()
	{
		return null != CurrentCardAgent.instance;
	}
}
