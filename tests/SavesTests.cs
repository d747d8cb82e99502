/*
 * Checks that sound, music and level progress survive a reset of the static settings, and that
 * SoundManager mutes audio and restores it.
 */
using Example;
using UnityEngine;
using Xunit;

public class SavesTests
{
	[Fact]
	public void SettingsAndProgressSurviveASaveAndAFreshStart()
	{
		TestWorld.Fresh();
		GameObject toggle = Build.Obj("SoundToggle", null);
		GameObject offImage = Build.Obj("off", toggle.transform);
		toggle.AddComponent<SoundToggle>().offImage = offImage;
		// After a frame the off image is hidden, since sound starts on.
		Host.Frame();
		Assert.False(offImage.activeSelf);
		toggle.SendMessage("OnTouchEnded");
		Assert.False(Settings.soundOn);
		Assert.True(offImage.activeSelf);
		SaveManager.SaveLevel(7);
		// Saving 5 after 7 keeps 7, as LoadLevel shows below.
		SaveManager.SaveLevel(5);

		TestWorld.Restart();
		Assert.True(Settings.soundOn);
		// Restart put sound back on; GameStartSetup then reads the saved off state.
		Build.Obj("GameStartSetup", null).AddComponent<GameStartSetup>();
		Assert.False(Settings.soundOn);
		Assert.True(Settings.musicOn);
		Assert.Equal(7, SaveManager.LoadLevel());
	}

	[Fact]
	public void MusicFollowsItsToggleAndSoundManagerMutesAndRestores()
	{
		TestWorld.Fresh();
		Example.Game.Start(0);
		AudioSource music = GameObject.Find("NeedsToBeInEveryScene/Music").GetComponent<AudioSource>();
		Assert.True(music.isPlaying);
		Example.Game.Tap(316, 72);
		Assert.False(Settings.musicOn);
		Assert.False(music.isPlaying);
		Example.Game.Tap(316, 72);
		Assert.True(music.isPlaying);

		Settings.talkOn = false;
		SoundManager.DisableAudio();
		Host.Frame();
		Assert.False(Settings.soundOn || Settings.musicOn || Settings.talkOn);
		Assert.False(music.isPlaying);
		SoundManager.EnableAudio();
		Host.Frame();
		// Enabling restores the states from before muting, so talk stays off.
		Assert.Equal((true, true, false), (Settings.soundOn, Settings.musicOn, Settings.talkOn));
		Assert.True(music.isPlaying);
	}
}
