using UnityEngine;

public sealed class CameraControl : MonoBehaviourX
{
	public static readonly float			CAST_DISTANCE = 100f;

	/// <summary>
	/// Set in Awake; a later instance only logs and takes over, as the other managers do.
	/// </summary>
	private static CameraControl			ins = null;
	public static CameraControl				Ins{ get { return ins; } }

	public Camera							mainCamera;
	private Transform						m_CameraTransform = null;
	private Plane[]							planes;

	private void Awake()
	{
		if(null != ins)
		{
			Debug.LogError("CameraControl Recreate!!");
		}
		ins = this;
	}

	private void OnDestroy()
	{
		DestroyScope();
		if(ins == this)
		{
			ins = null;
		}
	}
}
