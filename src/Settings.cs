/*
 * Holds global game state as static fields shared by every script. Values start from these
 * initializers, and SaveManager loads then overwrite some of them. Several flags pass state
 * between scripts, such as the pause flags that are set and cleared around ad panels.
 */
using UnityEngine;

public static class Settings {
	public static int lastMenuLevelId = 3;
	public static int levelCount = 120;
	public static bool soundOn = true;
	public static bool musicOn = true;
	public static bool talkOn = true;
	/// <summary>
	/// RewardedAd's backdrop sets gamePaused and doNotUnpause together; closing the backdrop clears
	/// doNotUnpause.
	/// </summary>
	public static bool gamePaused = false;
	public static float scaleFactor = 1.0f;
	public static ScaleType scaleType;
	public static int lastLiteLevelId = 19;
	public static int money = 0;
	public static int adMoney = 0;
	public static float arrowSpeed = 5;
	public static int numOfCastles = 2;
	public static int numOfAIs = 1;
	public static bool doNotUnpause = false;
	public static bool tooHardWatched = false;
	public static bool freeGoldClicked = false;
	public static bool freeGoldInfoWatched = false;
	public static int lastPlayedLevel = 0;
	public static int lastLevelPlayCnt = 0;
	public static int maxNumOfCastles = 15;
	public static int maxNumOfAIs = 4;
	public static int levelSeed = 0;
	public static float knightLength = 0.5f;
	public static bool rewardReceived = false;
	/// <summary>
	/// RewardedAd compares this against 5 to stop requesting ads; it is persisted together with
	/// rewardReceived.
	/// </summary>
	public static int rewardTimes = 0;
	public static int maxNumOfMountains = 30;
	public static int maxNumOfStreams = 5;
	public static int maxNumOfGrass = 50;
	public static int maxNumOfRocks = 50;
	public static int maxNumOfLogs = 30;
	public static int maxNumOfStumps = 50;
	public static int maxNumOfTrees = 500;
	public static bool startSetupDone = false;
	public static bool pauseMenuOpen = false;
	public static bool firstLevelStarted = false;
	public static int countSinceAd = 0;
	public static bool resultMenuOpen = false;
	public static int numOfGoldMines = 0;
	public static bool customLevel = false;
	public static bool randomLevel = false;
	public static bool replayLevel = false;
}
