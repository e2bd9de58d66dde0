/*
 * Static entry points that forward card-battle commands to scene singletons: hand cards go to
 * HandCardsManager.ins, targeting to CardTargetManager.ins, shown cards to ShowCardManager.ins,
 * the hand item to HandItemManager.ins, and the current-card display to CurrentCardAgent.instance.
 * The class keeps no state of its own, so each call needs its singleton to be assigned already;
 * ShowCardManager assigns its instance in Awake. GiveUpCardAction, RemoveAllCards and DropCard
 * take cards out of the hand, and each of them then hides the current-card display. The last three
 * methods work on scene objects and the card camera directly instead of going through a manager.
 */
using System;
using UnityEngine;

class CmdBattleCard
{
    /// <summary>
    /// 抽取一张洗牌
    /// </summary>
    /// <param name="loginCardId"></param>
    /// <param name="obj"></param>
    public static void DrawCardAction(int loginCardId, GameObject obj, bool isAniShow, float x, float y, float z)
    {
        HandCardsManager.ins.AddOneHandCard(loginCardId, obj, isAniShow, x, y, z);
    }
    /// <summary>
    /// 弃牌
    /// </summary>
    /// <param name="loginCardId"></param>
    public static void GiveUpCardAction(int loginCardId, int from, int to, int showType)
    {
        HandCardsManager.ins.RemoveOneHandCard(loginCardId, from, to, showType);
        // Runs after the removal has been handed to HandCardsManager, so the same call that
        // discards the card also hides the current-card display.
        CurrentCardAgent.instance.ToggleCurrentCard(false);
    }
    /// <summary>
    /// 设置所有卡牌是否有效
    /// </summary>
    /// <param name="boolValue"></param>
    public static void SetAllHandCardsInteractable(bool boolValue)
    {
        HandCardsManager.ins.SetAllHandCardsInteractable(boolValue);
    }
    /// <summary>
    /// 移除所有卡牌
    /// </summary>
    /// <param name="needNtf"></param>
    /// <param name="from"></param>
    /// <param name="to"></param>
    public static void RemoveAllCards(bool needNtf, int from, int to)
    {
        // The fourth argument is fixed at 0 here; GiveUpCardAction fills the same argument with
        // its showType.
        HandCardsManager.ins.RemoveAllCard(needNtf, from, to, 0);
        CurrentCardAgent.instance.ToggleCurrentCard(false);
    }
    /// <summary>
    /// 清除牌系统
    /// </summary>
    public static void ClearCardSystem()
    {
        HandCardsManager.ins.ClearCardSystem();
    }

    /// <summary>
    /// 初始化牌系统
    /// </summary>
    public static void CreateCardSystem()
    {
        // Nothing is built here; setup is left to whatever listens for the "InitCurrentCardAgent"
        // event.
        Eventer.Fire("InitCurrentCardAgent");
    }
    /// <summary>
    /// 打出卡牌
    /// </summary>
    /// <param name="logicId"></param>
    public static void DropCard(int logicId)
    {
        HandCardsManager.ins.DropOneCard(logicId);
        CurrentCardAgent.instance.ToggleCurrentCard(false);
    }
    /// <summary>
    /// 展示或隐藏当前的洗牌
    /// </summary>
    /// <param name="isShow"></param>
    public static void ToggleCurrentCardVisible(bool isShow)
    {
        CurrentCardAgent.instance.ToggleCurrentCard(isShow);
    }

    /// <summary>
    /// 添加瞄准
    /// </summary>
    /// <param name="logicId"></param>
    /// <param name="obj"></param>
    public static void AddOneTarget(string logicId, GameObject obj)
    {
        CardTargetManager.ins.AddOneTarget(logicId, obj);
    }
    /// <summary>
    /// 添加瞄准特效
    /// </summary>
    /// <param name="type"></param>
    public static void SetTargetType(int type)
    {
        // Enum.ToObject does not check the value, so an int with no named TargetEnum member still
        // converts and is passed on.
        TargetEnum _type = (TargetEnum)Enum.ToObject(typeof(TargetEnum), type);
        CardTargetManager.ins.SetTargetType(_type);
    }
    /// <summary>
    /// 删除所有的瞄准
    /// </summary>
    public static void RemoveAllTarget()
    {
        CardTargetManager.ins.RemoveAllTarget();
    }

    /// <summary>
    /// 展示卡牌
    /// </summary>
    public static void ShowCardAction(GameObject gameObject, int loginCardId, int type)
    {
        ShowCardManager.ins.AddOneShowHandCard(gameObject, loginCardId, type);
    }

    /// <summary>
    /// 移除所有展示卡牌
    /// </summary>
    public static void RemoveAllShowCard()
    {
        ShowCardManager.ins.RemoveAllShowCard();
    }

    /// <summary>
    /// 执行扳手操作
    /// </summary>
    public static void TriggerHandItem()
    {
        HandItemManager.ins.TriggerHandItem();
    }
    /// <summary>
    /// 设置扳手根节点
    /// </summary>
    /// <param name="obj"></param>
    public static void SetHandItem(GameObject obj)
    {
        HandItemManager.ins.SetHandItem(obj);
    }

    public static void SetCardShowState(bool isShow)
    {
        var obj = GameObjectHelper.Find("_ROOT/CARD_GROUP_ROOT/_HAND_CARDS_ROOT");
        // Does nothing when no object is found at that path.
        if (null != obj)
        {
            obj.SetActive(isShow);
        }
    }
    public static void ChangeCardCameraDepth(bool isChange)
    {
        if (null != GameManager.Ins.CardCamera)
        {
            var camera = GameManager.Ins.CardCamera.GetComponent<Camera>();
            if (null != camera)
            {
                // Unity renders cameras with a higher depth later, so true draws the card camera
                // after any camera with a depth below 102, and false puts it back at 2.
                if (isChange)
                    camera.depth = 102;
                else
                    camera.depth = 2;
            }
        }
    }

    public static bool AddCardRoot(GameObject obj, GameObject root, float x, float y, float z, float scale)
    {
        // When root or the card camera is missing, obj is left untouched and false is returned.
        if (null != root && null != GameManager.Ins.CardCamera)
        {
            obj.transform.SetParent(root.transform, false);
            obj.transform.localPosition = new Vector3(x, y, z);
            // Sets world rotation rather than local, so the card ends up unrotated whatever
            // rotation the root has.
            obj.transform.rotation = Quaternion.Euler(0.0f, 0f, 0f);
            obj.transform.localScale = new Vector3(scale, scale, scale);
            GameObjectHelper.ChangeLayer(obj, GameManager.Ins.CardCamera.layer);
            return true;
        }
        return false;
    }
}
