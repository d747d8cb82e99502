using UnityEngine;
using Xunit;

public class SavesTests
{
	[Fact]
	public void SettingsAndProgressSurviveASaveAndAFreshStart()
	{
		TestWorld.Fresh();
		GameObject toggle = TestWorld.Obj("SoundToggle");
		GameObject offImage = TestWorld.Obj("off", toggle.transform);
		toggle.AddComponent<SoundToggle>().offImage = offImage;
		Host.Frame();
		Assert.False(offImage.activeSelf);
		toggle.SendMessage("OnTouchEnded");
		Assert.False(Settings.soundOn);
		Assert.True(offImage.activeSelf);
		SaveManager.SaveLevel(7);
		SaveManager.SaveLevel(5);

		TestWorld.Restart();
		Assert.True(Settings.soundOn);
		TestWorld.Obj("GameStartSetup").AddComponent<GameStartSetup>();
		Assert.False(Settings.soundOn);
		Assert.True(Settings.musicOn);
		Assert.Equal(7, SaveManager.LoadLevel());
	}
}
