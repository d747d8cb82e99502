/*
 * Swaps menu panels behind a scroll animation driven by the Open and Close animator bools.
 * ShowMenu closes the scroll and records the next panel. The animation then calls
 * AnimEventTriggered, which shows or hides the current panel to match Open, makes the pending
 * panel current, and reopens the scroll if it was closing.
 */
using UnityEngine;

public class MainMenu : MonoBehaviour {

	public Animator scrollAnim;
	public GameObject mainMenu;
	public GameObject credits;

	GameObject currentMenu;
	GameObject nextMenu;

	void Awake(){
		currentMenu = mainMenu;
		nextMenu = currentMenu;

		mainMenu.SetActive (false);
		credits.SetActive (false);
	}

	public void AnimEventTriggered(){
		
		// On the close event Open is false, so the outgoing panel is hidden. On the following open
		// event Open is true, so the new panel is shown.
		currentMenu.SetActive (scrollAnim.GetBool ("Open"));
		currentMenu = nextMenu;
		
		if (scrollAnim.GetBool ("Close")) {
			OpenScroll();
		}
	}
	
	public void ShowMenu(Menus menu){
		CloseScroll ();
		switch (menu) {
		case Menus.MainMenu:
			nextMenu = mainMenu;
			break;
		case Menus.Credits:
			nextMenu = credits;
			break;
		// An unknown menu leaves nextMenu unchanged, so the scroll closes and reopens on the same
		// panel.
		default:
			break;
		}
	}
	
	void OpenScroll(){
		scrollAnim.SetBool ("Open", true);
		scrollAnim.SetBool ("Close", false);
	}
	
	void CloseScroll(){
		scrollAnim.SetBool ("Open", false);
		scrollAnim.SetBool ("Close", true);
	}
}
