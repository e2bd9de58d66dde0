/*
 * Keeps a secondary camera's rotation in step with CameraControl's main camera.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class ClearCameraControl : MonoBehaviour
{
    private static ClearCameraControl               ins = null;
    public static ClearCameraControl                Ins { get { return ins; } }

    private Camera									clearCamera = null;
	public Camera                                   ClearCamera
    {
        get
        {
            return clearCamera;
        }
    }

    private Transform                               clearCameraTrans = null;

    private void Awake()
    {
		clearCamera = GetComponent<Camera>();
		if (null != clearCamera)
        {
            clearCameraTrans = clearCamera.transform;
		}

		// Unlike the other singletons, the first instance is kept and later ones only log.
		if(ins != null)
		{
		    UnityEngine.Debug.LogError("ClearCameraControl Existed!!");
		}
		else
		{
		    ins = this;
		}
    }

    /// <summary>
    /// Runs in LateUpdate, so it copies the rotation after any Update-time moves of the main
    /// camera. The main camera's world rotation is written as localRotation, so the two match only
    /// while this camera's parent is unrotated. CameraControl.Ins must exist.
    /// </summary>
    private void LateUpdate()
    {
        if( CameraControl.Ins.mainCamera != null &&
            clearCameraTrans != null)
        {
            clearCameraTrans.localRotation = CameraControl.Ins.mainCamera.transform.rotation;
        }    
    }
}
