/*
 * Plays a clip from soundsToPlay when its category (music, sound or talk) is switched on in
 * Settings. Setup on Start and on each level load, and OnEnable, cache that category's flag and
 * may play at once. Update compares the flag with the cache: it stops on mute or replays after
 * unmute, and replays looping sounds after interval seconds of silence. Once a started clip ends
 * it destroys or deactivates the object. OnDisable stops playback.
 */
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
public class PlaySound : MonoBehaviour {

	public enum SoundType{Music, Sound, Talk};

	public SoundType soundType = SoundType.Sound;
	public AudioSource audioSource;
	/// <summary>
	/// Index 0 is used unless randomize is set, so at least one clip is needed.
	/// </summary>
	public AudioClip[] soundsToPlay;
	/// <summary>
	/// Pitch is drawn between these two; equal values give a fixed pitch.
	/// </summary>
	public float minPitch = 1.0f;
	public float maxPitch = 1.0f;

	public bool playOnStart;
	public bool playOnEnable;
	public bool destroyAtEnd;
	public bool deactivateAtEnd;
	public bool randomize;
	public bool loop;
	public float interval = 3;

	public bool playAfterMute;

	float timer;
	/// <summary>
	/// The category flag as last seen, so that Update reacts only when the flag changes.
	/// </summary>
	bool prevState;
	/// <summary>
	/// Set only when PlayIt really plays. A sound muted from the start is therefore not destroyed
	/// or deactivated at end.
	/// </summary>
	bool playStarted;

	void Setup(){
		if (audioSource == null) {
			audioSource = GetComponent<AudioSource>();
		}
		if (soundType == SoundType.Music) {
			prevState = Settings.musicOn;
		} else if (soundType == SoundType.Sound) {
			prevState = Settings.soundOn;
		} else if (soundType == SoundType.Talk) {
			prevState = Settings.talkOn;
		}

		if (playOnStart){
			PlayIt();
		}
	}

	void Start () {
		Setup();
	}

	void OnLevelWasLoaded(){
		Setup();
	}

	void OnEnable(){
		if (audioSource == null) {
			audioSource = GetComponent<AudioSource>();
		}

		if (soundType == SoundType.Music) {
			prevState = Settings.musicOn;
		} else if (soundType == SoundType.Sound) {
			prevState = Settings.soundOn;
		} else if (soundType == SoundType.Talk) {
			prevState = Settings.talkOn;
		}
		
		if (playOnEnable){
			PlayIt();
		}
	}

	void OnDisable(){
		if(audioSource.isPlaying){
			audioSource.Stop();
		}
	}
	
	public void PlayIt(){
		// A disabled AudioSource component plays nothing.
		if(!audioSource.enabled){
			return;
		}

		if (soundType == SoundType.Music) {
			if (Settings.musicOn) {
				// The integer Random.Range excludes its maximum, so any index from 0 to Length-1
				// can be chosen.
				audioSource.clip = randomize ? soundsToPlay[Random.Range(0,soundsToPlay.Length)] : soundsToPlay[0];
				audioSource.pitch = Random.Range (minPitch, maxPitch);
				audioSource.Play ();
				playStarted = true;
			}
		} else if (soundType == SoundType.Sound) {
			if (Settings.soundOn) {
				audioSource.clip = randomize ? soundsToPlay[Random.Range(0,soundsToPlay.Length)] : soundsToPlay[0];
				audioSource.pitch = Random.Range (minPitch, maxPitch);
				audioSource.Play ();
				playStarted = true;
			}
		} else if (soundType == SoundType.Talk) {
			if (Settings.talkOn) {
				audioSource.clip = randomize ? soundsToPlay[Random.Range(0,soundsToPlay.Length)] : soundsToPlay[0];
				audioSource.pitch = Random.Range (minPitch, maxPitch);
				audioSource.Play ();
				playStarted = true;
			}
		}


	}
	
	void Update(){
		if (soundType == SoundType.Music && prevState != Settings.musicOn){
			prevState = Settings.musicOn;
			if(Settings.musicOn){
				if(playAfterMute){
					PlayIt();
				}
			}else{
				audioSource.Stop();
			}
		}else if(soundType == SoundType.Sound && prevState != Settings.soundOn){
			prevState = Settings.soundOn;
			if(Settings.soundOn){
				if(playAfterMute){
					PlayIt();
				}
			}else{
				audioSource.Stop();
			}
		}else if(soundType == SoundType.Talk && prevState != Settings.talkOn){
			prevState = Settings.talkOn;
			if(Settings.talkOn){
				if(playAfterMute){
					PlayIt();
				}
			}else{
				audioSource.Stop();
			}
		}

		// The loop timer runs while any category is on and nothing is playing; PlayIt still checks
		// this object's own category. The timer keeps its count across silences and resets only
		// when it fires, so with interval 3 a replay follows about 3 s of silence.
		if (Settings.musicOn || Settings.soundOn || Settings.talkOn) {
			if(loop && !audioSource.isPlaying){
				timer += Time.deltaTime;
				
				if(interval < timer){
					timer = 0;
					PlayIt();
				}
			}
		}

		if(playStarted && !audioSource.isPlaying){
			// destroyAtEnd takes priority over deactivateAtEnd.
			if(destroyAtEnd){
				Destroy(gameObject);
			}else if(deactivateAtEnd){
				gameObject.SetActive(false);
			}
		}
	}

}
