/*
 * Serializable min–max pair. GetFixed returns the correction that brings a value back inside the
 * range.
 */
using System;

[System.Serializable]
public class CameraParamRange
{
	public CameraParamRange(float _min, float _max)
	{
		this.min = _min;
		this.max = _max;
	}
	
	public CameraParamRange(CameraParamRange source)
	{
		this.min = source.min;
		this.max = source.max;
	}

	/// <summary>
	/// With min 10 and max 60, a value of 70 gives -10, 5 gives 5, and 30 gives 0.
	/// </summary>
	public float GetFixed(float v)
	{
		float val = UnityEngine.Mathf.Clamp(v, min, max);
		return val - v;
	}

	public float min;
	public float max;
}
