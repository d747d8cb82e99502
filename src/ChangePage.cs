/*
 * Pins a page-turn control to the right or left screen edge, at mid-height, and on touch release
 * asks the levels menu to page forward or back.
 */
using UnityEngine;

public class ChangePage : MonoBehaviour {

	public bool forward;
	public LevelsMenu lvlMenu;

	// Use this for initialization
	void Start () {
		if(forward){
			transform.position = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height/2f, 10));
		}else{
			transform.position = Camera.main.ScreenToWorldPoint(new Vector3(0, Screen.height/2f, 10));
		}
	}

	public void OnTouchEnded(){
		lvlMenu.ChangePage(forward);
	}
}
