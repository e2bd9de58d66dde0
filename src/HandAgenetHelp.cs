/*
 * Lets callers set state on the hand and target agent components of a GameObject without touching
 * the component types themselves. Each method fetches one component with GetComponent and writes a
 * single property on it. A null object is skipped silently, while an object lacking the component
 * logs an error and changes nothing. No state is kept between calls, so they may come in any
 * order.
 */
using UnityEngine;
using UnityEngine.UI;
using Assets.Script.CardInteraction.DragBase;

 public static class HandAgenetHelp
{
    /// <summary>
    /// Both ids are written after a single lookup, so through this helper one id cannot be changed
    /// without also setting the other.
    /// </summary>
    public static void SetAgentBaseLogicId(GameObject target, int logicId,int sortId)
    {
        if (null != target)
        {
            HandAgentBase agent = target.GetComponent<HandAgentBase>();
            if (null != agent)
            {
                agent.LogicId = logicId;
                agent.SortId = sortId;
            }
            else
            {
                Log.Error("找不到 HandAgentBase 对象");
            }
        }
    }

    public static void SetAgentBaseInteractable(GameObject target, bool isEnable)
    {
        if (null != target)
        {
            HandAgentBase agent = target.GetComponent<HandAgentBase>();
            if (null != agent)
            {
                agent.Interactable = isEnable;
            }
            else
            {
                Log.Error("找不到 HandAgentBase 对象");
            }
        }
    }

    /// <summary>
    /// Looks for HandCardAgent rather than HandAgentBase, so an object that carries only the base
    /// component logs an error here.
    /// </summary>
    public static void SetAgentCardCanUse(GameObject target, bool canUse)
    {
        if (null != target)
        {
            HandCardAgent agent = target.GetComponent<HandCardAgent>();
            if (null != agent)
            {
                agent.CanUse = canUse;
            }
            else
            {
                Log.Error("找不到 HandCardAgent 对象");
            }
        }
    }

    public static void SetAgentCardShowCost(GameObject target, bool isShow)
    {
        if (null != target)
        {
            HandCardAgent agent = target.GetComponent<HandCardAgent>();
            if (null != agent)
            {
                agent.ShowCost = isShow;
            }
            else
            {
                Log.Error("找不到 HandCardAgent 对象");
            }
        }
    }

    /// <summary>
    /// The select type is passed through unchecked, so any int reaches HandItemAgent.
    /// </summary>
    public static void SetAgentItemSelectType(GameObject target, int selectType)
    {
        if (null != target)
        {
            HandItemAgent agent = target.GetComponent<HandItemAgent>();
            if (null != agent)
            {
                agent.SelectType = selectType;
            }
            else
            {
                Log.Error("找不到 HandItemAgent 对象");
            }
        }
    }

    public static void SetAgentTargetSelectMode(GameObject target, int selectMode)
    {
        if (null != target)
        {
            CardTargetAgent agent = target.GetComponent<CardTargetAgent>();
            if (null != agent)
            {
                agent.SelectMode = selectMode;
            }
            else
            {
                Log.Error("找不到 CardTargetAgent 对象");
            }
        }
    }

    /// <summary>
    /// Takes the id as a string, unlike SetAgentBaseLogicId, because CardTargetAgent.LogicId is
    /// assigned a string.
    /// </summary>
    public static void SetAgentTargetLogicId(GameObject target, string logicID)
    {
        if (null != target)
        {
            CardTargetAgent agent = target.GetComponent<CardTargetAgent>();
            if (null != agent)
            {
                agent.LogicId = logicID;
            }
            else
            {
                Log.Error("找不到 CardTargetAgent 对象");
            }
        }
    }
}
