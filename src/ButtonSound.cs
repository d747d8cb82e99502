/*
 * Plays a press sound, a hover sound and a release sound on the button's AudioSource when sound is
 * enabled. Each clip is optional, and a null clip plays nothing.
 */
using UnityEngine;

[RequireComponent (typeof (AudioSource))] 
public class ButtonSound : MonoBehaviour {

	public AudioClip buttonDownSound, buttonUpSound, buttonHoverSound;

	AudioSource audioSource;

	void Awake () {
		audioSource = GetComponent<AudioSource>();
	}

	/// <summary>
	/// Makes the hover sound play once per entry until the touch moves away or ends.
	/// </summary>
	bool hover = false;

	public void OnTouchBegan()
	{
		if(Settings.soundOn && buttonDownSound!=null)
		{
			audioSource.clip = buttonDownSound;
			audioSource.Play();
		}
	}

	public void OnTouchMoved()
	{
		if(Settings.soundOn && buttonHoverSound!=null && hover == false)
		{
			audioSource.clip = buttonHoverSound;
			audioSource.Play();
			hover = true;
		}
	}

	public void OnTouchMovedAway()
	{		
		hover = false;
	}

	public void OnTouchEnded()
	{
		hover = false;
		// Skips playback when the object or component is disabled, so no clip starts on an
		// inactive button.
		if(isActiveAndEnabled && Settings.soundOn && buttonUpSound!=null)
		{
			audioSource.clip = buttonUpSound;
			audioSource.Play();
		}
	}
}
