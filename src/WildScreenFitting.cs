/*
 * Holds fitting data and marker components for wide screens, and spreads two side objects apart
 * horizontally by a given offset.
 */
using UnityEngine;
using UnityEngine.UI;

public class UGUIScteenFitScrollView : MonoBehaviour
{
    public float offsetTop;
    public float offsetDown;
}

[RequireComponent(typeof(Canvas))]
public class WildScreenFittingUnMatchAnimationMark : MonoBehaviour
{

}


public class WildScreenFullUIFitting : MonoBehaviour
{
    public GameObject leftSide;
    public GameObject rightSide;

    void Awake()
    {
        if (null == leftSide || null == rightSide)
        {
            Log.Error("WildScreenFullUIFitting prefab leftSide and rightSide can not be null");
        }
    }

    public void Homing(float offsetDis)
    {
        // Zero or negative offsets leave both sides where they are.
        if (offsetDis <= 0)
        {
            return;
        }
        // Subtracts 2 before placing the sides; for example, an offset of 10 puts leftSide at
        // local x -8 and rightSide at local x 8.
        offsetDis -= 2.0f;
        if (null != leftSide)
        {
            leftSide.transform.localPosition = new Vector3(-offsetDis, 0, 0);
        }
        if (null != rightSide)
        {
            rightSide.transform.localPosition = new Vector3(offsetDis, 0, 0);
        }
    }
}
