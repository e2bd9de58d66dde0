/*
 * Logs which mouse button clicked this object, for the left and right buttons only; a middle click
 * produces no output.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class UGUIEventLuaDelegate : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData pointerEventData) {
        if (pointerEventData.button == PointerEventData.InputButton.Right)
        {
            Debug.Log(name + " Game Object Right Clicked!");
        }

        if (pointerEventData.button == PointerEventData.InputButton.Left)
        {
            Debug.Log(name + " Game Object Left Clicked!");
        }
    }
}
