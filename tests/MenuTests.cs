/*
 * Drives the menu scenes with screen taps and timed waits, then checks what is shown, which scene
 * loads and the static settings. Scene resets the world before starting a scene by index, so each
 * test begins from a new run. Shown finds objects by path, and a null result means hidden or gone.
 * Taps are screen pixel points, and several checks hold only after Game.Wait lets a transition
 * play.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Resets engine, settings and saves first, so no test sees state left behind by another.
	/// </summary>
	static void Scene(int index)
	{
		TestWorld.Fresh();
		Game.Start(index);
	}

	static GameObject Shown(string name) => GameObject.Find(name);

	[Fact]
	public void MainMenuOpensOnItsPanelAndSwapsToCreditsBehindTheScroll()
	{
		Scene(0);
		Assert.NotNull(Shown("MainMenuScript/MainPanel"));
		Game.Tap(640, 216);
		// Right after the tap the main panel is gone but the credits are not up yet; they appear
		// only after the wait.
		Assert.Null(Shown("MainMenuScript/MainPanel"));
		Assert.Null(Shown("MainMenuScript/Credits"));
		Game.Wait(0.1f);
		Assert.NotNull(Shown("MainMenuScript/Credits"));
		Game.Tap(640, 144);
		Game.Wait(0.1f);
		Assert.NotNull(Shown("MainMenuScript/MainPanel"));
	}

	[Fact]
	public void TheLinkHandsOnItsAddressAndExitAsksFirst()
	{
		Scene(0);
		// Cleared so Assert.Single counts only the address opened by this tap.
		Application.openedUrls.Clear();
		Game.Tap(1072, 72);
		Assert.Equal(Shown("Link").GetComponent<OpenUrl>().url, Assert.Single(Application.openedUrls));

		// A quit request opens a confirm panel and pauses the game; the tap below closes it,
		// unpauses and requests no quit.
		Host.RequestQuit();
		Assert.NotNull(Shown("ExitConfirm"));
		Assert.True(Settings.gamePaused);
		Game.Tap(748, 144);
		Assert.Null(Shown("ExitConfirm"));
		Assert.False(Settings.gamePaused);
		Assert.False(Application.quitRequested);
	}

	[Fact]
	public void ButtonsOutsideTheMainMenuLoadTheirSceneThroughTheAdHandler()
	{
		Scene(0);
		Game.Tap(640, 432);
		Assert.Equal("LevelMenu", Application.loadedLevelName);
		// Loading a menu scene leaves the ad counter at 0, while loading the numbered level below
		// raises it to 1.
		Assert.Equal(0, Settings.countSinceAd);
		Game.Tap(640, 252);
		Game.Tap(72, 677);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Game.Tap(640, 360);
		Assert.Equal("LevelGenerator", Application.loadedLevelName);
		Game.Tap(72, 677);
		Assert.Equal("MainMenu", Application.loadedLevelName);
		Game.Tap(640, 432);
		Game.Tap(640, 252);
		Game.Tap(198, 571);
		Assert.Equal(1, Settings.countSinceAd);
		Assert.Equal("1", Application.loadedLevelName);

		// Started again without a reset, so the settings left by the taps above carry over.
		Game.Start(0);
		Game.Tap(640, 504);
		Assert.Equal("BaseScene", Application.loadedLevelName);
		Assert.True(Settings.randomLevel && !Settings.customLevel);
		Assert.NotEmpty(Object.FindObjectsOfType(typeof(Castle)));
	}

	[Fact]
	public void LevelSelectLaysOutThreePagesOfNumberedButtonsUnlockedUpToTheSavedLevel()
	{
		TestWorld.Fresh();
		SaveManager.SaveLevel(5);
		Game.Start(3);
		Game.Tap(640, 252);
		LevelButton[] buttons = Object.FindObjectsOfType(typeof(LevelButton)).Cast<LevelButton>().OrderBy(b => b.levelNumber).ToArray();
		// 120 buttons numbered 1 to 120; with level 5 saved, exactly 5 are unlocked and all after
		// the fifth are locked.
		Assert.Equal(Enumerable.Range(1, 120), buttons.Select(b => b.levelNumber));
		Assert.Equal("120", Game.Shown(buttons[119].displayNumber));
		Assert.Equal(5, buttons.Count(b => b.unlockedButton.activeSelf));
		Assert.All(buttons.Skip(5), b => Assert.True(b.lockedButton.activeSelf));

		Game.Tap(20, 360);
		Assert.Equal(0, GameObject.Find("LevelsMenu").transform.position.x);
		Game.Tap(1260, 360);
		Game.Wait(1);
		// After one page forward the lowest button within 8.9 units of the centre is 41, so a page
		// holds 40 buttons and three pages hold 120.
		Assert.Equal(41, buttons.Where(b => Mathf.Abs(b.transform.position.x) < 8.9f).Min(b => b.levelNumber));
		Game.Tap(1260, 360);
		Game.Wait(1);
		// Two pages forward reach the last page, where the next arrow is hidden; two back hide the
		// previous arrow.
		Assert.Null(Shown("NextPage"));
		Game.Tap(20, 360);
		Game.Tap(20, 360);
		Game.Wait(1);
		Assert.Null(Shown("PrevPage"));

		Game.Tap(830, 571);
		Game.Wait(0.1f);
		Assert.Equal("LevelMenu", Application.loadedLevelName);
		Game.Tap(703, 571);
		// This tap loads level 5, the saved level.
		Assert.Equal("5", Application.loadedLevelName);
	}

	[Fact]
	public void CustomLevelCountersStayInRangeAndGenerateStartsThatLevel()
	{
		Scene(1);
		GUIText castles = Shown("Castles/CastlesNum").GetComponent<GUIText>(), ais = Shown("AIs/AIsNum").GetComponent<GUIText>(), mines = Shown("Mines/MinesNum").GetComponent<GUIText>();
		// After these runs of taps the counters read 2 castles, 1 AI and 13 mines.
		for (int i = 0; i < 5; i++) Game.Tap(496, 504);
		Assert.Equal("2", castles.text);
		for (int i = 0; i < 5; i++) Game.Tap(784, 396);
		Assert.Equal("1", ais.text);
		for (int i = 0; i < 20; i++) Game.Tap(784, 288);
		Assert.Equal("13", mines.text);
		Game.Tap(784, 504);
		// One castle more takes one mine off: 2+13 and 3+12 both total 15.
		Assert.Equal(("3", "12"), (castles.text, mines.text));
		Game.Tap(784, 396);
		Game.Tap(784, 396);
		Assert.Equal("2", ais.text);
		Game.Tap(496, 504);
		Game.Wait(0.1f);
		// Dropping castles back to 2 also brings the AI count from 2 down to 1 after the wait.
		Assert.Equal(("2", "1"), (castles.text, ais.text));

		// The expected size works out as 24 * 720 / 640 = 27 in integer maths.
		Assert.Equal(24 * 720 / 640, castles.fontSize);
		Game.Tap(640, 158);
		Assert.Equal("BaseScene", Application.loadedLevelName);
		Assert.True(Settings.customLevel);
		// Generating carries the counters into the settings, and the built map holds 12 mines, 2
		// castles and a single AI.
		Assert.Equal((2, 1, 12), (Settings.numOfCastles, Settings.numOfAIs, Settings.numOfGoldMines));
		Castle[] map = Object.FindObjectsOfType(typeof(Castle)).Cast<Castle>().ToArray();
		Assert.Equal(12, map.Count(c => c.isGoldMine));
		Assert.Equal(2, map.Count(c => !c.isGoldMine));
		Assert.Single(Object.FindObjectsOfType(typeof(AI)));
	}

	[Fact]
	public void TheTutorialShowsItsPagesOneByOneThenReturnsToTheMainMenu()
	{
		Scene(124);
		for (int page = 1; page <= 4; page++)
		{
			Game.Wait(0.1f);
			// Each page shows its own number out of 4 and the tap moves on; the tap on page 4
			// leads back to the main menu.
			Assert.Equal(page + "/4", Game.Shown(Shown("Tutorial/Page" + page + "/PageNumber").GetComponent<DisplayNumber>()));
			Game.Tap(640, 108);
		}
		Game.Wait(0.2f);
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}
}
