/*
 * Holds the timing values of a tutorial finger and builds error text when the object under it
 * isn't one TutorialManager expects.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class TutorialFinger : MonoBehaviour
{
    float initInterval;
    public float interval = 1.0f;
    void Start()
    {
        initInterval = 0.5f;
    }

    void Update()
    {
    }

    /// <summary>
    /// Example: map keys btnA and btnB with hit object bg give "...targetObject [ btnA btnB ] but :
    /// bg"; a null hit shows " empty ".
    /// </summary>
    string GetErrorStr(GameObject hitTarget, bool isLayerChange)
    {
        string pName = " empty ";
        if (null != hitTarget)
        {
            pName = hitTarget.name;
        }
        string errorStr = string.Empty;
        if (isLayerChange)
        {
            errorStr = "tutorilaPanel is in hidden layer , tutorial return!!!!";
        }
        else
        {
            errorStr = "under the TutorialFinger point position is not the targetObject [ ";
            foreach (string name in TutorialManager.Ins.AssignObjNameMap.Keys)
            {
                errorStr = errorStr + name + " ";
            }
            errorStr = errorStr + "] but : " + pName;
        }
        return errorStr;
    }
}
