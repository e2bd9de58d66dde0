/*
 * Listens to EasyTouch swipe events and reacts only to swipes whose picked object is this
 * GameObject. During a swipe it logs the finger's delta.
 */
using UnityEngine;
using HedgehogTeam.EasyTouch;

public class ChangeActorEvent : MonoBehaviour
{
	// Use this for initialization
	void Start ()
	{
	    // 订阅各触摸事件
        EasyTouch.On_SwipeStart += On_SwipeStart;
        EasyTouch.On_Swipe += On_Swipe;
        EasyTouch.On_SwipeEnd += On_SwipeEnd;
	}

    /// <summary>
    /// Unsubscribing is required, because the static EasyTouch events would otherwise keep calling
    /// handlers on a destroyed component.
    /// </summary>
    void OnDestroy()
    {
        EasyTouch.On_SwipeStart -= On_SwipeStart;
        EasyTouch.On_Swipe -= On_Swipe;
        EasyTouch.On_SwipeEnd -= On_SwipeEnd;
    }

    private void On_SwipeStart(Gesture gesture)
    {
        if (gesture.GetCurrentPickedObject() == gameObject)
        {

        }
    }

    private void On_Swipe(Gesture gesture)
    {
        if (gesture.GetCurrentPickedObject() == gameObject)
        {
            Debug.Log(gesture.deltaPosition);
        }
    }

    private void On_SwipeEnd(Gesture gesture)
    {
        if (gesture.GetCurrentPickedObject() == gameObject)
        {

        }
    }
}
