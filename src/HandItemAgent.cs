/*
 * Item form of HandAgentBase that adds a selection type and a way to place the item under the
 * pointer. StartPointDown reads the mouse or single-touch position and converts it to a world
 * point at the depth of the hand item root in the card camera. It then moves the item there and
 * activates it. The animation hooks are empty, so the only visual response to targeting is the
 * inherited scaling.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;
using DG.Tweening;
using Assets.Script.CardInteraction.DragBase;

public class HandItemAgent:Assets.Script.CardInteraction.DragBase.HandAgentBase
{
    private int selectType=0;
    public int SelectType
    {
        get
        {
            return selectType;
        }
        set
        {
            selectType = value;
        }
    }

    public void PlayDragItemAnima()
    {
    }
    /// <summary>
    /// 驱使物品恢复原位的动画
    /// </summary>
    public void PlayRangeCardAnima()
    {
    }
    public override void PlayEnterSelectTarget()
    {
    }

    public void PlayLeaveSelectTarget()
    {
    }

    public override void UpdateSelectTarget()
    {
        base.UpdateSelectTarget();
    }

    public void StartPointDown()
    {
        Vector3 position = new Vector3();
        if (Input.GetMouseButton(0))
        {
            position = Input.mousePosition;
        }
        // A single touch overrides the mouse position when both are present; with neither, the
        // screen origin is used.
        if (Input.touchCount == 1)
        {
            position = Input.GetTouch(0).position;
        }
        Camera targetCamera = GameManager.Ins.CardCamera.GetComponent<Camera>();
        if (null != targetCamera)
        {
            GameObject handItemRoot = GameObject.Find("_ROOT/CARD_GROUP_ROOT/_HAND_ITEM_ROOT");//item管理中心
            // Depth of 3 units in front of the camera when the root is not found; otherwise the
            // depth is the root's z distance from the camera, so the converted point lies on the
            // root's plane.
            float distancez = 3f;
            if (null != handItemRoot)
            {
                distancez = handItemRoot.transform.position.z - targetCamera.transform.position.z;
            }
            Vector3 worldPosition = targetCamera.ScreenToWorldPoint(position + new Vector3(0, 0, distancez));
            transform.position = worldPosition;
            gameObject.SetActive(true);
        }
    }
}
