/*
 * Player settings for audio mutes and screen sleep. Each mute property keeps a static copy,
 * applies it to AudioManager at once and saves it to PlayerPrefs as 1 or 0. Init reads the saved
 * values, defaulting to 0, and pushes them back through the same setters. Other code reads the
 * static copies, as AudioHelper.PlayCV does with DialogueMute.
 */
using UnityEngine;

/// SetupHelper
public class SetupHelper
{
    #region Format and Load Setup
	protected const string			MUSIC_MUTE_KEY			    = "MUSIC_MUTE_KEY";
	protected static bool			musicMute					= false;
    
	protected const string			SOUNDEFFECT_MUTE_KEY	    = "SOUNDEFFECT_MUTE_KEY";
	protected static bool			soundMute					= false;

	protected const string			ACTORDIALOGUE_MUTE_KEY		= "ACTORDIALOGUE_MUTE_KEY";
	protected static bool			dialogueMute				= false;

    #endregion

    #region GraphicsQuality
    protected const string			GRAPHIC_QUALITY_LEVEL_KEY	= "GFX_LEVEL_KEY";
    #endregion

    #region Frame Rate Control
    protected const string			FPS_LOCK_KEY				= "FPS_LOCK_KEY";

    protected static int            gfxLevel                    = 2;
	protected static int            fpsLocked					= 2;
    #endregion

	#region Audio Listener Control

    protected const string AUDIO_LISTENER_TOGGLE_KEY = "AUDIO_LISTENER_TOGGLE_KEY";
	protected static bool audioListenerToggle = false;
	
	/// <summary>
	/// AudioListenerToggle
	/// </summary>
	public static bool AudioListenerToggle
	{
		get
		{
			return audioListenerToggle;
		}
		set
		{
			audioListenerToggle = value;
            PlayerPrefs.SetInt(AUDIO_LISTENER_TOGGLE_KEY, value ? 1 : 0);
		}
	}
	#endregion
	#region Sound Control
	/// <summary>
	/// MusicMute
	/// </summary>
	public static bool MusicMute
	{
		get
		{
            return musicMute;
		}
		// Setting this requires AudioManager.Ins. This setter and the other mute setters throw if
		// they run before the manager's Awake.
		set
		{
            musicMute = value;
            AudioManager.Ins.SetAudioSourceMute(AudioSourceType.TYPE_BGM, value);
            PlayerPrefs.SetInt(MUSIC_MUTE_KEY, value ? 1 : 0);
		}
	}
	
	/// <summary>
	/// SoundMute
	/// </summary>
	public static bool SoundMute
	{
		get
		{
			return soundMute;
		}
		set
		{
			// Sound effects are muted in three places: the event source, the SFXVolume parameter
			// on the SFX group's mixer, and SceneSFXVolume. AudioManager looks up SceneSFXVolume
			// on mainMixer because "Main" is not one of its special names.
			soundMute = value;
            AudioManager.Ins.SetAudioSourceMute(AudioSourceType.TYPE_EVENT_SFX, value);
            AudioManager.Ins.SetAudioMixerMute("SFX", "SFXVolume", soundMute);
            AudioManager.Ins.SetAudioMixerMute("Main", "SceneSFXVolume", soundMute);

            PlayerPrefs.SetInt(SOUNDEFFECT_MUTE_KEY, value ? 1 : 0);
        }
	}
    /// <summary>
    /// 角色语音
    /// </summary>
    public static bool DialogueMute
    {
        get
        {
            return dialogueMute;
        }
        set
        {
            dialogueMute = value;

            AudioManager.Ins.SetAudioSourceMute(AudioSourceType.TYPE_CV, value);

            PlayerPrefs.SetInt(ACTORDIALOGUE_MUTE_KEY, value ? 1 : 0);
        }
    }
 
    
	#endregion
	#region Misc Settings    
	/// <summary>
	/// With ScreenNeverSleep
	/// </summary>
	public static bool ScreenNeverSleep
	{
		get
		{
			return (Screen.sleepTimeout == SleepTimeout.NeverSleep);
		}
		set
		{
			// Turning this off restores the system timeout rather than setting a fixed one.
			Screen.sleepTimeout = value ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting;
		}
	}
	#endregion
    #region Init & Reset & Dev

    #endregion
    /// <summary>
    /// Call this only after AudioManager exists. Each setter also writes its value back to
    /// PlayerPrefs, so Init rewrites the same values it read.
    /// </summary>
    public static void Init()
    {
        AudioListenerToggle = 1 == PlayerPrefs.GetInt(AUDIO_LISTENER_TOGGLE_KEY, 0);
        MusicMute = 1 == PlayerPrefs.GetInt(MUSIC_MUTE_KEY, 0);
        SoundMute = 1 == PlayerPrefs.GetInt(SOUNDEFFECT_MUTE_KEY, 0);
        DialogueMute = 1 == PlayerPrefs.GetInt(ACTORDIALOGUE_MUTE_KEY, 0);
    }

	/// <summary>
	/// Set Time Scale
	/// </summary>
	/// <param name="scale"> 1.0 normal, 0.0 freeze </param>
	public static void SetTimeScale(float scale)
	{
		// A scale of 0 also halts scaled-time waits elsewhere, such as the BGM fade coroutine and
		// delayed EventerNotice calls.
		Time.timeScale = scale;
	}
}
