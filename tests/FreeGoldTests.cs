/*
 * Offer loads scene 3 and returns the RewardedAd on FreeGoldOffer/FreeGold. Each test then taps
 * fixed screen points, while Advertisement.readyForTest decides whether the ad plays, fails or
 * meets the limit.
 */
using Example;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class FreeGoldTests
{
	static RewardedAd Offer()
	{
		TestWorld.Fresh();
		Game.Start(3);
		return GameObject.Find("FreeGoldOffer/FreeGold").GetComponent<RewardedAd>();
	}

	[Fact]
	public void AWatchedAdSpinsARewardThatIsAddedToTheNextLevelsGoldAndSaved()
	{
		RewardedAd offer = Offer();
		Assert.True(offer.tapHereObj.activeSelf);
		Assert.True(Settings.gamePaused);
		// The point (640, 252) both opens the offer and steps through its panels; (1173, 662) asks
		// for the ad.
		Game.Tap(640, 252);
		Assert.True(Settings.freeGoldClicked);
		Assert.Equal(1, PlayerPrefs.GetInt("FreeClicked"));

		Advertisement.readyForTest = true;
		Game.Tap(1173, 662);
		Assert.True(offer.randomRewardObj.activeSelf);
		// After the 15 s wait, the reward is drawn in 49..99, saved as AdMoney, shown, and counted
		// once in rewardTimes.
		Game.Wait(15);
		int reward = Settings.adMoney;
		Assert.InRange(reward, 49, 99);
		Assert.Equal(reward, PlayerPrefs.GetInt("AdMoney"));
		Assert.Equal(reward.ToString(), Game.Shown(offer.randomRewardObj.transform.Find("AddGold/DisplayNumber").GetComponent<DisplayNumber>()));
		Assert.Equal(1, Settings.rewardTimes);

		Game.Tap(640, 252);
		Assert.True(offer.freeGoldInfo[0].activeSelf);
		// Three more taps page through the info, which marks it watched and unpauses the game.
		for (int page = 0; page < 3; page++) Game.Tap(640, 252);
		Assert.True(Settings.freeGoldInfoWatched);
		Assert.False(Settings.gamePaused);
	}

	[Fact]
	public void WithNoAdTheFailedPanelShowsAndAfterFiveRewardsTheLimitDoes()
	{
		RewardedAd offer = Offer();
		Game.Tap(640, 252);
		Game.Tap(1173, 662);
		Assert.True(offer.adFailedObj.activeSelf);
		Assert.Equal(0, Settings.adMoney);
		Game.Tap(640, 252);
		Assert.False(offer.adFailedObj.activeSelf);

		// With five rewards already counted, a ready ad shows the limit panel instead of a reward.
		Settings.rewardTimes = 5;
		Advertisement.readyForTest = true;
		Game.Tap(1173, 662);
		Assert.True(offer.limitReachedObj.activeSelf);
		Assert.False(offer.randomRewardObj.activeSelf);
	}
}
