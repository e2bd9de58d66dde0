/*
 * A Physics2DRaycaster that, after the base raycast, gives each hit the sorting layer and order of
 * the nearest SortingGroup on its object or that object's parents, so event ordering follows the
 * group's values. A copy of the adjusted hits is kept in CurrentResultAppendList and cleared in
 * each LateUpdate.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.EventSystems;

[AddComponentMenu("Event/Sorting Group 2D Raycaster")]
public class SortingGroup2DRaycaster : Physics2DRaycaster
{
    private List<RaycastResult> currentResultAppendList = new List<RaycastResult>();
    public List<RaycastResult> CurrentResultAppendList
    {
        get
        {
            return currentResultAppendList;
        }
    }

    public
    override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        base.Raycast(eventData, resultAppendList);
        currentResultAppendList.Clear();

        if (null != resultAppendList && resultAppendList.Count > 0)
        {
            // Walks the whole list passed in, including any entries that were added before
            // base.Raycast ran.
            for (int i = 0; i < resultAppendList.Count; ++i)
            {
                var result = resultAppendList[i];
                var sortingGroup = result.gameObject.GetComponentInParent<SortingGroup>();
                if (null != sortingGroup)
                {
                    result.sortingLayer = sortingGroup.sortingLayerID;
                    result.sortingOrder = sortingGroup.sortingOrder;
                }
                // RaycastResult is a struct, so the changed copy must be written back into the
                // list.
                resultAppendList[i] = result;
                currentResultAppendList.Add(result);
            }
        }
    }

    void LateUpdate()
    {
        currentResultAppendList.Clear();
    }
}
