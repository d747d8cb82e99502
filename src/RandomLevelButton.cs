/*
 * Starts a random level: clears customLevel, sets randomLevel, unpauses and loads BaseScene.
 */
using UnityEngine;

public class RandomLevelButton : MonoBehaviour {
	
	public void OnTouchEnded(){
		
		Settings.customLevel = false;
		Settings.randomLevel = true;
		Settings.gamePaused = false;
		Application.LoadLevel("BaseScene");
	}
}
