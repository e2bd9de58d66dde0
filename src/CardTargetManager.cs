/*
 * Keeps the list of targets for the card being played, lays them out in a centered row and tracks
 * which one is selected. Targets enter one by one through AddOneTarget, which re-spaces the whole
 * row each time, and leave together through RemoveAllTarget. Selection, whether set directly or
 * derived from a dragged card's position, fires SelectCardTarget to Lua with the target's LogicId.
 * It also deselects the other targets and shows the chosen one, or every target for type ALL.
 * Awake publishes the instance in the static field.
 */
using System.Collections.Generic;
using UnityEngine;

public class CardTargetManager : MonoBehaviourX {
    public static CardTargetManager ins;
    public string CardTargetPrefabPath;
    List<CardTargetAgent> currentTargets;
    CardTargetAgent currentSelectedTarget;
    public float AllSelectRectMin = 4.0f;
    public float AllSelectRectMax = 8.0f;
    public TargetEnum curTargetType = TargetEnum.TARGET_TYPE_SINGLE;
    public CardTargetAgent CurrentSelectedTarget
    {
        get
        {
            return currentSelectedTarget;
        }
    }
    /// <summary>
    /// Passing null deselects every target and clears the selection. Re-selecting the current
    /// target repeats the deselect pass but fires no event and no show action.
    /// </summary>
    public void SetSelectedTarget(CardTargetAgent target)
    {
        OutSelectTarget(target);
        if (null == target)
        {
            currentSelectedTarget = null;
        }
        else if (target != CurrentSelectedTarget)
        {
            currentSelectedTarget = target;
            // 通知Lua选中的目标
            LuaFunSet.FireEvent("SelectCardTarget", currentSelectedTarget.LogicId);
            TargetShowAction(curTargetType, CurrentSelectedTarget);
        }
    }
    /// <summary>
    /// 特殊拖动，返回true是还需要手动进入目标选择状态
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    public bool SelectSpecialTarget(Assets.Script.CardInteraction.DragBase.HandAgentBase card) {
        if (null != card) {
            // The card is in the drop band when its local y lies within
            // AllSelectRectMin..AllSelectRectMax inclusive (4 to 8 by default). Outside that band,
            // or with no targets, the method returns true.
            bool isInRect = (card.transform.localPosition.y >= AllSelectRectMin && card.transform.localPosition.y <= AllSelectRectMax);
            if (isInRect && currentTargets != null && currentTargets.Count > 0) {
                int targetCount = currentTargets.Count;
                // With type ALL or a single target, the first target stands in for the selection
                // and all targets are shown selected. No per-target deselect happens in this case.
                if (curTargetType == TargetEnum.TARGET_TYPE_ALL || targetCount == 1)
                {
                    currentSelectedTarget = currentTargets[0];
                    HandCardsManager.ins.EnterSelectTarget(card);

                    LuaFunSet.FireEvent("SelectCardTarget", currentSelectedTarget.LogicId);

                    TargetShowAction(TargetEnum.TARGET_TYPE_ALL, null);
                    return false;
                }

                // With 2 targets, x > 0 picks index 1. With 3, x > 1.5 picks 2, -1.5..1.5 picks 1
                // and below -1.5 picks 0; for example, x = 2.0 gives 2. With four or more targets,
                // index stays 0.
                int index = 0;
                if (targetCount == 2)
                {
                    //手动根据目标数和卡位置平滑取值选中 
                    if (card.transform.localPosition.x > 0f)
                    {
                        index = 1;
                    }
                    else
                    {
                        index = 0;
                    }
                }
                else if (targetCount == 3)
                {
                    if (card.transform.localPosition.x > 1.5f)
                    {
                        index = 2;
                    }
                    else if (card.transform.localPosition.x >= -1.5f)
                    {
                        index = 1;
                    }
                    else
                    {
                        index = 0;
                    }
                }
                currentSelectedTarget = currentTargets[index];
                HandCardsManager.ins.EnterSelectTarget(card);

                LuaFunSet.FireEvent("SelectCardTarget", currentSelectedTarget.LogicId);

                // Deselecting the others before showing the new one leaves exactly one target
                // shown selected.
                OutSelectTarget(currentSelectedTarget);
                TargetShowAction(TargetEnum.TARGET_TYPE_SINGLE, currentSelectedTarget);
                return false;
            }
        }


        return true;
    }

    public void SetTargetType(TargetEnum type)
    {
        curTargetType = type;
    }

    public float MaxWidth = 11.0f;
    public int MaxTargetCountReference = 4;
    public int TargetOrderInLayer = 500;
    /// <summary>
    /// Walks the list backwards and calls SelectAction(false) on every entry other than curTarget.
    /// A null curTarget deselects them all.
    /// </summary>
    void OutSelectTarget(CardTargetAgent curTarget) {
        //处理取消展示方法
        if (currentTargets == null || currentTargets.Count <= 0)
        {
            return;
        }
        for (int i = currentTargets.Count - 1; i >= 0; i--) {
            var item = currentTargets[i];
            if (curTarget != item) {
                item.SelectAction(false);
            }
        }
    }
    /// <summary>
    /// 目标展示方式
    /// </summary>
    void TargetShowAction(TargetEnum type,CardTargetAgent curTarget) {
        // SINGLE and SELF select only curTarget. ALL selects every non-null target and ignores
        // curTarget. Any other type does nothing.
        switch (type) {
            case TargetEnum.TARGET_TYPE_SINGLE:
                if (null != curTarget)
                {
                    curTarget.SelectAction(true);
                }
                break;
            case TargetEnum.TARGET_TYPE_ALL:
                if (currentTargets == null || currentTargets.Count <= 0)
                {
                    return;
                }
                for (int i = currentTargets.Count - 1; i >= 0; i--)
                {
                    var item = currentTargets[i];
                    if (null != item)
                    {
                        item.SelectAction(true);
                    }
                }
                break;
            case TargetEnum.TARGET_TYPE_SELF:
                if (null != curTarget)
                {
                    curTarget.SelectAction(true);
                }
                break;
        }
    }

    void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// The list is created lazily and a null go is ignored. A go without CardTargetAgent is logged
    /// and destroyed, so only real agents enter the list. Each add re-runs the layout, so every
    /// target slides again.
    /// </summary>
    public void AddOneTarget(string logicId, GameObject go)
    {
        if (currentTargets == null)
        {
            currentTargets = new List<CardTargetAgent>();
        }
        if (null != go)
        {
            CardTargetAgent agent = go.GetComponent<CardTargetAgent>();
            if (null != agent)
            {
                currentTargets.Add(agent);
                agent.InitTarget();
                ArranageAllTargets();
            }
            else
            {
                Debug.LogErrorFormat("CardTargetAgent的Prefabs上缺少CardTargetAgent [{0}]", CardTargetPrefabPath);
                Destroy(go);
            }
        }
    }

    /// <summary>
    /// Selection and target type are reset only when the list has entries; with an empty list both
    /// keep their values. Iterating backwards keeps RemoveAt indices valid.
    /// </summary>
    public void RemoveAllTarget()
    {
        if (currentTargets == null || currentTargets.Count <= 0)
        {
            return;
        }
        //移除目标的选择
        this.currentSelectedTarget = null;
        //设置目标类型为单体
        this.curTargetType = TargetEnum.TARGET_TYPE_SINGLE;
        for (int i = currentTargets.Count - 1; i >= 0; i--)
        {
            CardTargetAgent item = currentTargets[i];
            if (null != item)
            {
                GameObject.Destroy(item.gameObject);
            }
            // A null entry is removed too, so the later rearrange never meets it.
            currentTargets.RemoveAt(i);
        }
        ArranageAllTargets();
    }
    public void ArranageAllTargets()
    {
        if (currentTargets == null || currentTargets.Count <= 0)
        {
            return;
        }
        // Targets are spaced evenly across MaxWidth, with the row centered on x = 0. With 11 and 4
        // targets, the step is 2.75 and the start is -4.125, giving -4.125, -1.375, 1.375 and
        // 4.125.
        int allTargetCount = currentTargets.Count;
        float intervalDistance = 0.0f;
        if (allTargetCount > 0)
        {
            intervalDistance = MaxWidth / allTargetCount;
        }
        float startOffsetX = 0.0f;
        if (allTargetCount > 1)
        {
            startOffsetX -= (allTargetCount - 1) * 0.5f * intervalDistance;
        }

        for (int i = 0; i < allTargetCount; i++)
        {
            CardTargetAgent item = currentTargets[i];
            float toArranageTime = 0.3f;

            item.ArranagedPosition = new Vector3(startOffsetX + i * intervalDistance, 0.0f, 0.0f);
            // Each target snaps to y = 1 above its slot, then tweens down to y = 0 over 0.3 s. An
            // unfinished earlier move keeps its remaining time if that is longer.
            item.transform.localPosition = new Vector3(startOffsetX + i * intervalDistance, 1.0f, 0.0f);
            item.TweenToArranagedPosition(toArranageTime, true);
            // Orders rise by 10 per slot above TargetOrderInLayer, so with 500 they are 510, 520
            // and so on. Restoring right away also drops any temporary order.
            item.ArranagedSortingOrder = TargetOrderInLayer + (i + 1) * 10;
            item.RestoreArranagedSortingOrder();
        }
    }

}
