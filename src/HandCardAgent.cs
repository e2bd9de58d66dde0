/*
 * Presents one card in the hand: card art, type and cost sprites, frame colours, title and
 * description text, and child objects for the usable, target-selection and special-effect
 * animations. Every accessor checks its serialized reference first. An unassigned reference turns
 * setters into no-ops and makes getters return a default (white, null, empty string or false).
 * HandCardsManager attaches a CardShowData and, through DestoryCardShowManager, a destroy action,
 * and PlayDestoryAction hands both to that action. The CardShowData also decides how the card
 * enters the hand: a special card starts at its own world point and uses a fixed tween time once.
 */
using System.Collections;
using Assets.Script.CardInteraction.DragBase;
using DG.Tweening;
using TMPro;
using UnityEngine;

public class HandCardAgent : HandAgentBase
{
    /// <summary>
    /// Changed only through the CanUse setter, which also recolours the cost sprite.
    /// </summary>
    private bool canUse;

    [SerializeField]
    private SpriteRenderer cardImage;

    [SerializeField]
    private SpriteRenderer outFrame;

    [SerializeField]
    private GameObject CostObject;

    [SerializeField]
    private SpriteRenderer inFrame;

    [SerializeField]
    private GameObject titleGroup;

    [SerializeField]
    private TextMeshPro titleText;

    [SerializeField]
    private SpriteRenderer typeImage;

    [SerializeField]
    private GameObject descriptionGroup;

    [SerializeField]
    private TextMeshPro descriptionText;

    [SerializeField]
    private SpriteRenderer costText;

    [SerializeField]
    public GameObject SpecialAniRoot;

    [SerializeField]
    private GameObject SelectTargetAnima;

    [SerializeField]
    private GameObject CanUseAnima;

    public void SetOutFrameColor(float r, float g, float b)
    {
        if (null != outFrame)
        {
            outFrame.color = new Color(r, g, b);
        }
    }

    /// <summary>
    /// The coroutine belongs to this component, so Unity stops it when this card's object is
    /// deactivated or destroyed.
    /// </summary>
    public void PlayStartCoroutine(IEnumerator routine)
    {
        this.StartCoroutine(routine);
    }

    public void SetInFrameColor(float r, float g, float b)
    {
        if (null != inFrame)
        {
            inFrame.color = new Color(r, g, b);
        }
    }

    public Color GetOutColor()
    {
        if (null != outFrame)
        {
            return outFrame.color;
        }

        return Color.white;
    }

    public Color GetInColor()
    {
        if (null != inFrame)
        {
            return inFrame.color;
        }

        return Color.white;
    }

    /// <summary>
    /// HandCardsManager sets this after it fires InterruptPickCard and clears it in SelectCard, so
    /// that event fires at most once per selection.
    /// </summary>
    private bool isInterruptTips;

    public bool IsInterruptTips
    {
        get
        {
            return isInterruptTips;
        }
        set
        {
            isInterruptTips = value;
        }
    }

    public Sprite CardImage
    {
        get
        {
            if (null != cardImage)
            {
                return cardImage.sprite;
            }

            return null;
        }
    }

    public Sprite CardTypeImage
    {
        get
        {
            if (null != typeImage)
            {
                return typeImage.sprite;
            }

            return null;
        }
    }

    public Sprite costTextImage
    {
        get
        {
            if (null != costText)
            {
                return costText.sprite;
            }

            return null;
        }
        // Null is ignored so an existing sprite is never cleared; like the getter, it does nothing
        // when costText is unassigned.
        set
        {
            if(null != value && null != costText)
                costText.sprite = value;
        }
    }
    

    /// <summary>
    /// Each AddDestoryAction replaces this rather than queueing, so only the last action set is
    /// played.
    /// </summary>
    private CardDecoratorAction cardDestoryAction;

    /// <summary>
    /// Replaces any earlier data, so a removal's new CardShowData also drops the spawn data, and
    /// isSpecialHandCard is false again.
    /// </summary>
    public void AddCardShowData(CardShowData data)
    {
        cardShowData = data;
    }

    public void AddDestoryAction(CardDecoratorAction destoryAction)
    {
        cardDestoryAction = destoryAction;
    }

    public void PlayDestoryAction()
    {
        if (cardDestoryAction != null)
        {
            cardDestoryAction.PlayCardAction(this, cardShowData);
        }
    }

    private bool showCost;
    private CardShowData cardShowData;

    /// <summary>
    /// A special card's first arrange runs in 0.5 s instead of duration, then the flag is cleared
    /// so later rearranges use the caller's time.
    /// </summary>
    public override void TweenToArranagedPosition(float duration, bool keepUncompletedTweenDuration)
    {
        float time = duration;
        if (cardShowData != null && cardShowData.isSpecialHandCard)
        {
            time = 0.5f;
            cardShowData.isSpecialHandCard = false;
        }

        base.TweenToArranagedPosition(time, keepUncompletedTweenDuration);
    }

    /// <summary>
    /// Must run before TweenToArranagedPosition, which clears the special flag. A special card
    /// ignores pos and is placed in world space at oringeVec; other cards use pos as a local
    /// position.
    /// </summary>
    public void SetInitPosition(Vector3 pos)
    {
        if (cardShowData != null && cardShowData.isSpecialHandCard)
        {
            this.transform.position = cardShowData.oringeVec;
            return;
        }

        this.transform.localPosition = pos;
    }

    /// <summary>
    /// A special card starts unrotated instead of using the deck's start rotation.
    /// </summary>
    public void SetInitRotation(Quaternion rotation)
    {
        if (cardShowData != null && cardShowData.isSpecialHandCard)
        {
            this.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            return;
        }

        this.transform.localRotation = rotation;
    }

    /// <summary>
    /// The flag is stored even when CostObject is unassigned, so the getter reports the last value
    /// requested.
    /// </summary>
    public bool ShowCost
    {
        get
        {
            return showCost;
        }
        set
        {
            if (null != CostObject)
            {
                CostObject.SetActive(value);
            }

            showCost = value;
        }
    }

    /// <summary>
    /// The cost sprite turns white when usable and red when not. False also hides CanUseAnima at
    /// once, while true leaves it to PlayCanUseAnima, which ArranageAllHandCards calls for every
    /// card.
    /// </summary>
    public bool CanUse
    {
        get
        {
            return canUse;
        }
        set
        {
            if (value)
            {
                if (null != costText)
                {
                    costText.color = Color.white;
                }
            }
            else
            {
                if (null != costText)
                {
                    costText.color = Color.red;
                }
                SetPlayerCanUseAnimaShow(value);
            }
            canUse = value;
        }
    }
    /// <summary>
    /// An empty path or missing renderer skips the load, and a failed load keeps the current
    /// sprite.
    /// </summary>
    public void SetCardTypeImage(string spritePath)
    {
        if (string.IsNullOrEmpty(spritePath))
        {
            return;
        }

        if (null == typeImage)
        {
            return;
        }

        Sprite tex = ResourceMgr.Load<Sprite>(spritePath);
        if (null != tex)
        {
            typeImage.sprite = tex;
        }
    }

    /// <summary>
    /// Same guards as SetCardTypeImage; unlike the costTextImage setter this loads the sprite from
    /// a resource path.
    /// </summary>
    public void SetCostTextImage(string spritePath)
    {
        if (string.IsNullOrEmpty(spritePath))
        {
            return;
        }

        if (null == costText)
        {
            return;
        }

        Sprite tex = ResourceMgr.Load<Sprite>(spritePath);
        if (null != tex)
        {
            costText.sprite = tex;
        }
    }

    public void SetCardTypeImageBySprite(Sprite sprite)
    {
        if (null == sprite)
        {
            return;
        }

        if (null == typeImage)
        {
            return;
        }

        typeImage.sprite = sprite;
    }

    /// <summary>
    /// Same guards as SetCardTypeImage, applied to the card art renderer.
    /// </summary>
    public void SetCardImage(string spritePath)
    {
        if (string.IsNullOrEmpty(spritePath))
        {
            return;
        }

        if (null == cardImage)
        {
            return;
        }

        Sprite tex = ResourceMgr.Load<Sprite>(spritePath);
        if (null != tex)
        {
            cardImage.sprite = tex;
        }
    }

    public void SetCardImageBySprite(Sprite sprite)
    {
        if (null == sprite)
        {
            return;
        }

        if (null == cardImage)
        {
            return;
        }

        cardImage.sprite = sprite;
    }

    public string DescriptionText
    {
        get
        {
            if (null != descriptionText)
            {
                return descriptionText.text;
            }

            return string.Empty;
        }
        set
        {
            if (null != descriptionText)
            {
                descriptionText.text = value;
            }
        }
    }

    public string TitleText
    {
        get
        {
            if (null != titleText)
            {
                return titleText.text;
            }

            return string.Empty;
        }
        set
        {
            if (null != titleText)
            {
                titleText.text = value;
            }
        }
    }

    public bool ShowTitle
    {
        get
        {
            if (null != titleGroup)
            {
                return titleGroup.activeSelf;
            }

            return false;
        }
        set
        {
            if (null != titleGroup)
            {
                titleGroup.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Syncs the usable animation with the current CanUse value.
    /// </summary>
    public void PlayCanUseAnima()
    {
        SetPlayerCanUseAnimaShow(CanUse);
    }

    public void PlayDragCardAnima()
    {
        SetSelectTargetAnimaShow(false);
    }

    /// <summary>
    /// Scales the card to 1.2 over 0.1 s with DOTween and refreshes the usable animation.
    /// HandCardsManager calls it when a card goes back to its slot.
    /// </summary>
    public void PlayRangeCardAnima()
    {
        this.transform.DOScale(1.2f, 0.1f);
        SetPlayerCanUseAnimaShow(CanUse);
    }

    /// <summary>
    /// Shows the target-selection animation; PlayDragCardAnima and PlayLeaveSelectTarget hide it
    /// again.
    /// </summary>
    public override void PlayEnterSelectTarget()
    {
        SetSelectTargetAnimaShow(true);
    }

    public void PlayLeaveSelectTarget()
    {
        SetSelectTargetAnimaShow(false);
    }

    public override void UpdateSelectTarget()
    {
        base.UpdateSelectTarget();
    }

    public void SetSelectTargetAnimaShow(bool isShow)
    {
        if (null != SelectTargetAnima)
        {
            SelectTargetAnima.SetActive(isShow);
        }
    }

    /// <summary>
    /// Clearing the root's children first leaves one effect prefab from this method at a time;
    /// StopSpecialEffect removes it.
    /// </summary>
    public void PlaySpecialEffect(string aniPath)
    {
        if (null != SpecialAniRoot)
        {
            GameObjectHelper.DestroyAllChildGameObject(SpecialAniRoot);
            GameObjectHelper.AddChildUGUIPrefab(SpecialAniRoot, aniPath);
        }
    }

    public void StopSpecialEffect()
    {
        if(null != SpecialAniRoot)
        {
            GameObjectHelper.DestroyAllChildGameObject(SpecialAniRoot);
        }
    }


    public void SetPlayerCanUseAnimaShow(bool isShow)
    {
        if (null != CanUseAnima)
        {
            CanUseAnima.SetActive(isShow);
        }
    }

    public bool ShowDescription
    {
        get
        {
            if (null != descriptionGroup)
            {
                return descriptionGroup.activeSelf;
            }

            return false;
        }
        set
        {
            if (null != descriptionGroup)
            {
                descriptionGroup.SetActive(value);
            }
        }
    }
}
