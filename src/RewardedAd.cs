/*
 * Runs a free-gold button that trades a rewarded ad for gold, plus the prompt, explanation and
 * result panels around it. A tap reaches OnTouchEnded, which closes open panels, records the
 * prompt and requests an ad unless the saved count has reached its cap. AdManager then calls
 * AdOverActions, which opens the reward panel or the failure panel. Opening a panel goes through
 * ShowBlackBg and closing one goes through HideBlackBg, so the global pause flags follow the dim
 * backdrop.
 */
using UnityEngine;
using UnityEngine.Events;

public class RewardedAd : MonoBehaviour {
	public GameObject tapHereObj;
	public GameObject[] freeGoldInfo;
	public DisplayNumber nextLevelGoldDisplay;
	public GameObject blackBox;
	public GameObject adFailedObj;
	public GameObject nextActionObj;
	public GameObject randomRewardObj;
	public GameObject limitReachedObj;
	private Animator anim;
	/// <summary>
	/// Set once in Start from the loaded scene name; most methods below use it to choose between
	/// level-menu and in-game behaviour.
	/// </summary>
	private bool isLevelMenu;
	private GameObject goldImg;
	private GameObject freeGoldTextImg;
	private BoxCollider2D boxColl;
	private Upgrades upgrades;

	private void Start() {
		boxColl = GetComponent<BoxCollider2D>();
		goldImg = transform.Find("Gold").gameObject;
		freeGoldTextImg = transform.Find("freeGold").gameObject;
		anim = GetComponent<Animator>();
		nextLevelGoldDisplay.SetNumber(Settings.adMoney);
		isLevelMenu = Application.loadedLevelName == "LevelMenu";
		// Once the prompt has been tapped (a saved flag), the button's animator is stopped;
		// otherwise the level menu opens with the tap prompt over a dim, paused background.
		if (Settings.freeGoldClicked) {
			if (anim != null) {
				anim.enabled = false;
			}
		} else {
			if (isLevelMenu) {
				tapHereObj.SetActive(true);
				ShowBlackBg();
			}
		}
	}

	public void OnTouchEnded() {
		foreach (GameObject tutObj in freeGoldInfo) {
			tutObj.SetActive(false);
		}
		if (adFailedObj.activeSelf) {
			adFailedObj.SetActive(false);
		}
		if (!isLevelMenu && nextActionObj.activeSelf) {
			nextActionObj.SetActive(false);
		}
		TapHereOKClicked();
		ShowRewardedAd();
	}

	private void HideFreeGoldButton() {
		goldImg.SetActive(false);
		freeGoldTextImg.SetActive(false);
		boxColl.enabled = false;
	}

	private void ShowFreeGoldButton() {
		goldImg.SetActive(true);
		freeGoldTextImg.SetActive(true);
		boxColl.enabled = true;
	}

	private void ShowBlackBg() {
		if (!isLevelMenu) {
			GameMaster.instance.upgrades.HideUpgrades();
		}
		blackBox.SetActive(true);
		Settings.gamePaused = true;
		Settings.doNotUnpause = true;
	}

	private void HideBlackBg() {
		blackBox.SetActive(false);
		// Unpauses only if neither the result menu nor the pause menu is open, so closing an ad
		// panel over either of them keeps the game paused.
		if (Settings.resultMenuOpen || Settings.pauseMenuOpen) {
			Settings.gamePaused = true;
		} else {
			Settings.gamePaused = false;
		}
		Settings.doNotUnpause = false;
	}

	public void HideNextAction() {
		AdManager.instance.HideBanners();
		nextActionObj.SetActive(false);
		HideBlackBg();
	}

	public void ShowTapHere() {
		tapHereObj.SetActive(true);
		ShowBlackBg();
	}

	public void HideAdFailed() {
		AdManager.instance.HideBanners();
		adFailedObj.SetActive(false);
		HideBlackBg();
	}

	public void HideLimitReached() {
		AdManager.instance.HideBanners();
		limitReachedObj.SetActive(false);
		HideBlackBg();
	}

	public void ActivateNextInfo() {
		if (Settings.freeGoldInfoWatched) {
			if (!isLevelMenu) {
				nextActionObj.SetActive(true);
			} else {
				HideBlackBg();
			}
		} else {
			// Finds the first active page, hides it and shows the next; on the last page the
			// watched flag is set and saved. With three pages, an active page 1 opens page 2, and
			// an active page 2 ends the flow. If no page is active, nothing changes.
			for (int i = 0; i < freeGoldInfo.Length; i++) {
				if (freeGoldInfo[i].activeSelf) {
					freeGoldInfo[i].SetActive(false);
					if (i < freeGoldInfo.Length - 1) {
						freeGoldInfo[i + 1].SetActive(true);
						ShowBlackBg();
					}
					if (i == freeGoldInfo.Length - 1) {
						Settings.freeGoldInfoWatched = true;
						SaveManager.FreeGoldInfoWatched();
						if (!isLevelMenu) {
							nextActionObj.SetActive(true);
						} else {
							HideBlackBg();
						}
					}
					break;
				}
			}
		}
	}

	public void ShowFreeGoldInfo() {
		randomRewardObj.SetActive(false);
		if (!Settings.freeGoldInfoWatched && freeGoldInfo.Length > 0) {
			ShowBlackBg();
			freeGoldInfo[0].SetActive(true);
		} else {
			if (!isLevelMenu) {
				ShowFreeGoldButton();
				nextActionObj.SetActive(true);
			} else {
				ShowFreeGoldButton();
				HideBlackBg();
			}
		}
	}

	public void TapHereOKClicked() {
		tapHereObj.SetActive(false);
		HideBlackBg();
		// The object's name decides which saved flag the acknowledgement sets, so one component
		// can drive either prompt.
		if (tapHereObj.name == "TapHere") {
			Settings.freeGoldClicked = true;
			SaveManager.FreeGoldClicked();
		} else if (tapHereObj.name == "TooHard") {
			Settings.tooHardWatched = true;
			SaveManager.TooHardWatched();
		}
	}

	public void ShowRewardedAd() {
		ShowBlackBg();
		// rewardTimes values 0 to 4 request an ad; at 5 or more only the limit panel opens.
		if (Settings.rewardTimes < 5) {
			AdManager.instance.ShowRewardedAd(AdOverActions);
		} else {
			if (!isLevelMenu) {
				nextActionObj.SetActive(false);
			}
			limitReachedObj.SetActive(true);
		}
	}

	/// <summary>
	/// AdManager's callback once the ad closes. rewardedAdWatched separates a completed view from
	/// any other outcome; a completed view hides the button, opens the reward panel and resets
	/// countSinceAd.
	/// </summary>
	public void AdOverActions() {
		if (AdManager.instance.rewardedAdWatched) {
			if (!isLevelMenu) {
				nextActionObj.SetActive(false);
			}
			ShowBlackBg();
			HideFreeGoldButton();
			randomRewardObj.SetActive(true);
			if (anim != null) {
				anim.enabled = false;
			}
			Settings.countSinceAd = 0;
		} else {
			if (!isLevelMenu) {
				if (nextActionObj.activeSelf) {
					nextActionObj.SetActive(false);
				}
			}
			ShowBlackBg();
			adFailedObj.SetActive(true);
		}
	}
}
