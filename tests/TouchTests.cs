/*
 * Checks that a tap flips the sound toggle only when it lands on it: 100 pixels to the side leaves
 * sound on, while the centre turns it off.
 */
using Example;
using UnityEngine;
using Xunit;

public class TouchTests
{
	[Fact]
	public void ATapOverAToggleFlipsItAndATapBesideItDoesNot()
	{
		TestWorld.Fresh();
		Prefabs.Build();
		Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
		GameObject toggle = Build.Button("Sound", null, 2, 1, 1, 1);
		toggle.AddComponent<SoundToggle>().offImage = Build.Obj("off", toggle.transform);
		Host.Frame();
		Vector3 at = Camera.main.WorldToScreenPoint(toggle.transform.position);

		Game.Tap(at.x + 100, at.y);
		Assert.True(Settings.soundOn);
		Game.Tap(at.x, at.y);
		Assert.False(Settings.soundOn);
	}
}
