/*
 * Sets up the end-of-round screen in Start. It requests a banner, hides the victory and defeat
 * labels and the pause button, and sets resultMenuOpen. It then chooses which buttons to show from
 * playerWin and the loaded scene. ActivateText later shows the matching label.
 */
using UnityEngine;

public class ResultMenu : MonoBehaviour {

	public GameObject restartArrow;
	public GameObject continueButton;
	public GameObject nextLevelBtn;
	public GameObject replayButton;
	public bool playerWin;
	public GameObject buyFullVersion;
	public GameObject victory;
	public GameObject defeat;
	public GameObject pauseButton;

	void Start () {
		AdManager.instance.RequestBanner();
		victory.SetActive(false);
		defeat.SetActive(false);
		pauseButton.SetActive(false);

		Settings.resultMenuOpen = true;
		LoadSceneButton btn = continueButton.GetComponent<LoadSceneButton>();

		if(playerWin){
			restartArrow.SetActive(false);
			replayButton.SetActive(true);
			// Level k is the scene at index lastMenuLevelId + k, so this index is the last level:
			// with lastMenuLevelId 2 and levelCount 40, index 42 sends Continue to LevelMenu.
			if(Application.loadedLevel == Settings.lastMenuLevelId+Settings.levelCount){ // last level
				btn.SceneToLoad = "LevelMenu";
				continueButton.SetActive(true);
			}else if(Application.loadedLevelName == "BaseScene"){
				nextLevelBtn.SetActive(true);
			}else{ // normal level
				// Sets the next level's number as the scene name: index 5 with lastMenuLevelId 2
				// is level 3, so Continue loads the scene named 4.
				btn.SceneToLoad = (Application.loadedLevel - Settings.lastMenuLevelId + 1).ToString();
				continueButton.SetActive(true);
			}
		}else{
			// A loss shows the restart arrow and no replay or continue button. BaseScene still
			// offers the next level.
			restartArrow.SetActive(true);
			replayButton.SetActive(false);
			continueButton.SetActive(false);
			if(Application.loadedLevelName == "BaseScene"){
				nextLevelBtn.SetActive(true);
			}
		}
	}

	public void ActivateText(){
		if(playerWin){
			victory.SetActive(true);
		}else{
			defeat.SetActive(true);
		}
	}



}
