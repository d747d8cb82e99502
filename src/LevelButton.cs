/*
 * A level-select button that is unlocked when the saved level is at least levelNumber. When
 * touched, it hands ButtonAction to AdManager's button handler, which loads the scene named after
 * the level.
 */
using UnityEngine;

public class LevelButton : MonoBehaviour {
	
	public int levelNumber;
	public GameObject unlockedButton;
	public GameObject lockedButton;
	public DisplayNumber displayNumber;
	
	public GameObject buyFullVersion;
	
	void Start() {				
		if(SaveManager.LoadLevel() >= levelNumber) {
			unlockedButton.SetActive(true);
			lockedButton.SetActive(false);
		} else {
			unlockedButton.SetActive(false);
			lockedButton.SetActive(true);
		}		
		displayNumber.SetNumber(levelNumber);
	}
	
	public void OnTouchEnded() {
		// Touches on a locked button do nothing, because only the unlocked object's active state
		// is checked.
		if(unlockedButton.activeSelf) {
			AdManager.instance.ButtonHandler(ButtonAction);
		}	
	}

	public void ButtonAction() {
		AdManager.instance.HideBanners();
		// The scene name is the number as text, so level 3 loads scene "3".
		Application.LoadLevel(levelNumber.ToString());
	}
}
