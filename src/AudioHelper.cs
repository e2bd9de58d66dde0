/*
 * Static front for game audio, reached entirely through the AudioManager singleton, so the manager
 * must exist before any of these calls. Dialogue voice and background music are driven here on the
 * manager's sources, while event effects, looping effects and mixer snapshots are forwarded to
 * AudioManager's own methods. Clips load through ResourceMgr from paths under "Sound/", or
 * "Sound/BGM/" for music. The dialogue call checks SetupHelper.DialogueMute first.
 */
using UnityEngine;

/// <summary>
/// AudioHelper
/// </summary>
public class AudioHelper
{
	protected static AudioClip							dialogCache;
	protected static AudioClip							normalCache;
	
	/// <summary>
	/// 播放指定路径对话相关声音；
	/// 负责播放对话相关的声音；
	/// 注意对话相关的语音对话状态，同一时间内只能有一个；
	/// 当有其它语音播放时，该语音将取消播放；
	/// </summary>
	public static bool PlayCV(string path)
	{
		// When the player has muted dialogue, nothing is loaded or played. The result is also
		// false when the CV source is unset or the clip fails to load.
		if (SetupHelper.DialogueMute)
		{
            return false;
		}
	   
        AudioSource actorDialogue = AudioManager.Ins.audioSourceCV;
        if (null == actorDialogue) {
        	return false;
        }
		
        AudioClip clip = ResourceMgr.Load<AudioClip>("Sound/" + path);
        if (null == clip) {
        	return false;
        }
    
        normalCache = clip;
        actorDialogue.pitch = 1;
        actorDialogue.volume = 1;
		// Stop cuts any voice still sounding on the CV source before the new clip starts, so only
		// one line of dialogue plays at a time. Pitch and volume are reset to 1 so the line plays
		// at normal pitch and full volume whatever earlier settings were.
		actorDialogue.Stop();
		actorDialogue.PlayOneShot (clip);
		return true;
	}

	/// <summary>
	/// Returns false only when the clip under Sound/BGM/ fails to load. Otherwise the switch, faded
	/// when the BGM source carries an Animation, is left to AudioManager.
	/// </summary>
	public static bool PlayMusic(string path, bool ifloop, float volume) {
		AudioClip clip = ResourceMgr.Load<AudioClip>("Sound/BGM/" + path);
		
		if (null == clip)
			return false;
		
		AudioManager.Ins.PlayBGMAfterFadeOut(clip, volume);
		
		return true;
	}

	public static void StopMusic() {
		AudioSource source = AudioManager.Ins.audioSourceBGM;
		if (null == source)
			return;
			
		// Pauses rather than stops the BGM source, and does nothing when no BGM source is
		// assigned.
		source.Pause();
	}

	/// <summary>
    /// 播放指定路径音效，以局域音的方式播放这个声音
    /// </summary>
	public static bool PlayEventSFX(string path, float volume)
    {
		return AudioManager.Ins.PlayEventSFX(path, volume, false);
    }
	
	/// <summary>
    /// 播放指定路径音效，以全局音的方式播放这个声音
    /// </summary>
    public static bool PlayEventSFXFromMaster(string path, float volume)
    {
		return AudioManager.Ins.PlayEventSFX(path, volume, true);
    }

	/// <summary>
	/// 循环的播放指定路径的音效
	/// </summary>
	public static bool StartEventLoopSFX(string path, float volume)
	{
		return AudioManager.Ins.StartEventLoopSFX(path, volume, false);
	}

	/// <summary>
	/// 循环的播放指定路径的音效，已全局音的方式播放声音
	/// </summary>
	public static bool StartEventLoopSFXFromMaster(string path, float volume)
	{
		return AudioManager.Ins.StartEventLoopSFX(path, volume, true);
	}

	public static bool StartEventUnLoopSFX(string path, float volume)
	{
		return AudioManager.Ins.StartEventUnLoopSFX(path, volume);
	}

	/// <summary>
	/// 立刻停止正在播放的指定循环音效
	/// </summary>
	public static bool StopEventLoopSFX(string path)
	{
		return AudioManager.Ins.StopEventLoopSFX(path);
	}

	/// <summary>
	/// Reads 0 and ignores writes while no BGM source is assigned.
	/// </summary>
	public static float MusicVolume
	{
		get
		{
			AudioSource source = AudioManager.Ins.audioSourceBGM;
			if (null == source)
				return 0;
			
			return source.volume;
		}	
		set
		{
			AudioSource source = AudioManager.Ins.audioSourceBGM;
			if (null == source)
				return;
			
			source.volume = value;
		}
	}
	
	/// <summary>
	/// 设置听者声音静音
	/// </summary>
	/// <returns> 是否有暂停掉声音 </returns>
	public static bool SetListenerPause(bool bMute)
	{
        // AudioListener.pause is global, so this silences or resumes every source at once. The
        // return value is always true.
        AudioListener.pause = bMute;
		return true;
	}
	
	public static void UseSnapshot(string snapshotName, float transitionDuration)
	{
		AudioManager.Ins.UseSnapshot(snapshotName, transitionDuration);
	}
}
