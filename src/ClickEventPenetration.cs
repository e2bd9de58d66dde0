/*
 * Forwards pointer, drag and scroll events that reach this UI object on to the other objects under
 * the pointer, so objects beneath it react as well. Each handler passes its matching ExecuteEvents
 * callback to PassEvent. PassEvent raycasts at the event's position and runs the callback on each
 * hit that is neither this object nor another object carrying this component.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class ClickEventPenetration : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler, IInitializePotentialDragHandler
{
    public void OnPointerDown(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.pointerDownHandler);
    }
    public void OnPointerUp(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.pointerUpHandler);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.pointerClickHandler);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.beginDragHandler);
    }

    public void OnDrag(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.dragHandler);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.endDragHandler);
    }

    public void OnScroll(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.scrollHandler);
    }

    public void OnInitializePotentialDrag(PointerEventData eventData)
    {
        PassEvent(eventData, ExecuteEvents.initializePotentialDrag);
    }

    public void PassEvent<T>(PointerEventData data, ExecuteEvents.EventFunction<T> function)
    where T : IEventSystemHandler
    {
        List<RaycastResult> results = new List<RaycastResult>();
        // RaycastAll fills results with every hit at data's position, from all raycasters known to
        // the current EventSystem.
        EventSystem.current.RaycastAll(data, results);
        GameObject current = gameObject;
        for (int i = 0; i < results.Count; i++)
        {
            ClickEventPenetration ep = results[i].gameObject.GetComponent<ClickEventPenetration>();
            // Hits that carry this component are skipped because they would forward the event
            // again and bounce it back and forth. For example, with hits [self, panel, button],
            // only panel and button get the event.
            if (current != results[i].gameObject && null == ep)
            {
                ExecuteEvents.Execute(results[i].gameObject, data, function);
            }
        }
    }
}
