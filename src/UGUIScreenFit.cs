/*
 * Shifts UI elements to fit the screen, once per component. ScreenFit moves each top-list object
 * by down_move_distance and each bottom-list object by up_move_distance. Objects that carry
 * UGUIScteenFitScrollView have the matching edge of their RectTransform inset instead of being
 * moved, so the scroll area shrinks rather than slides.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

//这是一个插入组件
//为UGUI所有UI控件 进行下方移动处理
[ExecuteInEditMode]
public class UGUIScreenFit : MonoBehaviour
{
    /// <summary>
    /// Set after the first ScreenFit, so later calls are ignored even when they pass different
    /// distances.
    /// </summary>
    private bool isExecute = false;
    private float UpMoveDistance = 0.0f;
    private float DownMoveDistance = 0.0f;
    public GameObject[] ScreenFitTopList = null;
    public GameObject[] ScreenFitBottomList = null;

    // Use this for initialization
    void Start()
    {
    }

    public void ScreenFit(float up_move_Distance, float down_move_distance)
    {
        if (!isExecute)
        {
            UpMoveDistance = up_move_Distance;
            DownMoveDistance = down_move_distance;
            if (ScreenFitTopList != null)
            {
                foreach (GameObject go in ScreenFitTopList)
                {
                    SetShifting(go, DownMoveDistance, true);
                }
            }

            if (ScreenFitBottomList != null)
            {
                foreach (GameObject go in ScreenFitBottomList)
                {
                    SetShifting(go, UpMoveDistance, false);
                }
            }
            isExecute = true;
        }
    }

    private void SetShifting(GameObject obj, float value, bool isTop)
    {
        if (null != obj)
        {
            //对滚动列表处理
            if (CheckScrrolViewOffset(obj, value, isTop))
            {
                return;
            }

            Transform _trans = obj.GetComponent<Transform>();
            if (null != _trans)
            {
                // The value is added to the local y as given, so its sign decides the direction of
                // the move.
                _trans.localPosition = new Vector3(_trans.localPosition.x,
                    _trans.localPosition.y + value, _trans.localPosition.z);
            }
        }
    }

    private bool CheckScrrolViewOffset(GameObject obj, float value, bool isTop)
    {
        if (null != obj)
        {
            // The component is taken from obj itself, so the RectTransform below is obj's own.
            UGUIScteenFitScrollView _scroll = obj.GetComponent<UGUIScteenFitScrollView>();
            if (null != _scroll)
            {
                RectTransform _rectTrans = _scroll.GetComponent<RectTransform>();
                if (null != _rectTrans)
                {
                    if (isTop)
                    {
                        // Only the size of the value counts: for example, value -60 with offsetTop
                        // 10 sets offsetMax.y to -70, which puts the top edge 70 below its anchor.
                        float offsetMax = Math.Abs(value) + _scroll.offsetTop;
                        _rectTrans.offsetMax = new Vector2(_rectTrans.offsetMax.x, -offsetMax);
                    }
                    else
                    {
                        // For example, value 40 with offsetDown 5 sets offsetMin.y to 45, which
                        // raises the bottom edge by 45.
                        float offsetMin = Math.Abs(value) + _scroll.offsetDown;
                        _rectTrans.offsetMin = new Vector2(_rectTrans.offsetMin.x, offsetMin);
                    }
                    return true;
                }
            }
        }
        
        // False makes SetShifting fall back to moving the whole Transform.
        return false;
    }
}
