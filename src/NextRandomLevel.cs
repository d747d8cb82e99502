/*
 * Picks a new seed in [0, int.MaxValue) and loads BaseScene unpaused.
 */
using UnityEngine;

public class NextRandomLevel : MonoBehaviour {

	public void OnTouchEnded(){

		Settings.levelSeed = Random.Range(0, int.MaxValue);
		Settings.gamePaused = false;
		Application.LoadLevel("BaseScene");
	}
}
