/*
 * Toggles the pause menu on touch. Opening requests a banner and sets pauseMenuOpen, hides the
 * upgrades, and pauses the game unless the result menu is showing. Closing hides banners and
 * unpauses only when the result menu is not showing and doNotUnpause is false. Start centres the
 * menu. In BaseScene it also moves the round buttons down 0.3 and the paused text up 0.4.
 */
using UnityEngine;

public class PauseMenu : MonoBehaviour {

	public GameObject menu;
	public GameObject resultMenu;
	public Upgrades upgrades;

	public Transform roundButtons;
	public Transform pausedText;

	void Start () {
		menu.transform.position = Vector3.zero;
		if(Application.loadedLevelName == "BaseScene"){
			roundButtons.position -= Vector3.up * 0.3f;
			pausedText.position += Vector3.up * 0.4f;
		}
	}
	
	public void OnTouchEnded(){
		ToggleMenu ();
	}

	void ToggleMenu(){
		if(menu.activeSelf){
			AdManager.instance.HideBanners();
			menu.SetActive(false);
			Settings.pauseMenuOpen = false;
			if(!resultMenu.activeSelf && !Settings.doNotUnpause){
				Settings.gamePaused = false;
			}
		}else{
			AdManager.instance.RequestBanner();
			menu.SetActive(true);
			Settings.pauseMenuOpen = true;
			upgrades.HideUpgrades();
			if(!resultMenu.activeSelf){
				Settings.gamePaused = true;
			}
		}
	}
}
