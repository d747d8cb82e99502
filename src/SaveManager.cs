using UnityEngine;

public static class SaveManager {
	public static void SaveLevel (int levelId) {
		// Keeps the highest level reached: with 7 stored, SaveLevel(5) leaves 7 and SaveLevel(9)
		// writes 9.
		if (PlayerPrefs.HasKey("Level")) {
			if (PlayerPrefs.GetInt ("Level") < levelId) {
				PlayerPrefs.SetInt ("Level", levelId);
			}
		} else {
			PlayerPrefs.SetInt ("Level", levelId);
		}
	}
	
	public static int LoadLevel () {
		if (PlayerPrefs.HasKey ("Level")) {
			return PlayerPrefs.GetInt ("Level");
		}
		// No saved level yet means the first level.
		return 1;
	}

	public static void SaveSoundSettings () {
		PlayerPrefs.SetInt ("SoundOn", Settings.soundOn ? 1 : 0);
		PlayerPrefs.SetInt ("MusicOn", Settings.musicOn ? 1 : 0);
		PlayerPrefs.SetInt ("TalkOn", Settings.talkOn ? 1 : 0);
	}

	public static void LoadSoundSettings () {
		if (PlayerPrefs.HasKey ("SoundOn")) {
			Settings.soundOn = PlayerPrefs.GetInt ("SoundOn") == 1;
		}
		if (PlayerPrefs.HasKey ("MusicOn")) {
			Settings.musicOn = PlayerPrefs.GetInt ("MusicOn") == 1;
		}
		if (PlayerPrefs.HasKey ("TalkOn")) {
			Settings.talkOn = PlayerPrefs.GetInt ("TalkOn") == 1;
		}
	}

	public static void SaveAdMoney () {
		PlayerPrefs.SetInt ("AdMoney", Settings.adMoney);
	}

	public static void LoadAdMoney () {
		if (PlayerPrefs.HasKey ("AdMoney")) {
			Settings.adMoney = PlayerPrefs.GetInt ("AdMoney");
		} else {
			// Unlike the other loaders, a missing key resets adMoney to 0 instead of leaving the
			// current value.
			Settings.adMoney = 0;
		}
	}

	/// <summary>
	/// These flag setters only ever write 1, and nothing in this class clears them; the matching
	/// Settings field is set by the caller.
	/// </summary>
	public static void FreeGoldClicked () {
		PlayerPrefs.SetInt ("FreeClicked", 1);
	}

	public static void LoadFreeGoldClick () {
		if (PlayerPrefs.HasKey ("FreeClicked")) {
			Settings.freeGoldClicked = PlayerPrefs.GetInt ("FreeClicked") == 1;
		}
	}

	public static void TooHardWatched () {
		PlayerPrefs.SetInt ("HardWatched", 1);
	}
	
	public static void LoadTooHardWatched () {
		if (PlayerPrefs.HasKey ("HardWatched")) {
			Settings.tooHardWatched = PlayerPrefs.GetInt ("HardWatched") == 1;
		}
	}

	public static void FreeGoldInfoWatched () {
		PlayerPrefs.SetInt ("FreeWatched", 1);
	}
	
	public static void LoadFreeGoldInfoWatched () {
		if (PlayerPrefs.HasKey ("FreeWatched")) {
			Settings.freeGoldInfoWatched = PlayerPrefs.GetInt ("FreeWatched") == 1;
		}
	}

	public static void SaveLastLevelInfo () {
		PlayerPrefs.SetInt ("LastLvl", Settings.lastPlayedLevel);
		PlayerPrefs.SetInt ("LastLvlPlays", Settings.lastLevelPlayCnt);
	}

	public static void LoadLastLevelInfo () {
		if (PlayerPrefs.HasKey ("LastLvl")) {
			Settings.lastPlayedLevel = PlayerPrefs.GetInt ("LastLvl");
		}
		
		if (PlayerPrefs.HasKey ("LastLvlPlays")) {
			Settings.lastLevelPlayCnt = PlayerPrefs.GetInt ("LastLvlPlays");
		}
	}

	public static void RewardReceived () {
		// Stores the flag together with the current rewardTimes unchanged; this method does not
		// alter the count.
		PlayerPrefs.SetInt ("RwrdReceived", 1);
		PlayerPrefs.SetInt ("RwrdTimes", Settings.rewardTimes);
	}

	public static void LoadRewardReceived () {
		if (PlayerPrefs.HasKey ("RwrdReceived")) {
			Settings.rewardReceived = PlayerPrefs.GetInt ("RwrdReceived") == 1;
		}
		if (PlayerPrefs.HasKey ("RwrdTimes")) {
			Settings.rewardTimes = PlayerPrefs.GetInt ("RwrdTimes");
		}
	}

	public static void SaveLevelTime (int level, float time) {
		// The key is the level number as text, so level 12 uses key "12"; a missing key reads back
		// as 0.
		PlayerPrefs.SetFloat (level.ToString (), time);
	}

	public static float LoadLevelTime (int level) {
		if (PlayerPrefs.HasKey (level.ToString ())) {
			return PlayerPrefs.GetFloat (level.ToString ());
		}
		return 0;
	}

	public static void SaveCountSinceAd () {
		PlayerPrefs.SetInt ("CntSinceAd", Settings.countSinceAd);
	}

	public static void LoadCountSinceAd () {
		if (PlayerPrefs.HasKey ("CntSinceAd")) {
			Settings.countSinceAd = PlayerPrefs.GetInt ("CntSinceAd");
		}
	}

	public static void FirstLevelStarted () {
		PlayerPrefs.SetInt ("FirstStarted", 1);
	}

	public static void LoadFirstLevelStarted () {
		if (PlayerPrefs.HasKey ("FirstStarted")) {
			Settings.firstLevelStarted = PlayerPrefs.GetInt ("FirstStarted") == 1;
		}
	}
}
