/*
 * Toggles the talk audio setting on tap, shows offImage while it is off, and saves all three audio
 * settings after each change.
 */
using UnityEngine;

public class TalkToggle : MonoBehaviour {
	public GameObject offImage;

	private void Start () {
		if (Settings.talkOn) {
			offImage.SetActive (false);
		} else {
			offImage.SetActive (true);
		}
	}

	public void OnTouchEnded () {
		ToggleSound ();
	}

	private void ToggleSound () {
		Settings.talkOn = !Settings.talkOn;
		if (Settings.talkOn) {
			offImage.SetActive(false);
		} else {
			offImage.SetActive(true);
		}

		SaveManager.SaveSoundSettings ();
	}
}
