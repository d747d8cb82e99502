// Game rules, through the game's classes: castles and a GameMaster placed from the example's
// prefabs in an idle BaseScene, in LevelGenerator's order (castles first, then the GameMaster, then a frame
// for the castles' Start).
using System;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

public class GameRuleTests
{
	/// <summary>BaseScene with nothing to generate (no level flag set) and the permanent objects.</summary>
	static void EmptyBaseScene()
	{
		TestWorld.Fresh();
		Game.Start(2);
		Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
	}

	/// <summary>A level of the given castles (a red one among them, or the player wins at once), started.</summary>
	static Castle[] Level(params (float x, float y, Factions faction, int type)[] sites)
	{
		EmptyBaseScene();
		Castle[] castles = TestWorld.Castles(sites);
		TestWorld.Master();
		Game.Wait(0.1f);
		return castles;
	}

	static void Until(Func<bool> done)
	{
		for (int i = 0; i < 900 && !done(); i++) Host.Frame();
	}

	static void Tap(GameObject g) => TestWorld.Tap(g.transform.position);

	[Fact]
	public void GameMasterListsTheOtherCastlesNearestFirstByTheWalkFromEdgeToEdge()
	{
		// Castles learn their radius in Start, which needs a GameMaster's poolers: one is there while they
		// start (it finds no castles), and the one made after them links them.
		EmptyBaseScene();
		TestWorld.Master();
		Castle[] c = TestWorld.Castles((0, 0, Factions.Green, 0), (0, -5, Factions.Red, 0), (3, 0, Factions.Gray, 0));
		Host.Frame();
		Assert.Equal(0.5f, c[0].collRadius);
		TestWorld.Master();
		Assert.Equal(new[] { (c[2], 2f), (c[1], 4f) }, c[0].otherCastles.Select(o => (o.castle, o.distance)));
	}

	static RewardedAd PlayLevelOne()
	{
		Game.Start(4);
		Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
		return TestWorld.Master().GetComponent<GameMaster>().rewardedAd;
	}

	[Fact]
	public void GameMasterSavesTheStraightPlaysSoTheThirdOneOffersFreeGoldAfterARestart()
	{
		TestWorld.Fresh();
		PlayLevelOne();
		Assert.False(PlayLevelOne().tapHereObj.activeSelf);
		Assert.Equal((4, 2), (PlayerPrefs.GetInt("LastLvl"), PlayerPrefs.GetInt("LastLvlPlays")));

		Host.Reset();
		TestWorld.Restart();
		Assert.True(PlayLevelOne().tapHereObj.activeSelf);
	}

	[Fact]
	public void AStreamReachingAHostileCastleDealsItsDamagePlusOneAndHandsOnAShownHealthBar()
	{
		Castle[] c = Level((0, 0, Factions.Green, 1), (3, 0, Factions.Gray, 1), (-5, 3, Factions.Red, 0));
		Castle green = c[0], gray = c[1];
		green.IncreaseKnightDamage(1);
		green.CreateKnightStream(gray.gameObject);
		Until(() => gray.knightCount < 75);
		// 2 + 1 takes one knight of 2 health and half the next.
		Assert.Equal(74, gray.knightCount);

		// A hit on the second knight shows its health bar for 2 s; when the next knight reaches the castle
		// (about 0.9 s later), the stats move up a place and the bar with them, for the rest of its time.
		KnightStream stream = green.knightStreams[0];
		gray.HitKnight(stream, 1, 1, Factions.Gray);
		Until(() => stream.knights[0].health < 2);
		Assert.Equal(1, stream.knights[0].health);
		Game.Wait(0.5f);
		Assert.True(stream.knights[0].greenBar.activeSelf);
	}

	[Fact]
	public void HitsPastAKnightLeaveTheNextOneTheRestOfItsHealthAndACapacityUpgradeCounts()
	{
		Castle green = Level((0, 0, Factions.Green, 1), (3, 0, Factions.Red, 0))[0];
		for (int i = 0; i < 3; i++) green.ApplyDamage(Factions.Red, 3);
		Assert.Equal(75 - 4, green.knightCount);
		Assert.Equal(4, GameMaster.instance.GetMoney(Factions.Red));

		int upgrades = green.upgCnt;
		green.IncreaseKnightCount(25);
		Assert.Equal((100, upgrades + 1), (green.maxKnightCount, green.upgCnt));
	}

	[Fact]
	public void UpgradesTappingAStageTooDearClearsTheSelectionSoItIsNotBoughtOnOneTap()
	{
		Castle green = Level((0, 0, Factions.Green, 0), (4, 0, Factions.Red, 0))[0];
		Upgrades upgrades = GameMaster.instance.upgrades;
		GameObject capacity = upgrades.knightCntUpgrades[0].gameObject, health = upgrades.knightHealthUpgrades[0].gameObject;
		GameMaster.instance.AddMoney(Factions.Green, 20);
		Tap(green.gameObject);
		Tap(capacity);
		Assert.True(upgrades.applyUpgObj.activeSelf);
		Tap(health);
		Assert.False(upgrades.applyUpgObj.activeSelf);

		GameMaster.instance.AddMoney(Factions.Green, 10);
		Tap(health);
		Assert.Equal((2, 30), (green.knightMaxHealth, Settings.money));
		Tap(health);
		Assert.Equal((3, 5), (green.knightMaxHealth, Settings.money));
	}
}
