/*
 * Drives one selectable battle target. It keeps an arranged position and sorting order assigned by
 * its manager, tweens its transform toward that slot, and switches its sprite, title and selection
 * effect. All position moves share one Tweener field, so each new move kills a still-playing one
 * before starting. The select mode decides visibility: mode 2 keeps the target clear and inactive
 * until it is selected, while any other value shows it directly. InitTarget adds the effect child
 * and applies the initial hide state, so it belongs right after creation.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

public class CardTargetAgent : MonoBehaviour {
    public string LogicId;//目标对象对应的 战斗数据 里的  ID
    [SerializeField]
    SpriteRenderer targetImage;
    [SerializeField]
    GameObject titleGroup;
    [SerializeField]
    GameObject SpecialAniRoot;
    [SerializeField]
    TextMeshPro titleText;
    private Tweener positionTweener;
    private int selectMode = 1;
    /// <summary>
    /// This setter is write-only. The stored value takes effect only when
    /// RestoreArranagedSortingOrder is called.
    /// </summary>
    public int ArranagedSortingOrder
    {
        set
        {
            arranagedSortingOrder = value;
        }
    }
    #region 设置UI显示
    private int arranagedSortingOrder;
    /// <summary>
    /// Overrides the SortingGroup order without touching the arranged value, so
    /// RestoreArranagedSortingOrder can undo it. Returns false when there is no SortingGroup.
    /// </summary>
    public bool SetTempSortingOrder(int tempSortingOrder)
    {
        SortingGroup sortingGroup = GetComponent<SortingGroup>();
        if (null != sortingGroup)
        {
            sortingGroup.sortingOrder = tempSortingOrder;
            return true;
        }
        return false;
    }
    public bool RestoreArranagedSortingOrder()
    {
        SortingGroup sortingGroup = GetComponent<SortingGroup>();
        if (null != sortingGroup)
        {
            sortingGroup.sortingOrder = arranagedSortingOrder;
            return true;
        }
        return false;
    }
    private Vector3 arranagedPosition = Vector3.zero;

    public Vector3 ArranagedPosition
    {
        get
        {
            return arranagedPosition;
        }
        set
        {
            arranagedPosition = value;
        }
    }
    /// <summary>
    /// When keepUncompletedTweenDuration is set and a move is still playing, the new move lasts at
    /// least as long as the old one had left. For example, a 0.3 s tween at 0.1 s has 0.2 s left,
    /// so a requested 0.1 s becomes 0.2 s. The old tween is killed either way, so two tweens never
    /// drive localPosition at once.
    /// </summary>
    public void TweenToArranagedPosition(float duration, bool keepUncompletedTweenDuration)
    {
        float adjustedDuration = duration;
        if (null != positionTweener && positionTweener.IsActive() && positionTweener.IsPlaying())
        {
            if (keepUncompletedTweenDuration)
            {
                float restDuration = (positionTweener.Duration(true) - positionTweener.fullPosition);
                adjustedDuration = Mathf.Max(restDuration, adjustedDuration);
            }
            positionTweener.Kill();
        }
        positionTweener = transform.DOLocalMove(arranagedPosition, adjustedDuration);


    }

    /// <summary>
    /// The destination is an offset from the arranged position, not from the current one, so
    /// repeated calls do not add up.
    /// </summary>
    public void TweenToPositionRelative(Vector3 deltaPosition, float duration)
    {
        if (null != positionTweener && positionTweener.IsActive() && positionTweener.IsPlaying())
        {
            positionTweener.Kill();
        }
        positionTweener = transform.DOLocalMove(arranagedPosition + deltaPosition, duration);
    }

    /// <summary>
    /// Returns true only when a playing tween was killed. A paused or finished tween is left alone
    /// and gives false.
    /// </summary>
    public bool KillPositionTween()
    {
        if (null != positionTweener && positionTweener.IsActive() && positionTweener.IsPlaying())
        {
            positionTweener.Kill();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Sets the position instantly but leaves any running position tween alive, and that tween
    /// keeps moving the transform afterwards.
    /// </summary>
    public void MoveToPositionRelative(Vector3 deltaPosition)
    {
        transform.localPosition = arranagedPosition + deltaPosition;
    }

    public Sprite TargetImage
    {
        get
        {
            if (null != targetImage)
            {
                return targetImage.sprite;
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps the current sprite when the path is null or empty, when no renderer is assigned, or
    /// when loading returns null.
    /// </summary>
    public void SetTargetImage(string spritePath)
    {
        if (!string.IsNullOrEmpty(spritePath) && null != targetImage)
        {
            Sprite sp = ResourceMgr.Load<Sprite>(spritePath);
            if (null != sp)
            {
                targetImage.sprite = sp;
            }
        }
    }

    /// <summary>
    /// Only mode 2 hides. Mode 1 and every other value, including 0 or negatives, show directly.
    /// </summary>
    public bool IsHideMode()
    {
        bool isHide = false;
        switch (selectMode)
        {
            case 1://直接显示
                isHide = false;
                break;
            case 2://选择后显示
                isHide = true;
                break;
            default://直接显示
                isHide = false;
                break;
        }
        return isHide;
    }

    /// <summary>
    /// Adds the selection effect under its root, then applies the unselected state. A mode-2 target
    /// therefore starts clear and inactive.
    /// </summary>
    public void InitTarget()
    {
        SetSelectTargetAnima();
        UpdateHideShow();
    }

    public void SetTargetImageBySprite(Sprite sprite)
    {
        if (null != sprite && null != targetImage)
        {
            targetImage.sprite = sprite;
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

    public int SelectMode
    {
        get
        {
            return selectMode;
        }
        set
        {
            selectMode = value;
        }
    }

    public Tweener PositionTweener
    {
        get
        {
            return positionTweener;
        }
        set
        {
            positionTweener = value;
        }
    }

    /// <summary>
    /// Reads false when no title group is assigned, and setting the property then does nothing.
    /// </summary>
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
    #endregion 设置UI显示

    #region 打击感
    public void SetSelectTargetAnimaShow(bool isShow)
    {
        if (null != SpecialAniRoot)
        {
            SpecialAniRoot.SetActive(isShow);
        }
    }
    /// <summary>
    /// Each call adds another instance of the effect prefab under SpecialAniRoot. InitTarget is the
    /// only caller here.
    /// </summary>
    public void SetSelectTargetAnima()
    {
        string path = "UIFX/UIFX_mubiao_xuanzhong_01";
        if (null != SpecialAniRoot)
        {
            GameObjectHelper.AddChildUGUIPrefab(SpecialAniRoot, path);
        }
    }
    #endregion



    /// <summary>
    /// In hide mode, unless selected, the sprite is made clear and the whole object is deactivated;
    /// otherwise it is white and active.
    /// </summary>
    void UpdateHideShow(bool isSelect = false)
    {
        // When targetImage is unassigned, nothing changes, including the active state.
        if (null != targetImage)
        {    //设置目标显示或隐藏
            if (IsHideMode() && !isSelect)
            { targetImage.color = Color.clear; } else { targetImage.color = Color.white; }
            gameObject.SetActive(!IsHideMode() || isSelect);
        }
    }

    /// <summary>
    /// The selection effect is toggled only outside hide mode; in hide mode, visibility comes from
    /// UpdateHideShow alone. The 0.1 s scale tween (1 when selected, 0.8 otherwise) is not stored,
    /// so the position-tween methods never kill it.
    /// </summary>
    public void SelectAction(bool isSelect)
    {
        if (!IsHideMode()) { SetSelectTargetAnimaShow(isSelect); }
        UpdateHideShow(isSelect);
        if (isSelect)
        {
            transform.DOScale(1f, 0.1f);
        }
        else
        {
            transform.DOScale(0.8f,0.1f);
        }
    }
}
