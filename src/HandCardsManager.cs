/*
 * Owns the list of cards in hand, lays them out in a centred row, and runs the select, pick, use
 * and drop cycle driven by HandCardEventHandler. Cards enter through AddOneHandCard and leave
 * through RemoveOneHandCard or RemoveAllCard. Each of these ends in ArranageAllHandCards, which
 * recomputes slots, tweens and sorting orders. Selection state lives in currentSelectedCard and
 * selectedCardPicked: SelectCard lifts a card, PickCard marks it picked, and UseCard or DropCard
 * clear both. Changes are announced to scripts through LuaFunSet.FireEvent and to C# listeners
 * through Eventer.Fire.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Script.CardInteraction.DragBase;
using UnityEngine;

public class HandCardsManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so it is null before then, and the last instance to wake wins.
    /// </summary>
    public static HandCardsManager ins;

    public SortingGroup2DRaycaster RaycasterSource;

    public string HandCardPrefabPath = "Card/Card";

    /// <summary>
    /// Slot i gets OrderInLayerBase + (i + 1) * OrderInLayerOffset: with defaults 110, 120, 130 and
    /// so on, so cards further right draw on top. A selected card is lifted to 800.
    /// </summary>
    public int OrderInLayerBase = 100;

    public int OrderInLayerOffset = 10;

    /// <summary>
    /// Overwritten in Start when a card camera is found.
    /// </summary>
    public float MaxWidth = 11.0f;

    public float MaxDeltaX = 2.5f;

    /// <summary>
    /// At or above this count the row uses MaxWidth. Each card fewer narrows it by
    /// TotalWidthExpand.
    /// </summary>
    public int MaxCardCountReference = 8;

    public float TotalWidthExpand = 0.3f;

    public float offsetY = 0.2f;

    public float CardHalfWidth = 1.1f; //卡牌的宽度，用于卡牌可以缩放时的计算

    private List<HandCardAgent> currentHandCards;

    private HandCardAgent currentSelectedCard;

    private bool selectedCardPicked;

    [SerializeField]
    private GameObject UseAnima;

    [SerializeField]
    private GameObject SelectTargetAnima;

    [SerializeField]
    private GameObject CanUseAnima;

    public HandCardAgent CurrentSelectedCard
    {
        get { return currentSelectedCard; }
    }

    public bool SelectedCardPicked
    {
        get { return selectedCardPicked; }
    }

    /// <summary>
    /// Calls GetComponent on every access and adds a default BattleCardConfig if none exists, so it
    /// never returns null.
    /// </summary>
    public BattleCardConfig battleCardConfig
    {
        get
        {
            BattleCardConfig config = this.GetComponent<BattleCardConfig>();
            if (null == config)
            {
                config = this.gameObject.AddComponent<BattleCardConfig>();
            }

            return config;
        }
    }

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        if(null == GameManager.Ins)
        {
            return;
        }
        GameObject CardCameraObj = GameManager.Ins.CardCamera;
        if (null != CardCameraObj)
        {
            Camera CardCameraCom = CardCameraObj.GetComponent<Camera>();
            if (null != CardCameraCom)
            {
                // Fits MaxWidth to the camera view at the manager's distance. Example: a 60 degree
                // FOV gives tan 30 degrees of about 0.577. At distance 10 that is 5.77, times
                // aspect 1.778 times 2 is about 20.5 at scale 1, so MaxWidth is about 19.5.
                float fangle = CardCameraCom.fieldOfView * 0.5f * Mathf.Deg2Rad;
                float raspect = CardCameraCom.aspect;
                //手牌管理器和摄像头的距离
                float roffset = Vector3.Distance(this.transform.position, CardCameraObj.transform.position);
                //手牌高度的一半对应的目标宽度
                float rYTowidth = roffset * Mathf.Tan(fangle);
                //相机下手牌的实际宽度
                float rWidth = rYTowidth * raspect * 2 / this.transform.localScale.x;

                MaxWidth = rWidth - 1;
            }
        }
    }

    /// <summary>
    /// A zero spawn point means a normal draw from the deck. Any other point marks the card as
    /// special, so it starts there in world space.
    /// </summary>
    public void AddOneHandCard(int logicId, GameObject cardGo, bool isUseAni, float x, float y, float z)
    {
        if (null == currentHandCards)
        {
            currentHandCards = new List<HandCardAgent>();
        }

        if (null == cardGo)
        {
            Log.Error("卡牌对象为null");
            return;
        }
        if (null != cardGo)
        {
            HandCardAgent cardAgent = cardGo.GetComponent<HandCardAgent>();
            if (null != cardAgent)
            {
                CardShowData data = new CardShowData();
                Vector3 oringeVec = new Vector3(x, y, z);
                data.oringeVec = oringeVec;
                if (oringeVec != Vector3.zero)
                {
                    data.isSpecialHandCard = true;
                }

                cardAgent.AddCardShowData(data);
                currentHandCards.Add(cardAgent);
                // The non-animated branch of ArranageAllHandCards turns this back on; the animated
                // branches leave it as set here.
                cardAgent.Interactable = false;
                // The new card is the last entry, so its index gets the draw-from-deck motion.
                ArranageAllHandCards(currentHandCards.Count - 1, isUseAni);
            }
            else
            {
                Debug.LogErrorFormat("Card的Prefabs上缺少HandCardAgent [{0}]", HandCardPrefabPath);
                UnityEngine.Object.Destroy(cardGo);
            }
        }
    }

    /// <summary>
    /// Returns the first card whose LogicId matches, or null when the list is missing, empty or has
    /// no match.
    /// </summary>
    private HandCardAgent getCardAgent(int logicId)
    {
        if ((null == currentHandCards) || (currentHandCards.Count <= 0))
        {
            return null;
        }

        IEnumerable<HandCardAgent> cardQery = from ihandCard in currentHandCards
                                          where ihandCard.LogicId == logicId
                                          select ihandCard;

        if (cardQery.Count() <= 0)
        {
            return null;
        }

        HandCardAgent card = cardQery.First();
        if ((null == card) || (card.LogicId != logicId))
        {
            return null;
        }

        return card;
    }

    public void DropOneCard(int logicId)
    {
        HandCardAgent card = getCardAgent(logicId);
        if (null == card)
        {
            return;
        }

        SetCurrentSelectCard(card);
        DropCard();
    }

    /// <summary>
    /// Every card gets a fresh CardShowData with its former index in sort, then plays the destroy
    /// action chosen by lostType and leaves the list.
    /// </summary>
    public void RemoveAllCard(bool needNtf, int from, int to, int lostType = 0)
    {
        if ((null == currentHandCards) || (currentHandCards.Count <= 0))
        {
            return;
        }

        // Walks backwards so RemoveAt never shifts an entry that has not been visited yet.
        for (int i = currentHandCards.Count - 1; i >= 0; i--)
        {
            HandCardAgent card = currentHandCards[i];
            if (null != card)
            {
                CardShowData data = new CardShowData();
                data.from = from;
                data.to = to;
                data.needNtf = needNtf;
                data.sort = i;
                card.AddCardShowData(data);
                DestoryCardShowManager.Instance().AddDestroyAction(card, lostType);
                card.PlayDestoryAction();
                currentHandCards.RemoveAt(i);
            }
        }
        // Returns at once unless null entries were left in the list, since those are skipped
        // above.
        ArranageAllHandCards(-1);
    }

    /// <summary>
    /// The destroy action is played before the card leaves the list, and the remaining cards close
    /// the gap in the arrange call. needNtf stays true and sort stays 0.
    /// </summary>
    public bool RemoveOneHandCard(int logicId, int from, int to, int lostType = 0)
    {
        HandCardAgent card = getCardAgent(logicId);
        if (null == card)
        {
            return false;
        }

        CardShowData data = new CardShowData();
        data.from = from;
        data.to = to;
        card.AddCardShowData(data);
        DestoryCardShowManager.Instance().AddDestroyAction(card, lostType);
        card.PlayDestoryAction();
        if (!currentHandCards.Remove(card))
        {
            return false;
        }
        ArranageAllHandCards(-1);
        return true;
    }

    /// <summary>
    /// Arranges all hand cards.
    /// </summary>
    public void ArranageAllHandCards(int recentNewCard, bool isAniShow = true)
    {
        // recentNewCard is the index of a card that was just added, or -1 when none should get the
        // draw-from-deck motion.
        if ((null == currentHandCards) || (currentHandCards.Count <= 0))
        {
            return;
        }

        //卡牌数量
        int handCardCount = currentHandCards.Count;
        //卡牌之间的偏移值
        float cardOffsetX = 0;
        if (handCardCount > 0)
        {
            //设置卡牌的总宽度，当大于等于基准数量的时候，拉伸到指定的宽度, 小于的时候再减去指定的宽度
            float totalWith = 0.0f;
            // Example with defaults and 5 cards: width 11 - 0.3 * 3 = 10.1, so the gap is (10.1 -
            // 2.2) / 4 = 1.975, inside the clamp range 0.55 to 2.5.
            if (handCardCount >= MaxCardCountReference)
                totalWith = MaxWidth;
            else
                totalWith = MaxWidth - TotalWidthExpand * (MaxCardCountReference - handCardCount);

            //偏移值
            cardOffsetX = Mathf.Clamp((totalWith - CardHalfWidth * 2) / (handCardCount - 1), CardHalfWidth * 0.5f, MaxDeltaX);
        }
            
        //自认距离中心的偏移值,负数+，正数减
        float centerOffset = 0.0f;
        // Centres the row: 5 cards at gap 1.975 start at -3.95 and end at 3.95. With one card the
        // gap divides by zero but is clamped, and the card stays at x 0.
        if (handCardCount > 1)
            centerOffset -= (handCardCount - 1) * 0.5f * cardOffsetX;

        for (int i = 0; i < handCardCount; i++)
        {
            HandCardAgent card = currentHandCards[i];
            if (null == card)
            {
                continue;
            }

            if (isAniShow)
            {
                // The new card is first snapped to the deck start pose, then tweened to its slot
                // with the draw time.
                if (i == recentNewCard)
                {
                    //新牌一定是从牌库中抽出
                    card.SetInitPosition(battleCardConfig.PositionByStart);

                    card.SetInitRotation(Quaternion.Euler(battleCardConfig.RotationByStart.x, battleCardConfig.RotationByStart.y, battleCardConfig.RotationByStart.z));

                    //设置目标点
                    SetArrange(card, centerOffset, i, cardOffsetX, battleCardConfig.DrawCardEndMoveOffsetY);

                    //设置移动
                    card.TweenToArranagedPosition(battleCardConfig.DrawCardPositionChangeTime, false);
                    card.TweenToArrangedRotation(0.2f, false);
                }
                else
                {
                    float otherCardTime = battleCardConfig.RangeOtherCardTime;
                    //设置目标点
                    SetArrange(card, centerOffset, i, cardOffsetX, battleCardConfig.DrawCardEndMoveOffsetY);

                    //设置移动
                    card.TweenToArranagedPosition(otherCardTime, true);
                    card.TweenToArrangedRotation(otherCardTime, false);
                }
            }
            else
            {
                // Without animation the card snaps to its slot, only its rotation tweens, and it
                // becomes interactable at once.
                SetArrange(card, centerOffset, i, cardOffsetX, battleCardConfig.DrawCardEndMoveOffsetY);
                card.transform.localPosition = card.ArranagedPosition;
                card.TweenToArrangedRotation(0.1f, false);
                card.Interactable = true;
            }

            card.ArranagedSortingOrder = OrderInLayerBase + (i + 1) * OrderInLayerOffset;
            card.RestoreArranagedSortingOrder();
            card.PlayCanUseAnima();
        }
    }

    /// <summary>
    /// x is startX + index * offsetX; y is the fixed offsetY and z is 0.
    /// </summary>
    public void SetArrange(HandCardAgent card, float startX, int index, float offsetX, float offsetY)
    {
        if ((null == currentHandCards) || (currentHandCards.Count <= 0) || (null == card))
        {
            return;
        }

        if (null != card)
        {
            card.ArranagedPosition = new Vector3(startX + index * offsetX, offsetY, 0.0f);
        }
    }

    public void SetAllHandCardsInteractable(bool interactable)
    {
        if ((null == currentHandCards) || (currentHandCards.Count <= 0))
        {
            return;
        }

        int handCardCount = currentHandCards.Count;

        for (int i = 0; i < handCardCount; i++)
        {
            HandCardAgent c = currentHandCards[i];
            c.Interactable = interactable;
        }
    }

    private void RangeCardAction()
    {
        if (null == currentSelectedCard)
        {
            return;
        }

        currentSelectedCard.PlayRangeCardAnima();
    }

    private void dragCardAction()
    {
        if (null == currentSelectedCard)
        {
            return;
        }

        currentSelectedCard.PlayDragCardAnima();
    }

    /// <summary>
    /// Acts on the card still stored as selected: it returns to its slot with its sorting order and
    /// collider restored. Callers must run it before changing the selection.
    /// </summary>
    private void deselectedCardTween()
    {
        if (null == currentSelectedCard)
        {
            return;
        }

        RangeCardAction();
        currentSelectedCard.RestoreArranagedSortingOrder();
        currentSelectedCard.TweenToArranagedPosition(battleCardConfig.RangeCardTime, true);

        currentSelectedCard.RestoreCollider();
    }

    /// <summary>
    /// Raises the card above the row to order 800 and lifts it CardHalfWidth * 0.5 (0.55 with
    /// defaults) over 0.5 s.
    /// </summary>
    private void selectCardTween()
    {
        if (null == currentSelectedCard)
        {
            return;
        }
        currentSelectedCard.SetTempSortingOrder(800);
        currentSelectedCard.TweenToPositionRelative(new Vector3(0,
            CardHalfWidth * 0.5f, 0), 0.5f);

        currentSelectedCard.ExpandCollider(false, true);
    }

    public void EnterSelectTarget(HandAgentBase card)
    {
        if (null != card)
        {
            card.PlayEnterSelectTarget();
        }
    }

    /// <summary>
    /// Loss type 0 picks the normal destroy action, and needNtf is false for every card.
    /// </summary>
    public void ClearCardSystem()
    {
        RemoveAllCard(false, 0, 0, 0);
        Eventer.Fire("ClearCurrentCardAgent");
    }

    public void LeaveSelectTarget(HandCardAgent card)
    {
        if (null != card)
        {
            card.PlayLeaveSelectTarget();
        }

        LuaFunSet.FireEvent("TagLeaveSelect", null);
    }

    public void UpdateSelectTarget(HandCardAgent card)
    {
        if (null != card)
        {
            card.UpdateSelectTarget();
        }
    }

    /// <summary>
    /// The old selection is tweened back before SetCurrentSelectCard replaces it, and only then is
    /// the new card lifted. A null card acts as a drop.
    /// </summary>
    public void SelectCard(HandCardAgent card)
    {
        if (null != card)
        {
            card.transform.localRotation = Quaternion.identity;
            deselectedCardTween();
            card.IsInterruptTips = false;
            SetCurrentSelectCard(card);
            dragCardAction();

            selectCardTween();
            CurrentCardAgent.instance.ShowCurrentCardDetails(card);
            CurrentCardAgent.instance.ToggleCurrentCard(true);
            LuaFunSet.FireEvent("SelectCardPop", null);
        }
        else
        {
            DropCard();
        }
    }

    /// <summary>
    /// The event fires once until SelectCard clears IsInterruptTips.
    /// </summary>
    public void InterruptPickCard(HandCardAgent card)
    {
        if (null == card)
        {
            return;
        }

        if (card.IsInterruptTips)
        {
            return;
        }
        card.IsInterruptTips = true;
        LuaFunSet.FireEvent("InterruptPickCard", card.LogicId);
    }

    /// <summary>
    /// Selects the card first if needed, so currentSelectedCard is set before its collider is
    /// expanded.
    /// </summary>
    public void PickCard(HandCardAgent card)
    {
        if (null == card)
        {
            return;
        }

        if (card != currentSelectedCard)
        {
            SelectCard(card);
        }
        selectedCardPicked = true;
        currentSelectedCard.ExpandCollider(true, true);

        CurrentCardAgent.instance.ToggleCurrentCard(false);
        LuaFunSet.FireEvent("CardPicked", card.LogicId);

        Eventer.Fire("CardPicked", card.LogicId);
    }

    /// <summary>
    /// Clearing the selection shows the mask element, and setting one hides it.
    /// </summary>
    public void SetCurrentSelectCard(HandCardAgent card)
    {
        if (null == card)
        {
            currentSelectedCard = null;
            LuaFunSet.FireEvent("SHOW_MASK_ELEMENT", null);
        }
        else
        {
            currentSelectedCard = card;
            LuaFunSet.FireEvent("HIDE_MASK_ELEMENT", null);
        }
    }

    /// <summary>
    /// The current card is sent back to its slot before the selection is cleared, since
    /// deselectedCardTween reads that field.
    /// </summary>
    public void DropCard()
    {
        CurrentCardAgent.instance.ToggleCurrentCard(false);
        deselectedCardTween();
        SetCurrentSelectCard(null);
        selectedCardPicked = false;

        Eventer.Fire("CardDrop");

        LuaFunSet.FireEvent("DragDown", null);
    }

    public void DragCardEnd(HandCardAgent card)
    {
        if (null != card)
        {
            LuaFunSet.FireEvent("EndDragCard", card.LogicId);
        }
    }

    /// <summary>
    /// Use events fire only when both a selected card and a target exist. The selection and picked
    /// flag are cleared either way, without the return tween that DropCard runs.
    /// </summary>
    public void UseCard()
    {
        CurrentCardAgent.instance.ToggleCurrentCard(false);
        if (null != currentSelectedCard)
        {
            if (null != CardTargetManager.ins.CurrentSelectedTarget)
            {
                string target = CardTargetManager.ins.CurrentSelectedTarget.LogicId;
                Eventer.Fire("UseBattleCard", new object[] { currentSelectedCard.LogicId });
                LuaFunSet.FireEvent("UseBattleCard", new object[] { currentSelectedCard.LogicId, target });
            }
        }

        SetCurrentSelectCard(null);
        selectedCardPicked = false;
    }
}
