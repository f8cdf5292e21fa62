/*
 * Plays pooled audio sources for three clip groups: background music, voices and effects. Each
 * group is keyed by an enum value cast to an int clip id. The single instance registers itself in
 * Start, and every static play method goes through InitializeClip, which takes a source from the
 * pool, looks up the clip in its group and picks an output mixer. Only one background source is
 * tracked, so the fade and volume methods act on whatever PlayBackground last started. The first
 * Update rebuilds each group's clip array to match its enum, and the volume methods copy stored
 * settings into exposed mixer parameters.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;
using System;
using UnityEngine.Events;

/// <summary>
/// Runs in the editor as well, so the clip sync in Update also rewrites the group arrays shown in
/// the Inspector outside play mode.
/// </summary>
[ExecuteInEditMode]
public class AudioManager : MonoBehaviour {
	private static AudioManager instance;
	private ObjectPool audioSourcePool;

	private BackgroundClip currentPlayingBackgroundClip;
	private AudioSource currentPlayingBackground;

	/// <summary>
	/// This field is not serialized, so it is false again whenever the component is reloaded, and
	/// Update then reruns the sync.
	/// </summary>
	[System.NonSerialized]
	public bool clipsSynced = false;

	public AudioMixerGroup masterMixer;

	public AudioClipGroup backgroundClips;
	public AudioClipGroup voiceClips;
	public AudioClipGroup effectClips;

	public static AudioManager Instance {
		get {
			return instance;
		}
		set {
			instance = value;
		}
	}

	void Start() {
		Instance = this;
		if (Application.isPlaying) {
			// The pool is created only in play mode, so the play methods need play mode to get a
			// source.
			audioSourcePool = ObjectPool.GetObjectPool("AudioSource", 5);
		}
	}

	void Awake() {
	}

	void Update() {
		// Runs once until the flag is set. Each group is synced against its own enum, so array
		// order and names follow that enum.
		if (!clipsSynced) {
			backgroundClips.SyncClips<BackgroundClip>();
			voiceClips.SyncClips<VoiceClip>();
			effectClips.SyncClips<EffectClip>();
			clipsSynced = true;
		}
	}

	/// <summary>
	/// The name must match a parameter exposed on the mixer asset. The stored setting is passed as
	/// it is, with no conversion here.
	/// </summary>
	public void SetMasterVolumeFromSettings() {
		masterMixer.audioMixer.SetFloat("masterVolume", Settings.Instance.SettingsData.MasterVolume);
	}
	
	public void SetBackgroundVolumeFromSettings() {
		masterMixer.audioMixer.SetFloat("backgroundVolume", Settings.Instance.SettingsData.BackgroundVolume);
	}

	public void SetSFXVolumeFromSettings() {
		masterMixer.audioMixer.SetFloat("sfxVolume", Settings.Instance.SettingsData.SFXVolume);
	}

	/// <summary>
	/// Resets the stored values first, then pushes all three to the mixer so playback matches the
	/// defaults at once.
	/// </summary>
	public void SetDefaultVolumeSettings() {
		Settings.Instance.SettingsData.ResetSoundToDefault();
		SetMasterVolumeFromSettings();
		SetBackgroundVolumeFromSettings();
		SetSFXVolumeFromSettings();
	}

	private static AudioSource GetAudioSource() {
		GameObject audioObject = Instance.audioSourcePool.GetObjectFromPool();
		
		if (audioObject.GetComponent<PooledObject>().RecycleOnStart) {
			Debug.LogError("Recycle on strat error");
		}

		return audioObject.GetComponent<AudioSource>();
	}

	private static AudioSource InitializeClip(AudioClipGroup audioGroup, int clipId) {

		AudioSource audioSource = GetAudioSource();

		// The lookup throws KeyNotFoundException when the group has no entry with this id.
		AudioClip clip = audioGroup.GetClip(clipId);

		audioSource.clip = clip.audioClip;

		// Routing falls back from the clip's own mixer group to the group's mixer, then to
		// masterMixer. For example, an effect with no clip mixer, in a group whose mixer is set,
		// plays through the group mixer.
		if (clip.clipMixer != null) {
			audioSource.outputAudioMixerGroup = clip.clipMixer;
		} else if (audioGroup.groupMixer != null) {
			audioSource.outputAudioMixerGroup = audioGroup.groupMixer;
		} else {
			audioSource.outputAudioMixerGroup = Instance.masterMixer;
		}

		return audioSource;
	}

	/// <summary>
	/// This and the other current-background methods need a background started by PlayBackground
	/// first, since the tracked source is null until then.
	/// </summary>
	public void RewindCurrentBackground(float second) {
		currentPlayingBackground.GetComponent<ManagedAudioSource>().FadeIn(second, 1f);
	}

	public void FadeOutCurrentBackground(float seconds) {
		currentPlayingBackground.GetComponent<ManagedAudioSource>().FadeOut(seconds);
	}

	public void FadeInCurrentBackground(float seconds) {
		currentPlayingBackground.GetComponent<ManagedAudioSource>().FadeIn(seconds);
	}
	
	public void FadeInCurrentBackground(float seconds, float delay) {
		// Waits the delay in a coroutine on this component, then calls the one-argument fade.
		base.StartCoroutine(FadeInCurrentBackgroundRutine(seconds, delay));
	}

	public void SetCurrentBackgroundVolume(float volume) {
		currentPlayingBackground.volume = volume;
	}

	private IEnumerator FadeInCurrentBackgroundRutine(float seconds, float delay) {
		yield return new WaitForSeconds(delay);
		FadeInCurrentBackground(seconds);
	}

	public void PlayBackground(string clipName) {
		// Parsing ignores case, so names differing only in case select the same clip. An unknown
		// name throws ArgumentException.
		PlayBackground((BackgroundClip)Enum.Parse(typeof(BackgroundClip), clipName, true));
	}

	/// <summary>
	/// Asking for the clip that is already playing does not restart it; it forces looping and full
	/// volume and returns the same source.
	/// </summary>
	public static AudioSource PlayBackground(BackgroundClip clip) {
		Debug.Log("Background music changed to " + clip.ToString());
		// A clip counts as already playing only while its tracked source is still playing. A
		// stopped source with the same clip falls through, and a fresh source is started.
		if (Instance.currentPlayingBackground != null && Instance.currentPlayingBackground.isPlaying && Instance.currentPlayingBackgroundClip == clip) {
			Instance.currentPlayingBackground.loop = true;
			Instance.currentPlayingBackground.volume = 1;
			return Instance.currentPlayingBackground;
		} else if (Instance.currentPlayingBackground != null && Instance.currentPlayingBackground.isPlaying) {
			Instance.currentPlayingBackground.GetComponent<ManagedAudioSource>().ForceStop();
			Instance.currentPlayingBackground.Stop();
		}

		AudioSource audio = InitializeClip(Instance.backgroundClips,(int)clip);

		audio.transform.position = Vector3.zero;
		// Background is plain 2D: spatialBlend 0 ignores the position, and the source loops at
		// full volume and normal pitch.
		audio.spatialBlend = 0;
		audio.loop = true;
		audio.volume = 1;
		audio.pitch = 1;
		audio.Play();

		// Setting both fields after Play makes this the source that fades, volume changes and the
		// next PlayBackground call act on.
		Instance.currentPlayingBackgroundClip = clip;
		Instance.currentPlayingBackground = audio;
		return audio;
	}

	public static void PlayBackroundContinuous(BackgroundClip clip, BackgroundAudioSourceStartCallback callback) {
		if (Instance.currentPlayingBackground == null || !Instance.currentPlayingBackground.isPlaying) {
			AudioSource audioSource = PlayBackground(clip);
			if (callback != null)
				callback.Invoke(audioSource);
		} else {
			// Turning off looping lets the current track end on its own, and the handler then
			// starts the new clip. Each call adds its own anonymous handler.
			Instance.currentPlayingBackground.loop = false;
			Instance.currentPlayingBackground.GetComponent<ManagedAudioSource>().AudioFinished += delegate {
				AudioSource audioSource = PlayBackground(clip);
				if (callback != null)
					callback(audioSource);
			};
		}
	}

	/// <summary>
	/// Voices come from voiceClips but are keyed by EffectClip values. Parenting at local zero
	/// makes the fully 3D sound follow the actor.
	/// </summary>
	public static AudioSource PlayVoice(EffectClip clip, Transform actor) {
		AudioSource audio = InitializeClip(Instance.voiceClips, (int)clip);
		audio.transform.parent = actor;
		audio.transform.localPosition = Vector3.zero;
		audio.spatialBlend = 1;
		audio.loop = false;
		audio.volume = 1;
		audio.pitch = 1;
		audio.Play();
		return audio;
	}

	public static AudioSource PlayEffect(EffectClip clip, Transform transform) {
		AudioSource audio = InitializeClip(Instance.effectClips, (int)clip);
		audio.transform.parent = transform;
		audio.transform.localPosition = Vector3.zero;
		audio.spatialBlend = 1;
		audio.loop = false;
		audio.volume = 1;
		audio.pitch = 1;
		audio.Play();
		return audio;
	}

	public static AudioSource PlayEffect(EffectClip clip, Vector3 position) {
		AudioSource audio = InitializeClip(Instance.effectClips, (int)clip);
		// Unlike the Transform overload, this leaves the parent unchanged and places the source at
		// a fixed world position.
		audio.transform.position = position;
		audio.spatialBlend = 1;
		audio.loop = false;
		audio.volume = 1;
		audio.pitch = 1;
		audio.Play();
		return audio;
	}

	[System.Serializable]
	public class AudioClipGroup {
		/// <summary>
		/// Lazy lookup from clipId to entry. It is built by the first GetClip and cleared by
		/// SyncClips, so it is never stale against the array.
		/// </summary>
		private Dictionary<int, AudioClip> groupClipsDictionary;

		public AudioMixerGroup groupMixer;

		public AudioClip[] groupClips;

		public AudioClip GetClip(int clipId) {
			if (groupClipsDictionary == null) {
				groupClipsDictionary = new Dictionary<int, AudioClip>();
				for (int i = 0; i < groupClips.Length; i++) {
					// Dictionary.Add throws if two entries share a clipId, so the array must hold
					// unique ids.
					groupClipsDictionary.Add(groupClips[i].clipId, groupClips[i]);
				}
			}
			return groupClipsDictionary[clipId];
		}
		
		/// <summary>
		/// Rebuilds groupClips to hold one entry per value of T, in enum order. For example, enum
		/// values 0, 1 and 2 with stored ids 2 and 5 give ids 0, 1 and 2: entry 2 keeps its clip
		/// and mixer, 0 and 1 are new empty entries, and 5 is dropped. T's underlying type must be
		/// int for the unboxing casts.
		/// </summary>
		public void SyncClips<T>() {
			groupClipsDictionary = null;
			var enums = Enum.GetValues(typeof(T));
			var syncedClips = new AudioClip[enums.Length];
			
			for (int enumIndex = 0; enumIndex < enums.Length; enumIndex++) {
				object enumValue = enums.GetValue(enumIndex);

				bool clipFound = false;
				for (int groupClipIndex = 0; groupClipIndex < groupClips.Length; groupClipIndex++) {
					if (groupClips[groupClipIndex].clipId == (int)enumValue) {
						syncedClips[enumIndex] = groupClips[groupClipIndex];
						// Renaming an enum member relabels its entry without losing the assigned
						// clip.
						syncedClips[enumIndex].clipName = enumValue.ToString();
						clipFound = true;
						break;
					}
				}

				if (!clipFound) {
					// This is the nested entry class, not UnityEngine.AudioClip, so the entry has
					// no sound until one is assigned.
					syncedClips[enumIndex] = new AudioClip();
					syncedClips[enumIndex].clipName = enumValue.ToString();
					syncedClips[enumIndex].clipId = (int)enumValue;
				}
			}
			groupClips = syncedClips;
		}
	}

	/// <summary>
	/// One group entry: the id ties it to an enum value, audioClip is the sound, and clipMixer is
	/// an optional per-clip output.
	/// </summary>
	[System.Serializable]
	public class AudioClip {
		public int clipId;
		public string clipName;
		public UnityEngine.AudioClip audioClip;
		public AudioMixerGroup clipMixer;
	}
}
