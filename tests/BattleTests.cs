/*
 * These tests drive whole battles. Each level comes from one of two sources: seeded random levels
 * built through Game.Start (Level, CustomLevel), or hand-placed castles with a GameMaster made
 * after them (Arena). Simulated time advances with Game.Wait and Host.Frame. Input arrives as
 * screen-space drags and taps, converted from world points through the main camera. Many checks
 * poll in bounded loops, waiting a second at a time until a state changes, so that slow captures
 * still pass while a stuck game ends the loop. The assertions then cover map generation, linking,
 * streams, gold, archers, upgrades, the AI, results, pausing and fights.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

public class BattleTests
{
	/// <summary>BaseScene building the random level of this seed, as a replay does.</summary>
	static Castle[] Level(int seed)
	{
		TestWorld.Fresh();
		Settings.firstLevelStarted = true;
		Settings.replayLevel = true;
		Settings.levelSeed = seed;
		Game.Start(2);
		return Castles();
	}

	/// <summary>
	/// Sorting by the parent's name gives the same order for two builds of one seed, so indices and
	/// map strings can be compared. Every castle must have a parent here, or reading its name
	/// fails.
	/// </summary>
	static Castle[] Castles() => Object.FindObjectsOfType(typeof(Castle)).Cast<Castle>().OrderBy(c => c.transform.parent.name).ToArray();

	/// <summary>Castles of the example's prefab at the given places, then the GameMaster that links them.</summary>
	static Castle[] Arena(params (Factions faction, float x, float y)[] places)
	{
		TestWorld.Fresh();
		Settings.firstLevelStarted = true;
		Prefabs.Build();
		Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
		// Each (faction, x, y) place becomes the (x, y, faction, type) tuple that
		// TestWorld.Castles takes, always with type 0.
		Castle[] castles = TestWorld.Castles(places.Select(p => (p.x, p.y, p.faction, 0)).ToArray());
		// The GameMaster is made after the castles so that it finds and links them.
		TestWorld.Master();
		return castles;
	}

	/// <summary>
	/// Single fails the test if the link is missing or appears twice.
	/// </summary>
	static OtherCastle Link(Castle from, Castle to) => from.otherCastles.Single(o => o.castle == to);

	static Vector3 Screen(Vector3 world) => Camera.main.WorldToScreenPoint(world);

	static void DragBetween(Vector3 from, Vector3 to)
	{
		Vector3 a = Screen(from), b = Screen(to);
		Game.Drag(a.x, a.y, b.x, b.y);
	}

	[Fact]
	public void ASeedBuildsTheSameConnectedMapWithOneCastlePerFaction()
	{
		Castle[] castles = Level(42);
		Game.Wait(0.1f);
		Assert.NotNull(GameObject.Find("Stream"));
		Assert.True(GameObject.Find("NeedsToBeInEveryScene/StreamSound").GetComponent<AudioSource>().isPlaying);
		string map = string.Join(";", castles.Select(c => $"{c.faction}{c.isGoldMine}{c.transform.position}"));
		Assert.Equal(1, castles.Count(c => c.faction == Factions.Green));
		int ais = castles.Select(c => c.faction).Distinct().Count(f => f != Factions.Green && f != Factions.Gray);
		Assert.Equal(ais, Object.FindObjectsOfType(typeof(AI)).Length);
		Assert.Contains(castles, c => c.isGoldMine);
		var reached = new HashSet<Castle> { castles[0] };
		// Each round adds the walkable neighbours of every castle reached so far. After n rounds,
		// every castle within n links is in the set, and the castle count is enough rounds for any
		// path. For example, the chain A-B-C is complete after 2 rounds.
		for (int i = 0; i < castles.Length; i++)
			foreach (Castle c in reached.ToArray()) reached.UnionWith(c.otherCastles.Where(o => o.canWalk).Select(o => o.castle));
		Assert.Equal(castles.Length, reached.Count);

		Assert.Equal("-", Game.Shown(GameObject.Find("GameMaster/Money/DisplayNumber").GetComponent<DisplayNumber>()));
		// A GameObject converts to false when Find returns none, so with firstLevelStarted set no
		// gold-mine info is made.
		Assert.False(GameObject.Find("GameMaster/GoldMineInfo"));

		// This rebuild leaves firstLevelStarted unset. It finds the info, saves FirstStarted as 1
		// and must give the same map string.
		TestWorld.Fresh();
		Settings.replayLevel = true;
		Settings.levelSeed = 42;
		Game.Start(2);
		Assert.NotNull(GameObject.Find("GameMaster/GoldMineInfo"));
		Assert.Equal(1, PlayerPrefs.GetInt("FirstStarted"));
		Castle[] again = Castles();
		Assert.Equal(map, string.Join(";", again.Select(c => $"{c.faction}{c.isGoldMine}{c.transform.position}")));
	}

	[Fact]
	public void GameMasterLinksCastlesByTheirWayAndSight()
	{
		// The castles sit at the corners of an 8 by 4 rectangle. From c[0] at (-4, 2), the
		// distances are 4 to c[2], 8 to c[1] and about 8.94 to c[3], so its links run c[2], c[1],
		// c[3].
		Castle[] c = Arena((Factions.Green, -4, 2), (Factions.Gray, 4, 2), (Factions.Gray, -4, -2), (Factions.Gray, 4, -2));
		Host.Frame();
		Assert.Equal(3, c[0].otherCastles.Count);
		Assert.True(Link(c[0], c[3]).canWalk);
		Assert.Equal(new[] { c[1], c[2], c[3] }.OrderBy(o => Vector2.Distance(o.transform.position, c[0].transform.position)), c[0].otherCastles.Select(o => o.castle));
		Assert.Equal(new[] { c[0] }, GameMaster.instance.GetFactionCastles(Factions.Green));
		Assert.Equal(3, GameMaster.instance.GetFactionCastles(Factions.Gray).Count);

		// The first GameMaster is destroyed and the links cleared so that a second one rebuilds
		// them with two blockers. A wall at (0, 2) on the Obstacle layer lies between c[0] and
		// c[1]; a peak at (-4, 0) on the Mountain layer lies between c[0] and c[2].
		Object.Destroy(GameObject.Find("GameMaster"));
		Build.Obj("Wall", null, 0, 2).Box(LayerMask.NameToLayer("Obstacle"), 1, 1);
		Build.Obj("Peak", null, -4, 0).Box(LayerMask.NameToLayer("Mountain"), 1, 1);
		Host.Frame();
		foreach (Castle castle in c) castle.otherCastles.Clear();
		TestWorld.Master();
		// The obstacle stops walking but not shooting, while the mountain stops the shot. The
		// c[2]-c[3] link along y = -2 crosses neither.
		Assert.False(Link(c[0], c[1]).canWalk);
		Assert.True(Link(c[0], c[1]).canShoot);
		Assert.False(Link(c[0], c[2]).canShoot);
		Assert.True(Link(c[2], c[3]).canWalk);
	}

	[Fact]
	public void ADragSendsKnightsThatCaptureTheTargetUnlessAnObstacleBlocksTheWay()
	{
		Castle[] c = Arena((Factions.Green, -3, 1), (Factions.Gray, 3, 1), (Factions.Gray, -3, -3), (Factions.Red, 7, -4));
		// The wall at y = -1 lies between c[0] at y = 1 and c[2] at y = -3. The InfoBox below sits
		// at -0.75, which is 0.25 above the wall's centre, half of the 0.5 given to Box.
		Build.Obj("Wall", null, -3, -1).Box(LayerMask.NameToLayer("Obstacle"), 2, 0.5f);
		Game.Wait(1);
		c[0].knightCount = 40;
		c[1].knightCount = 5;
		c[2].knightCount = 5;

		DragBetween(c[0].transform.position, c[2].transform.position);
		Assert.Empty(c[0].knightStreams);
		GameObject info = GameObject.Find("InfoBox(Clone)");
		Assert.Equal(-0.75f, info.transform.position.y, 2);

		// c[1] at (3, 1) shares c[0]'s row, above the wall, so this drag does make a stream.
		DragBetween(c[0].transform.position, c[1].transform.position);
		KnightStream stream = Assert.Single(c[0].knightStreams);
		Assert.Same(c[1], stream.targetCastle);
		Game.Wait(20);
		Assert.True(stream.targetReached);
		Assert.InRange(c[1].knightCount, 1, 14);
		// The loop waits at most 40 more seconds and stops as soon as the capture happens.
		for (int i = 0; i < 40 && c[1].faction != Factions.Green; i++) Game.Wait(1);
		Assert.Equal(Factions.Green, c[1].faction);
		Assert.Contains(c[1], GameMaster.instance.GetFactionCastles(Factions.Green));
	}

	[Fact]
	public void ASwipeAcrossAGreenStreamSendsThePartBehindHomeAndThePartAheadOn()
	{
		Castle[] c = Arena((Factions.Green, -4, 0), (Factions.Gray, 4, 0), (Factions.Red, 7, -4));
		Game.Wait(1);
		c[0].knightCount = 40;
		c[1].knightCount = 50;
		DragBetween(c[0].transform.position, c[1].transform.position);
		KnightStream stream = c[0].knightStreams[0];
		Game.Wait(10);
		int sent = stream.knights.Count;
		Vector3 middle = stream.knights[sent / 2].transform.position;
		// The swipe runs vertically through the middle knight, from 1 unit above to 1 unit below.
		// It crosses the horizontal stream between the two castles at y = 0.
		DragBetween(middle + Vector3.up, middle - Vector3.up);

		Assert.Empty(c[0].knightStreams);
		Assert.Equal(KnightStreamModes.Cutted, stream.mode);
		// The part behind the cut becomes a separate stream object heading home. No knight is lost
		// or duplicated: the two streams' counts add up to the number sent.
		KnightStream home = GameObject.Find("KnightStreamStart").GetComponent<KnightStream>();
		Assert.Equal(sent, stream.knights.Count + home.knights.Count);
		Assert.InRange(stream.knights.Count, 1, sent - 1);
		Knight[] returning = home.knights.ToArray();
		// lowest keeps the smallest garrison seen over 15 s, showing that the part still ahead
		// reached c[1] and reduced it. home then converts to false as a destroyed object, and its
		// knights end inactive.
		int target = c[1].knightCount, lowest = target;
		for (int i = 0; i < 30; i++)
		{
			Game.Wait(0.5f);
			lowest = System.Math.Min(lowest, c[1].knightCount);
		}
		Assert.False(home);
		Assert.All(returning, k => Assert.False(k.gameObject.activeSelf));
		Assert.True(lowest < target);
	}

	[Fact]
	public void CastlesBreedToTheirCapAndPayGoldAndMinesPayTheirOwner()
	{
		Castle[] c = Arena((Factions.Green, -4, 0), (Factions.Green, 4, 0), (Factions.Red, 0, 3));
		c[1].isGoldMine = true;
		c[1].castleTypeIndex = c[1].startCastleType = (int)CastleTypes.Gold;
		Game.Wait(1);
		// 48 knights reach the cap of 50 within 3.8 s, and the mine castle's 100 stays at 100.
		c[0].knightCount = 48;
		c[1].knightCount = 100;
		Game.Wait(3.8f);
		Assert.Equal(50, c[0].knightCount);
		Assert.Equal(100, c[1].knightCount);
		// The mine pays 1 every 1 / (1 * 100 / 100) s: 3 or 4 so far; the castle's first 5 s tick adds 1.
		Assert.InRange(Settings.money, 3, 4);
		Game.Wait(0.4f);
		Assert.InRange(Settings.money, 5, 6);
		Assert.Contains(Object.FindObjectsOfType(typeof(GoldGenerated)).Cast<GoldGenerated>(), g => g.numbers[0].activeSelf);
		Assert.Equal(1, GameMaster.instance.GetMoney(Factions.Red));
		Assert.Equal(Settings.money.ToString(), Game.Shown(GameObject.Find("GameMaster/Money/DisplayNumber").GetComponent<DisplayNumber>()));

		GameObject mine = Build.Obj("Mine", null);
		// A standalone Mine with rate 4 is given to Red, whose money then climbs from 1 into
		// 13..17 within one second.
		mine.AddComponent<Mine>().generationRate = 4;
		mine.GetComponent<Mine>().faction = Factions.Red;
		Game.Wait(1);
		Assert.InRange(GameMaster.instance.GetMoney(Factions.Red), 13, 17);
	}

	[Fact]
	public void ArchersShootEnemyKnightsInRange()
	{
		Castle[] c = Arena((Factions.Green, -2, 0), (Factions.Red, 3, 0));
		Game.Wait(1);
		c[0].AddArcher();
		c[1].knightCount = 50;
		c[1].CreateKnightStream(c[0].gameObject);
		Assert.NotEmpty(c[1].knightStreams);
		bool shot = false;
		// Arrows exist only briefly, so 15 s are polled in 0.1 s steps and any sighting is kept in
		// shot.
		for (int i = 0; i < 150; i++)
		{
			Game.Wait(0.1f);
			shot |= Object.FindObjectsOfType(typeof(Arrow)).Length > 0;
		}
		Assert.True(shot);
		// Three 5 s ticks of the castle's own gold; each kill by an arrow pays one more.
		Assert.True(Settings.money > 3);
	}

	[Fact]
	public void AFirstTapOnAnUpgradeShowsItsEffectAndASecondTapBuysIt()
	{
		Castle[] c = Arena((Factions.Green, -3, 0), (Factions.Gray, 3, 0), (Factions.Red, 7, -4));
		Game.Wait(1);
		// Adding 25 minus the current money sets Green's money to exactly 25, whatever the first
		// second has paid.
		GameMaster.instance.AddMoney(Factions.Green, 25 - Settings.money);
		TestWorld.Tap(c[0].transform.position);
		GameObject panel = GameObject.Find("GameMaster/Upgrades");
		Assert.NotNull(panel);
		// A stage is the first step of an upgrade row: for the name X, the path is X/X1.
		Transform Stage(string name) => panel.transform.Find(name + "/" + name + "1");
		Assert.Equal("10", Game.Shown(panel.transform.Find("KnightCnt/PriceBox/DisplayNumber").GetComponent<DisplayNumber>()));
		Assert.True(panel.transform.Find("ArcherDmg/Gray").gameObject.activeSelf);

		// A first tap on a stage only previews it: the range circle shows and the money stays at
		// 25.
		TestWorld.Tap(Stage("ArcherRng").position);
		Assert.True(c[0].nextRangeCircle.activeSelf);
		Assert.Equal(25, Settings.money);
		// A first tap on capacity shows the 75 it would give while the cap stays at 50. The second
		// tap buys it: money goes from 25 to 15 (the price of 10 shown), the cap becomes 75, the
		// castle switches to castleTypes[1], and the next price reads 20.
		TestWorld.Tap(Stage("KnightCnt").position);
		Assert.Contains("75", GameObject.Find("GameMaster/Upgrades/InfoText2").GetComponent<GUIText>().text);
		Assert.Equal(50, c[0].maxKnightCount);
		TestWorld.Tap(Stage("KnightCnt").position);
		Assert.Equal(15, Settings.money);
		Assert.Equal(75, c[0].maxKnightCount);
		Assert.True(c[0].castleTypes[1].activeSelf);
		Assert.Equal("20", Game.Shown(panel.transform.Find("KnightCnt/PriceBox/DisplayNumber").GetComponent<DisplayNumber>()));
	}

	[Fact]
	public void TheAIAttacksAndBuysUpgradesOnItsOwn()
	{
		Castle[] c = Arena((Factions.Red, -3, 0), (Factions.Gray, 3, 0), (Factions.Green, -7, 4));
		// A copy of the level generator's AI prefab is made and set to Red, the faction of c[0].
		Object.Instantiate(TestWorld.Generator.aiPrefab).GetComponent<AI>().faction = Factions.Red;
		Game.Wait(1);
		c[0].knightCount = c[2].knightCount = 50;
		c[1].knightCount = 3;
		GameMaster.instance.AddMoney(Factions.Red, 100);
		Game.Wait(4);
		Assert.NotEmpty(c[0].knightStreams);
		Assert.True(GameMaster.instance.GetMoney(Factions.Red) < 100);
		Assert.True(c[0].upgCnt > 0);
		// Up to 40 more seconds are allowed for the AI's own attacks to take the gray castle.
		for (int i = 0; i < 40 && c[1].faction == Factions.Gray; i++) Game.Wait(1);
		Assert.Equal(Factions.Red, c[1].faction);
	}

	static Castle[] CustomLevel(int seed)
	{
		TestWorld.Fresh();
		Settings.firstLevelStarted = true;
		Settings.customLevel = true;
		(Settings.numOfCastles, Settings.numOfAIs, Settings.numOfGoldMines, Settings.levelSeed) = (2, 1, 0, seed);
		Game.Start(2);
		// The computer opponent stays still, so the fight is the test's own.
		Object.Destroy(Object.FindObjectOfType<AI>().gameObject);
		return Castles();
	}

	static ResultMenu WaitForResult()
	{
		// The loop polls for up to 120 s until a ResultMenu exists, then waits 2 s more before
		// returning it.
		for (int i = 0; i < 120 && !Object.FindObjectOfType<ResultMenu>(); i++) Game.Wait(1);
		Game.Wait(2);
		return Object.FindObjectOfType<ResultMenu>();
	}

	/// <summary>
	/// Result buttons are found by name under GameMaster/ResultMenu and tapped at their world
	/// position.
	/// </summary>
	static void TapButton(string name) => TestWorld.Tap(GameObject.Find("GameMaster/ResultMenu/" + name).transform.position);

	[Fact]
	public void CapturingEveryEnemyWinsAndLosingTheLastGreenCastleLoses()
	{
		Castle[] c = CustomLevel(11);
		Castle green = c.Single(k => k.faction == Factions.Green), red = c.Single(k => k.faction == Factions.Red);
		// Castle positions are recorded so that Replay can be shown to rebuild the same map.
		string map = string.Join(";", c.Select(k => k.transform.position));
		Game.Wait(1);
		green.knightCount = 50;
		red.knightCount = 1;
		DragBetween(green.transform.position, red.transform.position);
		// The loop runs frames until the squire shows, for at most 60 s.
		for (int i = 0; i < 60 && !GameMaster.instance.squire.activeSelf; i++) Game.Wait(1);
		Assert.True(Settings.gamePaused);
		Assert.Contains(GameMaster.instance.fireworks, f => f.activeSelf);
		ResultMenu result = WaitForResult();
		Assert.True(result.playerWin);
		Assert.True(result.victory.activeSelf);
		Assert.True(result.replayButton.activeSelf && result.nextLevelBtn.activeSelf);

		TapButton("Replay");
		c = Castles();
		Assert.Equal(map, string.Join(";", c.Select(k => k.transform.position)));
		green = c.Single(k => k.faction == Factions.Green);
		red = c.Single(k => k.faction == Factions.Red);
		Game.Wait(1);
		green.knightCount = 1;
		red.knightCount = 50;
		red.CreateKnightStream(green.gameObject);
		result = WaitForResult();
		Assert.False(result.playerWin);
		Assert.True(result.defeat.activeSelf);
		Assert.True(result.restartArrow.activeSelf && result.nextLevelBtn.activeSelf);
		Assert.False(result.replayButton.activeSelf);
		// Next loads BaseScene again with a different seed than the level just lost.
		int seed = Settings.levelSeed;
		TapButton("Next");
		Assert.Equal("BaseScene", Application.loadedLevelName);
		Assert.NotEqual(seed, Settings.levelSeed);
	}

	[Fact]
	public void ThePauseButtonPausesUnlessAPopUpHoldsThePause()
	{
		Castle[] c = Arena((Factions.Green, -3, 0), (Factions.Gray, 3, 0), (Factions.Red, 7, -4));
		Game.Wait(1);
		// The same screen point is tapped both to open the pause menu and to try to close it.
		Game.Tap(1230, 677);
		Assert.True(Settings.gamePaused && Settings.pauseMenuOpen);
		int knights = c[0].knightCount;
		Game.Wait(3);
		Assert.Equal(knights, c[0].knightCount);
		TestWorld.Tap(GameObject.Find("GameMaster/PauseMenu/RoundButtons/Resume").transform.position);
		Assert.False(Settings.gamePaused || Settings.pauseMenuOpen);

		Game.Tap(1230, 677);
		// With doNotUnpause set, the closing tap still hides the menu but leaves the game paused.
		Settings.doNotUnpause = true;
		Game.Tap(1230, 677);
		Assert.False(Settings.pauseMenuOpen);
		Assert.True(Settings.gamePaused);
	}

	[Fact]
	public void StreamsThatMeetFightThroughTheAttackClipAndKilledKnightsLeaveByTheDeathClip()
	{
		Castle[] c = Arena((Factions.Green, -4, 0), (Factions.Red, 4, 0));
		Game.Wait(1);
		c[0].knightCount = c[1].knightCount = 50;
		c[0].CreateKnightStream(c[1].gameObject);
		c[1].CreateKnightStream(c[0].gameObject);
		KnightStream green = c[0].knightStreams[0], red = c[1].knightStreams[0];
		// After 7 s the two streams have met and are linked as enemies, with every knight still at
		// full health 2.
		Game.Wait(7);
		Assert.Same(red, green.enemyStream);
		Assert.All(green.knights.Concat(red.knights), k => Assert.Equal(2, k.health));
		Knight front = null;
		// Frames are stepped one at a time, for at most 60, until a knight drops to 1 health. That
		// knight's red bar is then shown, and the first knight of the opposing stream plays
		// Attack.
		for (int i = 0; i < 60 && front == null; i++)
		{
			Host.Frame();
			front = green.knights.Concat(red.knights).FirstOrDefault(k => k.health == 1);
		}
		Assert.NotNull(front);
		Assert.True(front.redBar.activeSelf);
		Assert.True((front.knightStream == green ? red : green).knights[0].anim.GetBool("Attack"));

		Knight killed = green.knights.Last();
		// KillKnight leaves the killed knight active while the death clip plays. It becomes
		// inactive only about 0.3 s later.
		c[1].KillKnight(green, green.knights.Count - 1, Factions.Red);
		Assert.True(killed.gameObject.activeSelf);
		Game.Wait(0.3f);
		Assert.False(killed.gameObject.activeSelf);
	}
}
