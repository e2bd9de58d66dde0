/*
 * Mode checks: develop mode is always off, and playing mode mirrors Application.isPlaying.
 */
using UnityEngine;

public class DevelopMode
{	
    public static bool IsDevelopMode()
	{			
        return false;
	}

	public static bool IsPlayingMode() {
		return Application.isPlaying;
	}
}
