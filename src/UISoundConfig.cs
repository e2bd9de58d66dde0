using UnityEngine;

public class UISoundConfig : MonoBehaviour
{
	public string 		SFXName;
	public const string defaultSFX = "ButtonClick";
	
	/// <summary>
	/// Returns empty when go is null or has no UISoundConfig, meaning no click sound. A component
	/// with a blank SFXName gets ButtonClick; otherwise its own name is returned.
	/// </summary>
	public static string GetUISFXName(GameObject go)
	{
		if (null == go)
		{
			return string.Empty;
		}
		
		UISoundConfig cfg = go.GetComponent<UISoundConfig>();
		if (null == cfg)
		{
			return string.Empty;
		}
		
		if (string.IsNullOrEmpty(cfg.SFXName))
		{
			return defaultSFX;
		}
		
		return cfg.SFXName;
	}
}
