/*
 * Scene singleton that owns the game's audio sources and mixer routing. Fixed sources assigned in
 * the Inspector carry voice (CV), background music and one-shot event effects. Effects started by
 * path each get their own AudioSource, tracked in loopingAudioSources until StopEventLoopSFX or
 * ResetAudio destroys it. Mixer snapshots and exposed mixer parameters give scene-wide volume
 * states and mutes. AudioHelper and SetupHelper reach all of this through the static Ins, which
 * Awake sets and OnDestroy clears.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections;
using System.Collections.Generic;

public class AudioManager : MonoBehaviourX
{
	#region Constants
	/// <summary>
	/// Static, so these flags outlive any one manager instance and are shared by all of them.
	/// </summary>
	protected static bool _musicEnabled = true;
	protected static bool _soundFxEnabled = true;
	#endregion
	
	#region Mixer
	public AudioMixer						mainMixer;
	public AudioMixerGroup					masterSpellSFXMixer;
	public AudioMixerGroup					otherSpellSFXMixer;
	public AudioMixerGroup					actorCVMixer;
	public AudioMixerGroup					eventSFXMixer;
	public AudioMixerGroup					sceneSFXMixer;
	#endregion
	
	#region Public Methods
	
	public AudioSource audioSourceCV;
	public AudioSource audioSourceBGM;
	public AudioSource audioSourceEvent;
	
	#region Manger Audio Loop
	/// <summary>
	/// Keyed by the effect path passed to the Start*SFX methods. Each value is a source created for
	/// that path. A repeated path reuses its entry instead of adding a second source.
	/// </summary>
	public Dictionary<string, AudioSource> loopingAudioSources = new Dictionary<string, AudioSource>();
	
	#endregion
	
	#region Singleton		
	protected AudioListener	listener;
	private static AudioManager		ins=null;
	public  static AudioManager		Ins{ get{ return ins;}}
	private void Awake()
	{
		// A second instance logs an error but still takes over Ins, so the most recently awoken
		// manager wins.
		if(ins != null)	
		{
			UnityEngine.Debug.LogError("AudioManager Recreate!!");
		}
			
		ins = this;
	}
	
	private void OnDestroy()
	{
		// Clearing ins lets later callers see a null Ins; code using AudioManager.Ins after
		// teardown will throw. A replaced instance leaves the newer one in place.
		DestroyScope();
		if(ins == this)
		{
			ins = null;
		}
	}
	#endregion
	
	public static bool MusicEnabled
	{
        get 
		{
			return _musicEnabled;
		}
		set 
		{
			_musicEnabled = value;
		}
	}
	
	public static bool SoundFxEnabled
	{
		get
		{
			return _soundFxEnabled;
		}
		
		set
		{
			_soundFxEnabled = value;
		}
	}
	
    /// <summary>
    /// Only the three fixed source types map to a source. Any other type yields null, which
    /// SetAudioSourceMute treats as nothing to mute.
    /// </summary>
    private AudioSource getAudioSourceByType(AudioSourceType type)
    {
		switch (type)
		{
		case AudioSourceType.TYPE_BGM:
			return audioSourceBGM;
		case AudioSourceType.TYPE_CV:
			return audioSourceCV;
		case AudioSourceType.TYPE_EVENT_SFX:
			return audioSourceEvent;
		default:
			break;
        }
		return null;
	}
	
	/// <summary>
	/// 播放一个事件音效（局域音或全局音）
	/// </summary>
	public bool PlayEventSFX(string path, float volume, bool fromMasterActor)
	{
		// Returns false only when the clip fails to load.
		AudioClip clip = ResourceMgr.Load<AudioClip>("Sound/" + path);
		if (clip == null)
		{
			return false;
		}
		
		AudioSource audioSource = null;

		if (!fromMasterActor)
		{
			audioSource = audioSourceEvent;
		}
		else
		{
			audioSource = audioSourceEvent;
		}
		
		if (null != audioSource)
		{
			// Both values of fromMasterActor play on the shared event source, fully 2D. The volume
			// is set on the source itself, so it also scales one-shots from earlier calls that are
			// still sounding.
			audioSource.spatialBlend = 0;
			audioSource.volume = volume;
			audioSource.loop = false;
			audioSource.PlayOneShot(clip);
		}
        return true;
	}

	public bool StartEventUnLoopSFX(string path, float volume)
	{
		AudioSource source = null;
		// Both unlooped and looped sounds share this dictionary, keyed by path, so one path owns
		// at most one source. A repeat call re-enables the existing source and plays it again
		// once its last play has ended.
		if(loopingAudioSources.TryGetValue(path, out source))
		{
			source.enabled = true;
			if(!source.isPlaying)
			{
				source.PlayOneShot(source.clip);
			}
			return true;
		}

		AudioClip clip = ResourceMgr.Load<AudioClip>("Sound/" + path);
		if (clip == null)
		{
			return false;
		}

		// If no source can be created, the path is not registered, so a later call tries again
		// from loading.
		source = GameObjectHelper.AddChild<AudioSource>(this.gameObject);
        if (null == source)
		{
			return false;
		}
        source.spatialBlend = 0;
		
		loopingAudioSources.Add(path, source);
		source.outputAudioMixerGroup = eventSFXMixer;
		source.loop = false;
		source.volume = volume;
		source.clip = clip;
		source.PlayOneShot(clip);
		return true;
	}
	
	/// <summary>
	/// 循环播放指定路径的音效
	/// </summary>
	public bool StartEventLoopSFX(string path, float volume, bool fromMasterActor)
	{
		AudioSource source = null;
		// An already registered path is only re-enabled. Its clip and volume stay as they were and
		// playback is not restarted, so repeated calls do not stack copies of the sound.
		if(loopingAudioSources.TryGetValue(path, out source))
		{
			source.enabled = true;
			return true;
		}

		// load audio clip
		AudioClip clip = ResourceMgr.Load<AudioClip>("Sound/" + path);
		if (clip == null)
		{
			return false;
		}

		// create audio source
		if (!fromMasterActor)
		{
			source = GameObjectHelper.AddChild<AudioSource>(this.gameObject);
            source.spatialBlend = 0;
		}
		else
		{
			source = GameObjectHelper.AddChild<AudioSource>(this.gameObject);
            source.spatialBlend = 0;
		}

        if (null == source) {
        	return false;
        }
		
		loopingAudioSources.Add(path, source);
		source.outputAudioMixerGroup = eventSFXMixer;
		source.loop = true;
		source.volume = volume;
		source.clip = clip;
		// Uses Play rather than PlayOneShot so the loop flag applies. The clip repeats until
		// StopEventLoopSFX or ResetAudio destroys its source.
		source.Play();
		return true;
	}

	/// <summary>
	/// Also ends sounds started with StartEventUnLoopSFX, since both share the dictionary. The
	/// entry is removed before the GameObject is destroyed. Returns false when the path was never
	/// started or was already stopped.
	/// </summary>
	public bool StopEventLoopSFX(string path)
	{
		AudioSource source = null;
		if(loopingAudioSources.TryGetValue(path, out source))
		{
			loopingAudioSources.Remove(path);
			if(null != source)
			{
				Destroy(source.gameObject);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Moves the mixer back to the Normal snapshot over 2 seconds and destroys every path-keyed
	/// source. Any later Start*SFX call for a path then loads the clip afresh.
	/// </summary>
	public void ResetAudio()
	{
		// 恢复声音参数
		UseNormalSnapshot();
		
		foreach( var each in loopingAudioSources )
		{
			if (null != each.Value)
			{
				Destroy(each.Value.gameObject);
			}
		}

		// 清理掉
		loopingAudioSources.Clear();
	}

    public void SetAudioSourceMute(AudioSourceType type, bool mute)
    {
        AudioSource source = getAudioSourceByType(type);
		if (source != null)
		{
			source.mute = mute;
		}
    }

    /// <summary>
    /// mixerName picks which mixer changes. "CV" and "SFX" use the mixer behind their group when
    /// that group is assigned; any other name, such as the "Main" that SetupHelper passes, stays on
    /// mainMixer. Nothing happens when mainMixer is unset, even for CV or SFX. Muting sets the
    /// exposed parameter to -80 dB, the floor of Unity's mixer volume range. Unmuting clears the
    /// override so the active snapshot's value applies again.
    /// </summary>
    public void SetAudioMixerMute(string mixerName, string paramName, bool mute)
    {
        AudioMixer mixer = mainMixer;

		if (null != mixer)
		{
			switch (mixerName)
			{
				case "CV":
					if (null != actorCVMixer)
					{
						mixer = actorCVMixer.audioMixer;
					}
					break;
					
				case "SFX":
					if (null != eventSFXMixer)
					{
						mixer = eventSFXMixer.audioMixer;
					}
					break;
			}

			if (mute)
			{
				mixer.SetFloat(paramName, -80);
			}
			else
			{
				mixer.ClearFloat(paramName);
			}
		}
	}
	
	/// <summary>
	/// WaitForSeconds counts scaled time, so while Time.timeScale is 0 the new track never starts.
	/// After one second the fade animation stops and the new clip starts looping at the requested
	/// volume. The null checks cover the animation or source being destroyed during the wait.
	/// </summary>
	private IEnumerator playBGMAfterFadeOut(Animation fadeAnim, AudioSource source, AudioClip clip, float volume)
	{
		yield return new WaitForSeconds(1f);
		
		if(null != fadeAnim)
		{
			fadeAnim.Stop();
		}
		
		if(null != source)
		{
			source.clip = clip;
			source.volume = volume;
			source.loop = true;
			source.Play();
		}
	}
	
	/// <summary>
	/// Requires audioSourceBGM to be assigned. When that source has an Animation, its default clip
	/// plays, stopping any others, and the track switch waits for the coroutine. Without an
	/// Animation the new clip replaces the old one at once.
	/// </summary>
	public void PlayBGMAfterFadeOut(AudioClip clip, float volume)
	{
		Animation fadeAnim = audioSourceBGM.GetComponent<Animation>();
		if(null != fadeAnim)
		{
			fadeAnim.Play(PlayMode.StopAll);
			StartCoroutine(playBGMAfterFadeOut(fadeAnim, audioSourceBGM, clip, volume));
		}
		else
		{
			audioSourceBGM.clip = clip;
			audioSourceBGM.volume = volume;
			audioSourceBGM.loop = true;
			audioSourceBGM.Play();
		}
		
	}
	
	public void UseSnapshot(string snapshotName, float transitionDuration)
	{
		// A snapshot name that mainMixer does not contain is ignored, but mainMixer itself must be
		// assigned.
		AudioMixerSnapshot snapshot = mainMixer.FindSnapshot(snapshotName);
		if(null != snapshot)
		{
			snapshot.TransitionTo(transitionDuration);
		}
	}
	
	public void UseNormalSnapshot()
	{
		UseSnapshot("Normal", 2);
	}
	
	public void UseAnimationSnapshot()
	{
		UseSnapshot("Animation", 1);
	}
	
	public void UseCGSnapshot()
	{
		UseSnapshot("CG", 1);
	}
	#endregion
}
