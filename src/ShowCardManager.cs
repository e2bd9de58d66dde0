/*
 * Shows cards briefly in a row through the singleton ins, which is assigned in Awake.
 * AddOneShowHandCard records the card's HandCardAgent in a list created on first use and makes the
 * card non-interactable. It then lays out the whole row again, animating the new card in, and
 * starts a coroutine that, after two real-time seconds, fires a Lua event and destroys the card if
 * it is still listed. RemoveAllShowCard empties the row at once; pending coroutines then find
 * their card destroyed and skip it.
 */
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShowCardManager : MonoBehaviour
{
    public static ShowCardManager ins;
    public string HandCardPrefabPath;
    List<HandCardAgent> currentHandCards;

    public int OrderInLayerBase = 100;
    public int OrderInLayerOffset = 10;
    // 最大卡牌展示宽度
    public float MaxWidth = 11;
    //没有超过参考数量的情况下，最大间距2.5
    public float MaxDeltaX = 2.5f;
    public int MaxCardCountReference = 8;
    public float TotalWidthExpand = 0.3f;
    public float offsetY = 0.2f;
    public float CardHalfWidth = 1.1f;

    void Awake()
    {
        ins = this;
    }

    /// <summary>
    /// 展示卡牌
    /// </summary>
    /// <param name="card"></param>
    /// <param name="logicId"></param>
    /// <param name="type"></param>
    public void AddOneShowHandCard(GameObject card, int logicId, int type)
    {
        if (null == card)
            return;
        if (null == currentHandCards)
            currentHandCards = new List<HandCardAgent>();

        if (null != card)
        {
            var cardAgent = card.GetComponent<HandCardAgent>();
            if (null != cardAgent)
            {
                currentHandCards.Add(cardAgent);

                cardAgent.ShowDescription = true;
                cardAgent.ShowTitle = true;
                cardAgent.Interactable = false;

                // Passes the index of the card just appended, so only that card gets the entrance
                // animation.
                ArranageAllHandCards(currentHandCards.Count - 1);

                StartCoroutine(DestoryShowCard(cardAgent, type));
            }
            else
            {
                Debug.LogErrorFormat("Card的Prefabs上缺少HandCardAgent [{0}]", HandCardPrefabPath);
                Destroy(card);
            }
        }
    }

    /// <summary>
    /// 2秒后执行动画销毁卡牌
    /// </summary>
    /// <param name="card"></param>
    /// <returns></returns>
    IEnumerator DestoryShowCard(HandCardAgent card, int type)
    {
        // Real-time wait, so a changed Time.timeScale does not lengthen or shorten the display.
        yield return new WaitForSecondsRealtime(2);
        // Unity's null check is also true for a card already destroyed by RemoveAllShowCard.
        if (null != card)
        {
            // Type 3 sends the card's world position; any other type sends a UI position taken
            // from the card camera, together with the type.
            if (type == 3)
            {
                LuaFunSet.FireEvent("HandCardActionMoveAction", card.LogicId, card.transform.position.x, card.transform.position.y, card.transform.position.z);
            }
            else
            {
                var pos = UGUIHelper.GetUiPosionFromCardCamera(card.gameObject);
                LuaFunSet.FireEvent("MoveFlayParticle", card.LogicId, pos.x, pos.y, type);
            }

            // Destroys the object only if this call removed it from the list.
            if (currentHandCards.Remove(card))
                Destroy(card.gameObject);
        }
    }

    /// <summary>
    /// 安排所有的手牌
    /// </summary>
    public void ArranageAllHandCards(int recentNewCard)
    {
        if (null == currentHandCards || currentHandCards.Count <= 0)
        {
            return;
        }

        //计算平均间距
        int N = currentHandCards.Count;
        var deltaX = 0.0f;
        if (N > 0)
        {
            //达到参考数量后，展示手牌总宽度保持恒定
            float width = (N >= MaxCardCountReference ? MaxWidth : (MaxWidth - TotalWidthExpand * (MaxCardCountReference - N)));
            deltaX = Mathf.Clamp((width - CardHalfWidth * 2) / (N - 1), CardHalfWidth * 0.5f, MaxDeltaX);
        }

        //得到最左侧坐标
        var leftX = 0.0f;
        if (N > 1)
        {
            leftX -= (N - 1) * 0.5f * deltaX;
        }
        for (int i = 0; i < N; i++)
        {
            var card = currentHandCards[i];
            if (i == recentNewCard)
            {
                //最近一张牌
                card.transform.localPosition = new Vector3(leftX + i * deltaX, offsetY, 0);
                // 370 degrees about Y is a 10-degree turn, which is tweened back to identity over
                // one second while the scale grows from 0.5 to 1.2 over half a second.
                card.transform.localRotation = Quaternion.Euler(0.0f, 370.0f, 0.0f);
                card.transform.localScale = new Vector3(0.5f, 0.5f, 1f);
                card.transform.DOScale(1.2f, 0.5f);
                card.transform.DOLocalRotateQuaternion(Quaternion.identity, 1);

                card.ArranagedPosition = new Vector3(leftX + i * deltaX, offsetY, 0);
                card.TweenToArranagedPosition(.2f, false);
            }
            else
            {
                //平滑插值布局
                var DURATION = 0.3f;
                card.ArranagedPosition = new Vector3(leftX + i * deltaX, offsetY, 0);
                card.TweenToArranagedPosition(DURATION, true);
            }
            // Later cards get higher orders, 110, 120, 130 and so on with the defaults, so each
            // card draws above the one to its left.
            card.ArranagedSortingOrder = OrderInLayerBase + (i + 1) * OrderInLayerOffset;
            card.RestoreArranagedSortingOrder();
        }
    }

    public void RemoveAllShowCard()
    {
        if (null == currentHandCards || currentHandCards.Count <= 0)
        {
            return;
        }

        // Walks backwards so that RemoveAt does not shift entries not yet visited; null entries
        // stay in the list.
        for (int i = currentHandCards.Count - 1; i >= 0; i--)
        {
            var card = currentHandCards[i];
            if (null != card)
            {
                card.PlayDestoryAction();
                currentHandCards.RemoveAt(i);
                Destroy(card.gameObject);
            }
        }
    }
}
