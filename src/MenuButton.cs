/*
 * Forwards a touch to the MainMenu component on the object named MainMenuScript, asking it to show
 * this button's menu. That component is looked up once, in Awake.
 */
using UnityEngine;

public class MenuButton : MonoBehaviour {

	public Menus menu;

	MainMenu mainMenuScript;

	void Awake(){
		mainMenuScript = GameObject.Find("MainMenuScript").GetComponent<MainMenu>();
	}

	public void OnTouchEnded(){
		mainMenuScript.ShowMenu(menu);
	}

}
