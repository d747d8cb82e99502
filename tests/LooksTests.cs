/*
 * These tests cover how the screen looks and responds, with no battle involved. Touches are fed
 * frame by frame to check button feedback. DisplayNumber, Countdown and LerpTo are built bare and
 * stepped with Game.Wait. Scene objects are checked for placement against the camera, cloud drift,
 * the banner and sprite sorting order.
 */
using Example;
using UnityEngine;
using Xunit;

public class LooksTests
{
	static Touch At(TouchPhase phase, float x, float y) => new Touch(phase, new Vector2(x, y));

	[Fact]
	public void TouchesReachTheButtonUnderTheFingerAsItGrowsGlowsAndSounds()
	{
		TestWorld.Fresh();
		Game.Start(0);
		GameObject random = GameObject.Find("RandomLevel"), glow = GameObject.Find("MainMenuScript/MainPanel").transform.Find("Glow").gameObject;
		// The touch starts over RandomLevel, which grows to 1.2, gets the glow moved onto it and
		// plays its sound.
		Host.Frame(At(TouchPhase.Began, 640, 504));
		Assert.Equal(1.2f, random.transform.localScale.x, 3);
		Assert.True(glow.activeSelf);
		Assert.Equal(random.transform.position, glow.transform.position);
		Assert.True(random.GetComponent<AudioSource>().isPlaying);
		Host.Frame(At(TouchPhase.Moved, 640, 500));
		// Moving the finger down to (640, 432) puts it over Levels, so the glow follows there and
		// RandomLevel returns to scale 1.
		Host.Frame(At(TouchPhase.Moved, 640, 432));
		Assert.Equal(1f, random.transform.localScale.x, 3);
		Assert.Equal(GameObject.Find("Levels").transform.position, glow.transform.position);
		Host.Frame(At(TouchPhase.Moved, 100, 600));
		Assert.False(glow.activeSelf);
		// Ending the touch off every button at (100, 600) loads nothing, so the scene stays
		// MainMenu.
		Host.Frame(At(TouchPhase.Ended, 100, 600));
		Assert.Equal("MainMenu", Application.loadedLevelName);
	}

	[Fact]
	public void DisplayNumberDrawsDigitsMinusForZeroAndFractions()
	{
		TestWorld.Fresh();
		DisplayNumber display = Build.Number("Number", null);
		display.SetNumber(305);
		Assert.Equal("305", Game.Shown(display));
		// Per the asserts, 305 shows at once, while 7 is read only after a frame.
		display.SetNumber(7);
		Host.Frame();
		Assert.Equal("7", Game.Shown(display));
		display.SetNumber(0);
		Assert.Equal("-", Game.Shown(display));
		display.SetNumberSlashNumber(3, 5);
		// Of two calls within one frame, the later one (3/12) is what shows after the frame.
		display.SetNumberSlashNumber(3, 12);
		Host.Frame();
		Assert.Equal("3/12", Game.Shown(display));
	}

	[Fact]
	public void CountdownCallsItsReceiverAtZero()
	{
		TestWorld.Fresh();
		GameObject receiver = Build.Obj("receiver", null);
		GameObject closed = Build.Obj("closed", receiver.transform);
		receiver.AddComponent<DeactivateObjsOnClick>().objsToDeactivate = new[] { closed };
		GameObject text = Build.Obj("Countdown", null);
		// The object stays inactive while its fields are set, so Countdown starts from 3 only once
		// it is activated.
		text.SetActive(false);
		text.AddComponent<GUIText>();
		Countdown countdown = text.AddComponent<Countdown>();
		countdown.startSeconds = 3;
		countdown.receiverObj = receiver;
		countdown.receiverFunc = "OnTouchEnded";
		text.SetActive(true);
		Assert.Equal("3", text.GetComponent<GUIText>().text);
		// At 2.1 s the text reads 1 and nothing is closed yet. At 3.1 s it reads 0, and the
		// receiver's OnTouchEnded has deactivated closed.
		Game.Wait(2.1f);
		Assert.Equal("1", text.GetComponent<GUIText>().text);
		Assert.True(closed.activeSelf);
		Game.Wait(1);
		Assert.Equal("0", text.GetComponent<GUIText>().text);
		Assert.False(closed.activeSelf);
	}

	[Fact]
	public void PlacementFollowsTheScreenAndTheCamera()
	{
		TestWorld.Fresh();
		Game.Start(3);
		Vector3 back = Camera.main.WorldToScreenPoint(GameObject.Find("Back").transform.position);
		Assert.Equal((72, 677), (Mathf.RoundToInt(back.x), Mathf.RoundToInt(back.y)));
		Transform placeholder = GameObject.Find("AdPlaceholder").transform;
		// The placeholder sits at the view's bottom-left corner: half-height times 16/9 to the
		// left and one half-height down. Its y scale is 10 / 720 * 90 = 1.25.
		Assert.Equal(new Vector3(-Camera.main.orthographicSize * 16 / 9, -Camera.main.orthographicSize, 0), placeholder.position);
		Assert.Equal(10f / 720 * 90, placeholder.localScale.y, 4);
		Transform cloud = GameObject.Find("Cloud1").transform;
		float x = cloud.position.x;
		Game.Wait(1);
		// The cloud drifts 30 * 0.01 = 0.3 units in one second.
		Assert.Equal(x + 30 * 0.01f, cloud.position.x, 3);
	}

	[Fact]
	public void SortingLerpAndBannerFollowTheirRules()
	{
		TestWorld.Fresh();
		Settings.firstLevelStarted = true;
		Game.Start(0);
		Assert.True(Assert.Single(GoogleMobileAds.Api.BannerView.Created).IsLoaded);

		GameObject tree = Build.Obj("Tree", null, 2, 1.5f);
		SpriteRenderer sprite = tree.AddComponent<SpriteRenderer>();
		tree.AddComponent<SortingOrderHandler>().usePivotPos = true;
		GameObject mover = Build.Obj("Mover", null);
		LerpTo lerp = mover.AddComponent<LerpTo>();
		lerp.start = Build.Obj("From", null, -2, 0).transform;
		lerp.target = Build.Obj("To", null, 2, 0).transform;
		lerp.speed = 0.5f;
		Game.Wait(1);
		// With usePivotPos, the tree at y = 1.5 gets order -1500, which is -1000 times its y.
		// After sorting once, the static handler disables itself.
		Assert.Equal(-1500, sprite.sortingOrder);
		Assert.False(tree.GetComponent<SortingOrderHandler>().enabled);
		// With speed 0.5, one second covers half the way from -2 to 2. Paused time adds nothing,
		// and 1.5 s more clamps it at 2.
		Assert.Equal(0, mover.transform.position.x, 1);
		Settings.gamePaused = true;
		Game.Wait(1);
		Assert.Equal(0, mover.transform.position.x, 1);
		Settings.gamePaused = false;
		Game.Wait(1.5f);
		Assert.Equal(2, mover.transform.position.x, 3);

		// A dynamic sprite left unsorted at start sorts by its bottom (the blank sprite is a unit square) every frame.
		GameObject walker = Build.Obj("Walker", null, 0, -0.5f);
		SpriteRenderer walkerSprite = walker.AddComponent<SpriteRenderer>();
		SortingOrderHandler dynamic = walker.AddComponent<SortingOrderHandler>();
		dynamic.isStatic = dynamic.setupOnStart = false;
		Host.Frame();
		// The walker's unit-square sprite has its bottom at -0.5 - 0.5 = -1, giving order -1000 *
		// -1 = 1000.
		Assert.Equal(1000, walkerSprite.sortingOrder);
	}
}
