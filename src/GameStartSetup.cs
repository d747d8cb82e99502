/*
 * Runs one-time startup on the first Awake of the session: it caps the frame rate at 30, loads the
 * saved settings through SaveManager, and sets a static flag so later scene loads skip it.
 */
using UnityEngine;

public class GameStartSetup : MonoBehaviour {
	
	void Awake() {
		if(!Settings.startSetupDone) {
			Application.targetFrameRate = 30;
			
			SaveManager.LoadSoundSettings();		
			SaveManager.LoadFreeGoldClick();
			SaveManager.LoadFreeGoldInfoWatched();
			SaveManager.LoadLastLevelInfo();
			SaveManager.LoadTooHardWatched();
			SaveManager.LoadRewardReceived();
			SaveManager.LoadCountSinceAd();
			SaveManager.LoadAdMoney();
			SaveManager.LoadFirstLevelStarted();
			Settings.startSetupDone = true;
		}	
	}
}
