/*
 * Removes a card as a coroutine started on the card itself. It disables interaction, sets sorting
 * order 800, starts a 0.1 s move toward (0, 0.5, 0) and calls ExpandCollider. After 0.1 s it plays
 * an effect, and after 0.5 s more it destroys the card.
 */
using DG.Tweening;
using System.Collections;
using UnityEngine;

/// <summary>
/// 消耗类动作
/// </summary>
public class SingleCostDestoryAction:CardDecoratorAction{
    private HandCardAgent myCard;

    public override void PlayCardAction(HandCardAgent card, CardShowData data) {
        myCard = card;
        card.PlayStartCoroutine(PlayCardAction());
    }
    IEnumerator PlayCardAction() {
        if (null == myCard) {
            yield break;
        }
        myCard.Interactable = false;
        myCard.SetTempSortingOrder(800);
        myCard.TweenToPositionMoveTo(new Vector3(0.0f, 0.5f, 0.0f), 0.1f);
        myCard.ExpandCollider(false, true);
        // WaitForSecondsRealtime ignores Time.timeScale, so the removal finishes on schedule even
        // when game time is paused or slowed.
        yield return new WaitForSecondsRealtime(0.1f);

        string cardAni = "UIFX/UIFX_kapai_xiaoshi_01";
        if (null != myCard)
        {
            myCard.PlaySpecialEffect(cardAni);
        }
        yield return new WaitForSecondsRealtime(0.5f);
        GameObject.Destroy(myCard.gameObject);
        myCard = null;
    }

}
