/*
 * Turns Unity pointer and drag events on a hand agent into a select, pick-up, target and use
 * sequence, and passes every game decision to virtual hooks that subclasses override. Pointer
 * down, or pointer enter while the pointer is still eligible for click, selects the agent and
 * moves the press and drag to this object. Pointer up without a drag drops it. While dragging, the
 * agent is picked up once the pointer has risen more than YOffsetForPickup above the press point;
 * after that it follows the pointer and raycast hits are scanned for a CardTargetAgent. On drag
 * end the agent is either used or dropped, and HandAgentEnd runs in both cases.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Awake caches this component and each drag handler looks it up with GetComponent, so it has to be
/// on the same object.
/// </summary>
[RequireComponent(typeof(Assets.Script.CardInteraction.DragBase.HandAgentBase))]
public class AgentEventHanderBase :MonoBehaviour, IPointerEnterHandler, IPointerDownHandler, IPointerUpHandler,
    IBeginDragHandler, IDragHandler, IEndDragHandler
{
    protected Assets.Script.CardInteraction.DragBase.HandAgentBase cardAgent;
    /// <summary>
    /// Card world position captured at pick-up; OnDrag adds the pointer delta to it to place the
    /// card.
    /// </summary>
    Vector3 dragBeginCardPosition = Vector3.zero;
    /// <summary>
    /// World point under the pointer at press time, reset at pick-up so that the delta after
    /// pick-up starts from zero.
    /// </summary>
    Vector3 dragBeginRaycastPosition = Vector3.zero;
    /// <summary>
    /// Upward world distance the pointer must travel from the press point before OnDrag picks the
    /// agent up; with the default 0.5 and a press at y=1.0, pick-up happens once the raycast point
    /// passes y=1.5.
    /// </summary>
    public float YOffsetForPickup = 0.5f;

    private void Awake()
    {
        cardAgent = GetComponent<Assets.Script.CardInteraction.DragBase.HandAgentBase>();     
    }

    public void OnPointerEnter(PointerEventData eventData)
    {

        if (!eventData.eligibleForClick) return;

        if (CheckPickAgentSuccess())
        {
            // Redirecting pointerPress and pointerDrag makes the event system send the following
            // up and drag callbacks to this object.
            eventData.pointerPress = gameObject;
            eventData.pointerDrag = gameObject;

            SelectAgent(cardAgent);
            dragBeginRaycastPosition = eventData.pointerCurrentRaycast.worldPosition;
        }


        // The event is consumed whether or not selection succeeded.
        eventData.Use();
    }
    public virtual void SelectAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
    }

    public virtual void DropAgent()
    {
    }

    /// <summary>
    /// The default asks CardTargetManager whether target selection may go ahead for this agent; a
    /// false result makes processDraggingPickedCard skip the raycast scan.
    /// </summary>
    public virtual bool SelectSpecialTarget(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        return CardTargetManager.ins.SelectSpecialTarget(handlerAgent);

    }

    public virtual void EnterSelectTargetShow(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
    }

    public virtual void LeaveSelectTargetShow(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
    }

    public virtual void UpdateSelectTargetShow(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
    }

    public virtual bool CheckUse(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
        return true;
    }

    public virtual void InterruptPickAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
    }

    public virtual void PickUpAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase handlerAgent)
    {
    }

    public virtual bool CheckIsMainAgent(Assets.Script.CardInteraction.DragBase.HandAgentBase agentBase)
    {
        return false;
    }

    public virtual bool IsPickUp()
    {
        return false;
    }

    public virtual void HandAgentUse()
    {

    }

    public virtual bool PickEndCheckOtherCondition()
    {
        return true;
    }

    public virtual void HandAgentEnd(Assets.Script.CardInteraction.DragBase.HandAgentBase agentBase)
    {

    }

    /// <summary>
    /// Gate checked by pointer enter, down and up; the default accepts every agent.
    /// </summary>
    public virtual bool CheckPickAgentSuccess()
    {
        return true;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (CheckPickAgentSuccess())
        {
            SelectAgent(cardAgent);

            eventData.pointerPress = gameObject;
            eventData.pointerDrag = gameObject;

            dragBeginRaycastPosition = eventData.pointerCurrentRaycast.worldPosition;
        }

        eventData.Use();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release without a drag drops the agent here; a release that ended a drag is settled in
        // OnEndDrag instead.
        if (!eventData.dragging && CheckPickAgentSuccess())
        {
            DropAgent();
        }

        eventData.Use();
    }

    public void OnBeginDrag(PointerEventData data)
    {
        data.Use();
    }

    private void processDraggingPickedCard(PointerEventData eventData)
    {
        // Target scanning needs the raycaster's result list; without a raycaster source this frame
        // does nothing.
        if(HandCardsManager.ins.RaycasterSource==null)
        {
            return;
        }
        var thisAgent = GetComponent<Assets.Script.CardInteraction.DragBase.HandAgentBase>();
        if (null == thisAgent)
        {
            return;
        }

        if(!SelectSpecialTarget(thisAgent))
        {
            return;
        }


        // Results are walked in list order, and the first hit with a CardTargetAgent on itself or
        // a parent becomes the selected target.
        var raycastResults = HandCardsManager.ins.RaycasterSource.CurrentResultAppendList;
        if (raycastResults != null && raycastResults.Count > 0)
        {
            bool hasTarget = false;
            for (int i = 0; i < raycastResults.Count; ++i)
            {
                RaycastResult result = raycastResults[i];

                // Hits on this agent or its children are skipped, so the dragged card never
                // selects itself.
                if (result.gameObject.transform.IsChildOf(this.transform))
                {
                    continue;
                }

                CardTargetAgent target = result.gameObject.GetComponentInParent<CardTargetAgent>();
                if (null == target)
                {
                    continue;
                }

                if (null != target)
                {
                    EnterSelectTargetShow(cardAgent);
                    CardTargetManager.ins.SetSelectedTarget(target);
                    hasTarget = true;
                    break;
                }


            }
            // The selection is cleared only when there were results and none was a target; a null
            // or empty list leaves the previous target in place.
            if (!hasTarget)
            {
                CardTargetManager.ins.SetSelectedTarget(null);
                LeaveSelectTargetShow(cardAgent);
            }
        }

    }

    public void OnDrag(PointerEventData eventData)
    {
        var agent = GetComponent<Assets.Script.CardInteraction.DragBase.HandAgentBase>();
        // Only the agent the subclass reports as main moves; for any other agent the event is just
        // consumed.
        if (null != agent && CheckIsMainAgent(agent))
        {
            Vector3 deltaWorldPos = eventData.pointerCurrentRaycast.worldPosition - dragBeginRaycastPosition;

            // Pick-up needs the pointer to have moved up more than YOffsetForPickup since the
            // press; if CheckUse refuses, the pick is interrupted and this call ends.
            if (!IsPickUp() && deltaWorldPos.y > YOffsetForPickup)
            {
                if (!CheckUse(agent))
                {
                    InterruptPickAgent(agent);
                    return;
                }
                else
                {
                    PickUpAgent(agent);

                    // Stops any running position tween so it does not overwrite the direct
                    // position writes below.
                    agent.KillPositionTween();

                    // Both anchors are reset at pick-up, so the card stays where it is and then
                    // follows the pointer by the delta from this moment.
                    dragBeginCardPosition = this.transform.position;

                    dragBeginRaycastPosition = eventData.pointerCurrentRaycast.worldPosition;
                    deltaWorldPos = Vector3.zero;
                }


            }

            if (IsPickUp())
            {
                // Example: card at (0,0,0) at pick-up, pointer now 0.2 right and 0.4 up from the
                // pick-up point, so the card goes to (0.2,0.4,0); the delta is also stored for
                // UpdateSelectTarget scaling.
                transform.position = dragBeginCardPosition + deltaWorldPos;
                agent.MoveDeltaWorldPos = deltaWorldPos;

                UpdateSelectTargetShow(agent);

                processDraggingPickedCard(eventData);
            }


        }
        eventData.Use();
    }


    public void OnEndDrag(PointerEventData data)
    {       
        var agent = GetComponent<Assets.Script.CardInteraction.DragBase.HandAgentBase>();
        
        if (null != agent)
        {
            // The agent is used only when it is the main agent, it has been picked up and the
            // subclass condition holds; in every other case the drag ends in a drop.
            if (CheckIsMainAgent(agent) && IsPickUp() && PickEndCheckOtherCondition())
            {
                HandAgentUse();
            }
            else
            {
                DropAgent();
            }
            HandAgentEnd(agent);
        }
        data.Use();
    }
}
