/*
 * Requests a banner ad on start, but only after the player has begun a first level.
 */
using UnityEngine;

public class MenuBannerAd : MonoBehaviour {

	void Start(){
		if(Settings.firstLevelStarted){
			AdManager.instance.RequestBanner();
		}
	}

}
