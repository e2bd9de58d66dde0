/*
 * Rebuilds the attached camera's projection matrix from a stored standard matrix, so the image
 * fits the current screen aspect and any part of the camera rect that lies off screen. Start
 * fetches the camera, forces the mode to MODE_AUTO_KEEP_WIDTH whatever value was serialized, and
 * applies the matrix once. LateUpdate then reapplies it every frame, in edit mode as well, without
 * checking the mode.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Camera))]
public class ScreenCameraRectKeeper : MonoBehaviour
{
    public enum ScreenCameraRectOperationMode
    {
        MODE_READ_FROM_CAMERA = 0,
        MODE_FREE_SET = 1,
        MODE_AUTO_KEEP_WIDTH = 2,
    };

    public ScreenCameraRectKeeper.ScreenCameraRectOperationMode operationMode;
    public Matrix4x4 standardProjectionMatrix;
    public float standardAspect;
    public Rect standardNormalizedRect;

    private Camera targetCamera;

    void Start()
    {
        targetCamera = this.GetComponent<Camera>();
        this.operationMode = ScreenCameraRectKeeper.ScreenCameraRectOperationMode.MODE_AUTO_KEEP_WIDTH;

        if( this.operationMode == ScreenCameraRectKeeper.ScreenCameraRectOperationMode.MODE_AUTO_KEEP_WIDTH )
        {
            this.keepNormalizedWidth();
        }
    }

    private void keepNormalizedWidth()
    {
        // Leaves the current projection untouched when the standard aspect is unset or above 4.
        if (this.standardAspect < float.Epsilon || this.standardAspect > 4.0f)
        {
            return;
        }

        Rect pixelRectData = targetCamera.pixelRect;
        // Skips a camera whose pixel rect has no area.
        if (pixelRectData.width * pixelRectData.height < 1.0f)
        {
            return;
        }

        // 准备开始修改矩阵
        Matrix4x4 newProjectionMatrix = this.standardProjectionMatrix;

        // 真实宽高比
        float realAspect = (float)Screen.width / (float)Screen.height;
        // 透视矩阵的X缩放维持不变，而Y会跟随宽高比变化
        float yScale = realAspect / this.standardAspect;
        // Uses the full screen, not the camera rect. For a standard of 16:9 on a 4:3 screen,
        // yScale is 0.75: [1,1] shrinks, so more is seen vertically, while [0,0] stays the same.
        newProjectionMatrix[1, 1] *= yScale;

        // 处理特殊情况，如果渲染矩形超出了主屏幕范围，则先把超出范围做平移处理
        Rect nRect = targetCamera.rect;
        // For a rect that starts off the left edge, only the visible part is rendered into: with x
        // = -0.2 and width 1.2, deltaX is 0.2 and reduceWidth is 1.0, so [0,2] rises by 0.2 and
        // [0,0] is scaled by the standard width divided by 1.0.
        if (nRect.x < 0.0f)
        {
            float deltaX = -nRect.x;
            float reduceWidth = nRect.width - deltaX;
            newProjectionMatrix[0, 2] += (deltaX/reduceWidth);
            float widthScale = this.standardNormalizedRect.width / reduceWidth;
            // 缩小X轴缩放量
            newProjectionMatrix[0, 0] *= widthScale;
        }
        else if (nRect.xMax > 1.0f)
        {
            float deltaX = nRect.xMax - 1.0f;
            // The visible width runs from x to the right screen edge.
            float reduceWidth = 1.0f - nRect.x;
            newProjectionMatrix[0, 2] -= (deltaX / reduceWidth);
            float widthScale = this.standardNormalizedRect.width / reduceWidth;
            // 缩小X轴缩放量
            newProjectionMatrix[0, 0] *= widthScale;
        }

        // 处理特殊情况，如果渲染矩形超出了主屏幕范围，则先把超出范围做平移处理
        if (nRect.y < 0.0f)
        {
            float deltaY = -nRect.y;
            float reduceHeight = nRect.height - deltaY;
            newProjectionMatrix[1, 2] += (deltaY / reduceHeight);
            float heightScale = this.standardNormalizedRect.height / reduceHeight;
            // 缩小Y轴缩放量
            newProjectionMatrix[1, 1] *= heightScale;
        }
        else if (nRect.yMax > 1.0f)
        {
            float deltaY = nRect.yMax - 1.0f;
            // Same as the horizontal case, using the bottom and top screen edges.
            float reduceHeight = 1.0f - nRect.y;
            newProjectionMatrix[1, 2] -= (deltaY / reduceHeight);
            float heightScale = this.standardNormalizedRect.height / reduceHeight;
            // 缩小Y轴缩放量
            newProjectionMatrix[1, 1] *= heightScale;
        }

        // Once projectionMatrix is assigned, Unity stops deriving the projection from the camera's
        // own field of view and aspect, so this assignment is what keeps the change in effect.
        targetCamera.projectionMatrix = newProjectionMatrix;
    }

    void LateUpdate()
    {
        if (null != targetCamera)
        {
            this.keepNormalizedWidth();
        }
    }
}
