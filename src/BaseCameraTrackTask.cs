/*
 * Base for camera moves that ease a rig toward a CameraPositionConfig. The rig is a dummy
 * transform, whose pitch and yaw are damped, plus a child whose local z sets the distance. That z
 * is stored negated, so displacement is a positive distance behind the dummy. Subclasses call
 * DoLerpYaw or DoLerpNoYaw each frame from DoLerp, and IsStopYaw or IsStopNoYaw from IsStop to
 * report arrival.
 */
using UnityEngine;

public abstract class BaseCameraTrackTask
{
	public float StartTime = 0f;

	private  CameraPositionConfig	m_Config;
	public float				Yaw;

	/// <summary>
	/// SmoothDamp velocities carried from frame to frame. They belong to one task, so a task should
	/// drive one rig at a time. A new task starts from rest.
	/// </summary>
	private float				pitchSpeed = 0;
	private float				disSpeed = 0;
	private float				rotateSpeed = 0;

	/// <summary>
	/// Private, so every task must be built with a config.
	/// </summary>
	private BaseCameraTrackTask()
	{
	}
	
	public BaseCameraTrackTask(CameraPositionConfig config)
	{
		this.m_Config = config;
	}

	public virtual void DoLerp(Transform target, Transform dummy, Transform child)
	{
	}

	public virtual bool IsStop(Transform target, Transform dummy, Transform child)
	{
		return false;
	}

	/// <summary>
	/// Delays the start by deltaTime seconds of scaled time. Subclasses that check StartTime do
	/// nothing until Time.time reaches it.
	/// </summary>
	public void SetStartTime(float deltaTime)
	{
		StartTime = Time.time + deltaTime;
	}

	protected void DoLerpYaw(Transform dummy, Transform child, float yaw)
	{
		if (null == dummy || null == child || null == m_Config)
		{
			return;
		}
		
		Vector3 euler = dummy.eulerAngles;
		Vector3 pos = child.localPosition;
		euler.x = Mathf.SmoothDampAngle(euler.x, m_Config.pitch, ref pitchSpeed, m_Config.speed);
		// Distance is eased as a positive value and then negated back. With pos.z at -10 and
		// displacement 6, the child moves from z -10 toward -6. m_Config.speed is the SmoothDamp
		// smooth time, so a larger value gives a slower move.
		pos.z = -Mathf.SmoothDamp(-pos.z, m_Config.displacement, ref disSpeed, m_Config.speed);
		euler.y = Mathf.SmoothDampAngle(euler.y, yaw, ref rotateSpeed, m_Config.speed);
		dummy.eulerAngles = euler;
		child.localPosition = pos;
	}

	protected void DoLerpNoYaw(Transform dummy, Transform child)
	{
		if (null == dummy || null == child || null == m_Config)
		{
			return;
		}

		Vector3 euler = dummy.eulerAngles;
		Vector3 pos = child.localPosition;
		euler.x = Mathf.SmoothDampAngle(euler.x, m_Config.pitch, ref pitchSpeed, m_Config.speed);
		pos.z = -Mathf.SmoothDamp(-pos.z, m_Config.displacement, ref disSpeed, m_Config.speed);
		dummy.eulerAngles = euler;
		child.localPosition = pos;
	}

	protected bool IsStopYaw(Transform dummy, Transform child, float yaw)
	{
		// Missing transforms or config count as finished, so such a task ends instead of running
		// forever.
		if (null == dummy || null == child || null == m_Config)
		{
			return true;
		}

		Vector3 euler = dummy.eulerAngles;
		Vector3 pos = child.localPosition;
		// The tolerance is 0.3 on each axis. eulerAngles come back in the range 0–360, so angles
		// are compared by their shortest difference, and targets such as -10 match 350.
		return  MathHelper.FastApproximately(Mathf.DeltaAngle(euler.x, m_Config.pitch), 0f, 0.3f) &&
				MathHelper.FastApproximately(-pos.z, m_Config.displacement, 0.3f) &&
				MathHelper.FastApproximately(Mathf.DeltaAngle(euler.y, yaw), 0f, 0.3f);
	}

	protected bool IsStopNoYaw(Transform dummy, Transform child)
	{
		if (null == dummy || null == child || null == m_Config)
		{
			return true;
		}
		
		Vector3 euler = dummy.eulerAngles;
		Vector3 pos = child.localPosition;
		return  MathHelper.FastApproximately(Mathf.DeltaAngle(euler.x, m_Config.pitch), 0f, 0.3f) &&
				MathHelper.FastApproximately(-pos.z, m_Config.displacement, 0.3f);
	}

}
