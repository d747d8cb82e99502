/*
 * Loads a scene on touch, after clearing the pause and menu flags and hiding banners. When the
 * current scene is MainMenu or the target is MainMenu, the load runs at once. Otherwise it is
 * passed as a callback to AdManager's ButtonHandler.
 */
using UnityEngine;
using UnityEngine.Events;

public class LoadSceneButton : MonoBehaviour {

	public string SceneToLoad;
	public bool loadThisLevel;

	public void OnTouchEnded(){
		if(Application.loadedLevelName == "MainMenu" || SceneToLoad == "MainMenu"){
			ButtonAction();
		}else{
			AdManager.instance.ButtonHandler(ButtonAction);
		}
	}

	public void ButtonAction(){
		Settings.gamePaused = false;
		Settings.pauseMenuOpen = false;
		Settings.resultMenuOpen = false;
		Settings.doNotUnpause = false;
		AdManager.instance.HideBanners();

		// loadThisLevel reloads the current scene and sets replayLevel, and SceneToLoad is then
		// ignored.
		if(loadThisLevel){
			Settings.replayLevel = true;
			Application.LoadLevel(Application.loadedLevel);
		}else{
			Application.LoadLevel(SceneToLoad);
		}
	}
}
