using UnityEngine;

/// <summary>
/// 地图帮助类
/// 依赖于left right top bottom的坐标系统
/// </summary>
public static class MapHelper
{
    /// <summary>
    /// 通过鼠标点击获取点击屏幕坐标
    /// </summary>
    /// <param name="camera"></param>
    /// <param name="mousePos"></param>
    /// <param name="input"></param>
    /// <param name="output"></param>
    /// <returns></returns>
    public static bool PickMousePosition(Camera camera,Vector3 mousePos, Vector3 input, ref Vector3 output)
    {
        // Intersects the pick ray with a horizontal plane at the height of input, not with scene
        // colliders.
        Ray cameraRay = camera.ScreenPointToRay(mousePos);
        Plane groundPlane =new Plane();
        groundPlane.SetNormalAndPosition(Vector3.up,input);
        float distance = 0;
        // Returns false and leaves output as it was when the ray runs parallel to the plane or
        // away from it.
        if (groundPlane.Raycast(cameraRay, out distance))
        {
            output = cameraRay.GetPoint(distance);
            return true;
        }

        return false;
    }
}
