/*
 * Scales a target to clickScale while pressed and to upScale on release. Both pointer events are
 * also passed on to a Button on this object, so its pressed state and click handling still run
 * alongside the scale change.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UGUIButtonAnim : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private Button button;

    public GameObject targetObj;
    public float clickScale = 1.1f;
    public float upScale = 1f;

    void Start()
    {
        FindUIButton(gameObject);
    }

    void FindUIButton(GameObject obj)
    {
        if (obj)
        {
            button = obj.transform.GetComponent<Button>();
        }
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        // With no target set, the first press adopts this object, so later releases scale it back
        // too.
        if (!targetObj)
        {
            targetObj = this.gameObject;
        }
        // The two-argument Vector3 sets z scale to 0.
        targetObj.transform.localScale = new Vector3(clickScale, clickScale);
        if (button)
        {
            button.OnPointerDown(eventData);
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        // A release without a target, because none was set and there was no press yet, does
        // nothing here.
        if (targetObj)
        {
            targetObj.transform.localScale = new Vector3(upScale, upScale);
        }
        if (button)
        {
            button.OnPointerUp(eventData);
        }
    }

    public void SetUIButtonAnimTarget(GameObject obj, float pressScale, float releaseScale)
    {
        // A null obj leaves the target and both scales unchanged.
        if(obj)
        {
            targetObj = obj;
            clickScale = pressScale;
            upScale = releaseScale;
        }
    }
}
