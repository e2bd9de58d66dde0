/*
 * Three camera track tasks built on BaseCameraTrackTask. A battle move eases pitch and distance
 * after an optional delay, a path move also follows the target's yaw, and a reset move heads
 * toward a fixed Yaw.
 */
using UnityEngine;

public sealed class BattleCameraTrackTask : BaseCameraTrackTask
{
	public BattleCameraTrackTask(CameraPositionConfig config) : base(config)
	{
		
	}
	
	public override void DoLerp(Transform target, Transform dummy, Transform child)
	{
		if (Time.time < StartTime)
		{
			return;
		}
		
		// Once the delay has passed, StartTime is cleared, so later frames skip the wait.
		StartTime = 0;
		DoLerpNoYaw(dummy, child);
	}
	
	public override bool IsStop(Transform target, Transform dummy, Transform child)
	{
		return IsStopNoYaw(dummy, child);
	}
}

public sealed class PathCameraTrackTask : BaseCameraTrackTask
{
	public PathCameraTrackTask(CameraPositionConfig config) : base(config)
	{
		
	}

	/// <summary>
	/// IsStop is not overridden, so this task never reports arrival and keeps following the
	/// target's yaw every frame. target must not be null.
	/// </summary>
	public override void DoLerp(Transform target, Transform dummy, Transform child)
	{
		if (Time.time < StartTime)
		{
			return;
		}

		StartTime = 0;
		float yaw = target.eulerAngles.y;
		DoLerpYaw(dummy, child, yaw);
	}
}

public sealed class ResetCameraTrackTask : BaseCameraTrackTask
{
	public ResetCameraTrackTask(CameraPositionConfig config) : base(config)
	{
		
	}
	
	public override void DoLerp(Transform target, Transform dummy, Transform child)
	{
		// There is no start delay here. Yaw must be set before the first DoLerp.
		DoLerpYaw(dummy, child, Yaw);
	}
	
	public override bool IsStop(Transform target, Transform dummy, Transform child)
	{
		return IsStopYaw(dummy, child, Yaw);
	}
}
