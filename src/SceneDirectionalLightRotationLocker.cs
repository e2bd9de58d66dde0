/*
 * Each frame, copies a light rotation from a CameraRotationLocker under the same parent onto this
 * object's transform.
 */
using UnityEngine;

/// <summary>
/// 控制场景摄像机的方向光
/// </summary>
public class SceneDirectionalLightRotationLocker : MonoBehaviour
{
    private CameraRotationLocker targetLocker;

    private Quaternion currentRotation = Quaternion.identity;

    private void Update()
    {
        if (null == transform.parent)
        {
            return;
        }

        // Searches the parent and its active children every frame until it finds a locker with no
        // specialTargetCamera; the first match is kept.
        if (null == targetLocker)
        {
            CameraRotationLocker[] lockers = transform.parent.GetComponentsInChildren<CameraRotationLocker>();
            foreach (var item in lockers)
            {
                if (item.specialTargetCamera == null)
                {
                    targetLocker = item;
                    break;
                }
            }
        }

        if (null != targetLocker)
        {
            Quaternion newRotation = targetLocker.GetLightRotation();
            // Quaternion.Equals compares components exactly, so any change at all is applied.
            if (!newRotation.Equals(currentRotation))
            {
                transform.rotation = newRotation;
                currentRotation = newRotation;
            }
        }
    }
}
