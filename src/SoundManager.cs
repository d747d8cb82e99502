/*
 * Mutes all three audio channels while remembering their values, and EnableAudio restores them;
 * calling EnableAudio first sets all three to false.
 */
using UnityEngine;

public static class SoundManager {
	private static bool oldSoundOn = false;
	private static bool oldMusicOn;
	private static bool oldTalkOn;

	public static void EnableAudio () {
		Settings.soundOn = oldSoundOn;
		Settings.musicOn = oldMusicOn;
		Settings.talkOn = oldTalkOn;
	}

	public static void DisableAudio () {
		oldSoundOn = Settings.soundOn;
		oldMusicOn = Settings.musicOn;
		oldTalkOn = Settings.talkOn;
		Settings.soundOn = false;
		Settings.musicOn = false;
		Settings.talkOn = false;
	}
}
