/*
 * Sets the orthographic size once at start so the visible width is at least 1080 design pixels at
 * 100 per unit, and keeps 9.6 on wider screens.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraFit : MonoBehaviour
{
    private const float DESIGN_WIDTH = 1080f;         //设计宽度  
    private const float DESIGN_HEIGHT = 1920f;        //设计高度  

    private const float PIXEL_PER_UNITE = 100f;

    // Use this for initialization
    void Start()
    {
        Camera camera = GetComponent<Camera>();
        float size = 9.6f;
        float width = Screen.width;
        float height = Screen.height;
        float ratio = width / height;
        // This is the visible width in design pixels at size 9.6: for example, 1080x2340 gives
        // ratio 0.4615 and 886, which is under 1080, so the size becomes 1080/(200*0.4615) = 11.7.
        float showSize = size * 2 * ratio * PIXEL_PER_UNITE;
        if (showSize < DESIGN_WIDTH)
        {
            camera.orthographicSize = DESIGN_WIDTH / (2 * PIXEL_PER_UNITE * ratio);
        }
        else
        {
            camera.orthographicSize = size;
        }
    }
}
