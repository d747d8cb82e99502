/*
 * Plays the stream sound when the current scene contains an object named Stream, checking at Start
 * and again after each scene load.
 */
using UnityEngine;

public class StreamSound : MonoBehaviour {
	public PlaySound playSound;

	private void OnLevelWasLoaded () {
		if (GameObject.Find ("Stream") != null) {
			playSound.enabled = true;
			playSound.PlayIt ();
		} else {
			playSound.enabled = false;
		}
	}

	private void Start () {
		if (GameObject.Find ("Stream") != null) {
			playSound.enabled = true;
			playSound.PlayIt ();
		}
	}
}
