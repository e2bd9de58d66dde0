/*
 * Copies the chosen Euler axes of a camera's rotation onto this object, each with its own offset,
 * whenever Sync is called; axes that are not locked keep their values, and by default only Y
 * follows. GetLightRotation reports the world rotation of the first child and caches that child.
 */
using UnityEngine;
public class CameraRotationLocker : MonoBehaviour
{
	public bool lockX;
	public bool lockY = true;
	public bool lockZ;
	public Vector3 cameraRotationDelta;
	public Camera specialTargetCamera;
	private Transform lightNode;
	public void Sync()
	{
		// Falls back to Camera.main; with no camera at all, Sync leaves the rotation unchanged.
		Camera camera = (null != this.specialTargetCamera) ? this.specialTargetCamera : Camera.main;
		if (null == camera)
		{
			return;
		}
		Vector3 cameraAngles = camera.transform.rotation.eulerAngles;
		Vector3 ownAngles = base.transform.rotation.eulerAngles;
		if (this.lockX)
		{
			ownAngles.x = cameraAngles.x + this.cameraRotationDelta.x;
		}
		if (this.lockY)
		{
			ownAngles.y = cameraAngles.y + this.cameraRotationDelta.y;
		}
		if (this.lockZ)
		{
			ownAngles.z = cameraAngles.z + this.cameraRotationDelta.z;
		}
		base.transform.rotation = Quaternion.Euler(ownAngles);
	}
	public Quaternion GetLightRotation()
	{
		if (null == this.lightNode && base.transform.childCount > 0)
		{
			this.lightNode = base.transform.GetChild(0);
		}
		if (null != this.lightNode)
		{
			return this.lightNode.rotation;
		}
		// default(Quaternion) is all zeros, not the identity rotation.
		return default(Quaternion);
	}
}
