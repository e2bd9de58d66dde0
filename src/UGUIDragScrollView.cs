/*
 * Passes drag events from this object to the nearest ScrollRect above it, so a child that handles
 * drags itself still lets the list scroll.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UGUIDragScrollView : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    private ScrollRect scrollRect;
    private MaskableGraphic raycast;

    void FindScrollRect(GameObject go)
    {
        // The search stops at the root; if no ancestor has a ScrollRect, scrollRect stays null and
        // drags are dropped.
        if (null != go && null != go.transform.parent)
        {
            var parent = go.transform.parent.gameObject;
            // The search starts at the parent, so a ScrollRect on this object itself is never
            // used.
            scrollRect = parent.GetComponent<ScrollRect>();
            if (scrollRect)
            {
                return;
            }
            FindScrollRect(parent);
        }
    }

    void Start()
    {
        FindScrollRect(gameObject);
        raycast = gameObject.GetComponent<MaskableGraphic>();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        if (scrollRect)
        {
            scrollRect.OnBeginDrag(eventData);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (scrollRect)
        {
            scrollRect.OnDrag(eventData);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (scrollRect)
        {
            scrollRect.OnEndDrag(eventData);
        }
    }
}
