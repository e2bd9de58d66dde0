/*
 * Holds inspector-tunable timing, position, rotation and scale values for dealing cards and for
 * the previewed current card. The class has no logic; other components read these fields, such as
 * the current-card preview through HandCardsManager.
 */
using UnityEngine;

public class BattleCardConfig : MonoBehaviour {
    //发牌初始位置
    [Tooltip("发牌初始位置")]
    public Vector3 PositionByStart = new Vector3(-4.5f, -2f, -4f);
    //发牌位置变动时长
    [Tooltip("发牌位置变动时间")]
    public float DrawCardPositionChangeTime = 0.2f;
    //卡牌移动结束后的纵坐标偏移
    [Tooltip("卡牌移动结束纵坐标偏移值")]
    public float DrawCardEndMoveOffsetY = 0.1f;

    //初始化旋转值
    [Tooltip("初始旋转值")]
    public Vector3 RotationByStart = new Vector3(0.0f, 0.0f, 0.0f);
    //卡牌归位动画时长
    [Tooltip("卡牌归位时间")]
    public float RangeCardTime = 0.5f;
    //卡牌发牌结束后，其他卡牌针对卡牌手牌区卡牌位置变化动画的时长
    [Tooltip("卡牌发牌结束其他卡牌的重排时间")]
    public float RangeOtherCardTime = 0.3f;

    #region 当前卡牌

    /// <summary>
    /// The ShowCard start values are what the preview snaps to before each show tween. The
    /// ShowCardFinal values are the tween targets over ShowCardMoveTime. With the defaults, start
    /// and final values are equal, so the tween shows no visible change until they are edited.
    /// </summary>
    [Tooltip("展示卡牌的初始位置")]
    public Vector3 ShowCardPosition = new Vector3(0.0f, 0.0f, 0.0f);
    [Tooltip("展示卡牌的初始Scal")]
    public Vector3 ShowCardScale = new Vector3(0.72f, 0.72f, 1f);
    [Tooltip("展示卡牌的初始旋转值")]
    public Vector3 ShowCardRotation = new Vector3(0.0f, 0.0f, 0.0f);

    [Tooltip("展示卡牌的最终位置")]
    public Vector3 ShowCardFinalPosition = new Vector3(0.0f, 0.0f, 0.0f);
    [Tooltip("展示卡牌的最终Scal")]
    public Vector3 ShowCardFinalScale = new Vector3(0.72f, 0.72f, 1f);
    [Tooltip("展示卡牌的最终旋转值")]
    public Vector3 ShowCardFinalRotation = new Vector3(0.0f, 0.0f, 0.0f);
    [Tooltip("展示卡牌的动画时间")] 
    public float ShowCardMoveTime = 0.2f;
    #endregion
}
