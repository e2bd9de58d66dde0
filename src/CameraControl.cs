using UnityEngine;

public sealed class CameraControl : MonoBehaviourX
{
	/// <summary>
	/// Has no public setter and is assigned nowhere in this class, so Ins stays null unless it is
	/// set elsewhere.
	/// </summary>
	public static readonly float			CAST_DISTANCE = 100f;

	private static CameraControl			ins = null;
	public static CameraControl				Ins{ get { return ins; } }

	public Camera							mainCamera;
	private Transform						m_CameraTransform = null;
	private Plane[]							planes;

	private void OnDestroy()
	{
		DestroyScope();
		ins = null;
	}
}
