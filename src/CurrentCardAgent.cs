/*
 * Shows a large display-only copy of the card being played. Two events registered in Awake drive
 * its lifetime. InitCurrentCardAgent instantiates the prefab named by CurCardAgent as an inactive
 * child, strips its input parts and turns on title and description; ClearCurrentCardAgent destroys
 * all children. ToggleCurrentCard(true) activates the copy and tweens it from the configured start
 * pose to the final one. ShowCurrentCardDetails copies text, cost, images and frame colors from a
 * hand card. The three tweener fields are shared so each show or hide first stops the previous
 * animation.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// 当前发的牌
/// </summary>
public class CurrentCardAgent : MonoBehaviourX {
    public static CurrentCardAgent instance;
    HandCardAgent cardAgent;
    public string CurCardAgent;
    Tweener positionTweener;
    Tweener rotationTweener;
    Tweener scaleTweener;
    /// <summary>
    /// The static field points at whichever instance woke last.
    /// </summary>
    void Awake() {
        instance = this;
        scope.Listen("InitCurrentCardAgent", new CALLBACK(InitCurrentCardAggent));
        scope.Listen("ClearCurrentCardAgent", new CALLBACK(ClearCardAgent));
    }
    void ClearCardAgent(object[] args) {
        //清楚当前Prefab
        GameObjectHelper.DestroyAllChildGameObject(gameObject);
        cardAgent = null;
    }
    //初始化卡牌Prefab

    void initCardAgent() {
        //清楚当前Prefab
        GameObjectHelper.DestroyAllChildGameObject(gameObject);
        string path = CurCardAgent;
        GameObject prefabAsset = ResourceMgr.Load<GameObject>(path);
        if (null == prefabAsset) {
            Debug.LogErrorFormat("找不到Card的Prefab [{0}]", path);
            return;
        }
        // Instantiated under this transform keeping local values and left inactive, so it stays
        // hidden until ToggleCurrentCard(true).
        GameObject cardGo = GameObject.Instantiate(prefabAsset, transform, false);
        cardGo.SetActive(false);
        cardAgent = cardGo.GetComponent<HandCardAgent>();
        if (null == cardAgent)
        {
            GameObject.Destroy(cardGo);
            Debug.LogErrorFormat("找不到Card Prefab [{0}] 找不到 HandCardAgent", path);
            return;
        }
        // Removes the event handler and only the first BoxCollider2D found, searching inactive
        // children too.
        HandCardEventHandler eventHandler = cardGo.GetComponent<HandCardEventHandler>();
        if (null != eventHandler)
        {
          GameObject.Destroy(eventHandler);
        }
        BoxCollider2D inCollider = cardGo.GetComponentInChildren<BoxCollider2D>(true);
        if (null != inCollider)
        {
           GameObject.Destroy(inCollider);
        }
        // A fixed order of 999 is set only when the copy has a SortingGroup.
        SortingGroup sortGroup = cardGo.GetComponent<SortingGroup>();
        if (null != sortGroup) {
            sortGroup.sortingOrder = 999;
        }
        cardGo.transform.localPosition = Vector3.zero;
    }

    void Start() {
      
    }

    void InitCurrentCardAggent(object[] args) {
        // If loading fails there is no preview to set up.
        initCardAgent();
        if (null != cardAgent)
        {
            cardAgent.ShowDescription = true;
            cardAgent.ShowTitle = true;
        }
    }
    
    // 切换 当前卡片显示隐藏
    public void ToggleCurrentCard(bool show) {
        // Does nothing before the copy is created or after it is cleared.
        if(null != cardAgent){
            cardAgent.gameObject.SetActive(show);
            if (show)
            {
                PlayShowAction();
            }
            else
            {
                PlayHideAction();
            }
        }
    }

    public void PlayShowAction() {
        // Snaps to the start pose first, then tweens scale, rotation and position together over
        // ShowCardMoveTime.
        ResetAniState();
        BattleCardConfig config = HandCardsManager.ins.battleCardConfig;
        if (null != config && null!=cardAgent) {
            scaleTweener = cardAgent.transform.DOScale(config.ShowCardFinalScale, config.ShowCardMoveTime);
            rotationTweener = cardAgent.transform.DOLocalRotateQuaternion(Quaternion.Euler(config.ShowCardFinalRotation.x, config.ShowCardFinalRotation.y, config.ShowCardFinalRotation.z), config.ShowCardMoveTime);
            positionTweener = cardAgent.transform.DOLocalMove(config.ShowCardFinalPosition, config.ShowCardMoveTime);
        }
    }

    /// <summary>
    /// Kills the stored tweens, then puts the copy back to the configured start position, rotation
    /// and scale, so each show begins from the same pose. When the config is missing, no pose is
    /// restored.
    /// </summary>
    public void ResetAniState() {
        if (null != scaleTweener) {
            scaleTweener.Kill();
        }
        if (null != scaleTweener)
        {
            rotationTweener.Kill();
        }
        if (null != scaleTweener)
        {
            positionTweener.Kill();
        }
        BattleCardConfig config = HandCardsManager.ins.battleCardConfig;
        if (null != config)
        {
            cardAgent.transform.localPosition = config.ShowCardPosition;
            cardAgent.transform.localRotation = Quaternion.Euler(config.ShowCardRotation.x, config.ShowCardRotation.y, config.ShowCardRotation.z);
            cardAgent.transform.localScale = config.ShowCardScale;
        }
    }

    /// <summary>
    /// Hiding plays no animation. It only stops tweens and restores the start pose, while
    /// ToggleCurrentCard has already deactivated the copy.
    /// </summary>
    public void PlayHideAction() {
        ResetAniState();
    }
    /// <summary>
    /// 显示 当前牌详细描述
    /// </summary>
    public void ShowCurrentCardDetails(HandCardAgent currentCard) {
        //显示卡片的内容
        if (null != cardAgent && null!=currentCard) {
            // Nothing is copied unless both the preview and the source card exist. Frame colors
            // are passed as separate r, g and b values read from the source.
            cardAgent.TitleText = currentCard.TitleText;
            cardAgent.DescriptionText = currentCard.DescriptionText;
            cardAgent.costTextImage = currentCard.costTextImage;
            cardAgent.CanUse = currentCard.CanUse;
            cardAgent.ShowCost = currentCard.ShowCost;
            cardAgent.SetCardTypeImageBySprite(currentCard.CardTypeImage);
            cardAgent.SetCardImageBySprite(currentCard.CardImage);
            cardAgent.SetOutFrameColor(currentCard.GetOutColor().r, currentCard.GetOutColor().g, currentCard.GetOutColor().b);
            cardAgent.SetInFrameColor(currentCard.GetInColor().r, currentCard.GetInColor().g, currentCard.GetInColor().b);
        }
    }
}
