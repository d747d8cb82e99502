/*
 * Flips either music or sound effects on tap, depending on isMusicToggle, and shows offImage while
 * that channel is off. Each flip saves all three audio settings at once.
 */
using UnityEngine;

public class SoundToggle : MonoBehaviour {
	public GameObject offImage;
	public bool isMusicToggle;

	/// <summary>
	/// Matches the icon to the loaded setting when the scene starts.
	/// </summary>
	private void Start () {
		if (isMusicToggle) {
			if (Settings.musicOn) {
				offImage.SetActive (false);
			} else {
				offImage.SetActive (true);
			}
		} else {
			if (Settings.soundOn) {
				offImage.SetActive (false);
			} else {
				offImage.SetActive (true);
			}
		}
	}

	public void OnTouchEnded () {
		ToggleSound ();
	}

	private void ToggleSound () {
		if (isMusicToggle) {
			Settings.musicOn = !Settings.musicOn;
			if (Settings.musicOn) {
				offImage.SetActive(false);
			} else {
				offImage.SetActive(true);
			}
		} else {
			Settings.soundOn = !Settings.soundOn;
			if (Settings.soundOn) {
				offImage.SetActive(false);
			} else {
				offImage.SetActive(true);
			}
		}
		SaveManager.SaveSoundSettings ();
	}
}
