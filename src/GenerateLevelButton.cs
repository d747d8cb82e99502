/*
 * Sets up a custom level from three text fields and loads BaseScene. Awake picks a new random seed
 * and clears both level flags; on touch end, each field that can't be parsed leaves its count at
 * 0.
 */
using UnityEngine;

public class GenerateLevelButton : MonoBehaviour {
	
	void Awake() {
		Settings.levelSeed = Random.Range(0, int.MaxValue);
		Settings.customLevel = false;
		Settings.randomLevel = false;
	}
	
	public GUIText castlesText;
	public GUIText aisText;
	public GUIText goldMinesText;
	
	public void OnTouchEnded() {
		int castles = 0;
		int ais = 0;
		int goldMines = 0;
		
		int.TryParse(castlesText.text, out castles);
		int.TryParse(aisText.text, out ais);
		int.TryParse(goldMinesText.text, out goldMines);		
		
		Settings.numOfCastles = castles;
		Settings.numOfAIs = ais;
		Settings.numOfGoldMines = goldMines;
		Settings.customLevel = true;
		Settings.randomLevel = false;	
		Settings.gamePaused = false;
		
		Application.LoadLevel("BaseScene");
	}
}
