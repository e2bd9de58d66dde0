/*
 * Serializable target pose for the camera track tasks. Pitch and displacement feed
 * BaseCameraTrackTask's damping, and speed is its smooth time.
 */
using System;

[System.Serializable]
public class CameraPositionConfig
{
	public float pitch;//up&dowm
	public float rotate;//left&right
	public float displacement;//distance near&far
	public float speed;

	/// <summary>
	/// Arguments come as pitch, displacement, rotate, speed, which is not the field order.
	/// </summary>
	public CameraPositionConfig(float _pitch, float _displacement, float _rotate, float _speed)
	{
		this.pitch = _pitch;
		this.rotate = _rotate;
		this.displacement = _displacement;
		this.speed = _speed;
	}
}
