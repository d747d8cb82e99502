/*
 * When the application is asked to quit, shows a confirmation object and pauses the game; its two
 * public methods then quit or hide the confirmation and resume.
 */
using UnityEngine;

public class ExitButtonHandler : MonoBehaviour {
	public GameObject confirmMessage = null;	

	void OnApplicationQuit()
	{
		confirmMessage.SetActive(true);
		Settings.gamePaused = true;
	}
	
	public void QuitApplication()
	{
		Application.Quit();		
	}

	public void DoNotQuit()
	{
		confirmMessage.SetActive(false);
		Settings.gamePaused = false;
	}
	
}
