// The start (the host's part, not the game): builds the menu scenes' objects (MainMenu, LevelMenu, the
// custom-level screen LevelGenerator, Tutorial) and the free-gold offer, as their scripts in src/ look
// them up. World units: 72 screen pixels each, the screen centre (640, 360) at world (0, 0).
using System;
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static class MenuScenes
	{
		/// <summary>A button that grows and clicks while touched.</summary>
		static GameObject Btn(string name, Transform parent, float x, float y, float w = 1.2f, float h = 0.6f)
		{
			GameObject b = Button(name, parent, x, y, w, h);
			b.Add<AudioSource>();
			b.Add<ButtonSound>(s => { s.buttonDownSound = new AudioClip("ButtonDown", 0.2f); s.buttonUpSound = new AudioClip("ButtonUp", 0.2f); });
			b.Add<ButtonGrow>(g => g.scaleMultiplier = 1.2f);
			return b;
		}

		/// <summary>A button that calls the receiver's method (CallFuncOnClick).</summary>
		static GameObject Call(string name, Transform parent, float x, float y, GameObject receiver, string func, float w = 1.2f, float h = 0.6f)
		{
			GameObject b = Btn(name, parent, x, y, w, h);
			b.Add<CallFuncOnClick>(c => { c.receiverObj = receiver; c.receiverFunc = func; });
			return b;
		}

		static GameObject Load(string name, Transform parent, float x, float y, string scene, float w = 1.2f, float h = 0.6f)
		{
			GameObject b = Btn(name, parent, x, y, w, h);
			b.Add<LoadSceneButton>(l => l.SceneToLoad = scene);
			return b;
		}

		/// <summary>The back button, pinned to the top-left corner: screen (72, 677).</summary>
		static GameObject Back(string scene) => Load("Back", null, -7.89f, 4.4f, scene).Also(b => b.Add<SetPosition>(p => { p.pos = SetPosition.Positions.topLeft; p.xOffset = 1; p.yOffset = -0.6f; }));

		/// <summary>Blank art that says what it shows, so the printed screen tells it (e.g. an off image).</summary>
		static GameObject Label(string name, Transform parent, string text, float x = 0, float y = 0) => Art(name, parent, x, y).Also(g => g.Add<GUIText>(t => t.text = text));

		/// <summary>The scroll Animator on the script's object: "Open" while Open is set (as it is at start), "Close"
		/// while Close is, each ending with AnimEventTriggered. Each clip lasts one frame at the game's 30 fps, so a
		/// menu is up on the scene's first frame.</summary>
		static Animator Scroll(MonoBehaviour script)
		{
			const float time = 1 / 30f;
			Animator a = script.gameObject.Animate(
				Clip("Open", time, false, "Open", 1, Event(time, "AnimEventTriggered")),
				Clip("Close", time, false, "Close", 1, Event(time, "AnimEventTriggered")));
			a.trueAtStart.Add("Open");
			return a;
		}

		static void Clouds(params float[] ys)
		{
			for (int i = 0; i < ys.Length; i++) Art("Cloud" + (i + 1), null, -6 + 7 * i, ys[i]).Add<CloudMover>(c => c.speed = 0.01f);
		}

		/// <summary>Main panel: RandomLevel (640, 504), Levels (640, 432), CustomLevel (640, 360), Tutorial (640, 288),
		/// CreditsButton (640, 216), Sound (208, 72), Music (316, 72), Talk (424, 72), Link (1072, 72).
		/// Credits panel: CreditsBack (640, 144). Exit confirmation: Yes (532, 144), No (748, 144).</summary>
		public static void MainMenu()
		{
			Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
			GameObject script = Obj("MainMenuScript", null);
			GameObject main = script.Child("MainPanel"), credits = script.Child("Credits");
			script.Add<MainMenu>(m => { m.mainMenu = main; m.credits = credits; m.scrollAnim = Scroll(m); });

			GameObject glow = Art("Glow", main.transform).Inactive();
			GameObject random = Btn("RandomLevel", main.transform, 0, 2, 3, 0.8f);
			random.Add<RandomLevelButton>();
			GameObject[] big = {
				random,
				Load("Levels", main.transform, 0, 1, "LevelMenu", 3, 0.8f),
				Load("CustomLevel", main.transform, 0, 0, "LevelGenerator", 3, 0.8f),
				Load("Tutorial", main.transform, 0, -1, "Tutorial", 3, 0.8f),
				Btn("CreditsButton", main.transform, 0, -2, 3, 0.8f).Also(b => b.Add<MenuButton>(m => m.menu = Menus.Credits)) };
			foreach (GameObject b in big) b.Add<ButtonGlow>(g => g.glow = glow);
			GameObject sound = Btn("Sound", main.transform, -6, -4);
			sound.Add<SoundToggle>(t => t.offImage = Label("SoundOff", sound.transform, "sound off").Inactive());
			GameObject music = Btn("Music", main.transform, -4.5f, -4);
			music.Add<SoundToggle>(t => { t.isMusicToggle = true; t.offImage = Label("MusicOff", music.transform, "music off").Inactive(); });
			GameObject talk = Btn("Talk", main.transform, -3, -4);
			talk.Add<TalkToggle>(t => t.offImage = Label("TalkOff", talk.transform, "talk off").Inactive());
			Btn("Link", main.transform, 6, -4).Add<OpenUrl>(u => u.url = "https://example.com/castles-and-knights");

			Label("CreditsText", credits.transform, "Credits", 0, 1);
			Btn("CreditsBack", credits.transform, 0, -3).Add<MenuButton>(m => m.menu = Menus.MainMenu);

			GameObject exit = Obj("ExitButtonHandler", null);
			GameObject confirm = Label("ExitConfirm", exit.transform, "Quit the game?").Z(-3).Inactive();
			exit.Add<ExitButtonHandler>(e => e.confirmMessage = confirm);
			Call("Yes", confirm.transform, -1.5f, -3, exit, "QuitApplication");
			Call("No", confirm.transform, 1.5f, -3, exit, "DoNotQuit");

			Obj("Banner", null).Add<MenuBannerAd>();
			Clouds(3.6f, 2.8f);
		}

		/// <summary>LevelsMenu builds 3 pages of 8 x 5 level buttons at Start: button n (1..40 on page 1) at
		/// x = 197.5 + 126.4 * ((n-1) % 8), y = 571.2 - 98.4 * ((n-1) / 8). NextPage (1260, 360), PrevPage (20, 360),
		/// Back (72, 677), the free-gold offer FreeGold (1173, 662).</summary>
		public static void LevelMenu()
		{
			Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
			// The level-button prefab, kept under an inactive holder so its copies are active.
			GameObject button = Btn("LevelButton", Obj("Templates", null).Inactive().transform, 0, 0, 1.4f, 1);
			button.Add<LevelButton>(l => {
				l.unlockedButton = Art("Unlocked", button.transform);
				l.lockedButton = Art("Locked", button.transform);
				l.displayNumber = Number("DisplayNumber", button.transform);
			});

			GameObject menu = Obj("LevelsMenu", null);
			LevelsMenu levels = menu.Add<LevelsMenu>(l => { l.spawnPos = menu.Child("SpawnPos").transform; l.levelButton = button; });
			levels.nextPageArrow = Btn("NextPage", null, 8.89f, 0, 1.6f, 1.2f).Also(b => b.Add<ChangePage>(c => { c.forward = true; c.lvlMenu = levels; }));
			levels.prevPageArrow = Btn("PrevPage", null, -8.89f, 0, 1.6f, 1.2f).Also(b => b.Add<ChangePage>(c => c.lvlMenu = levels));

			Back("MainMenu");
			FreeGoldOffer(null);
			Obj("Banner", null).Add<MenuBannerAd>();
			Art("AdPlaceholder", null, -8.89f, -5).Add<AdPlaceholder>();
			Clouds(4.4f);
		}

		/// <summary>The free-gold offer (RewardedAd) at (x, y) in a holder "FreeGoldOffer" under the parent (GameMaster
		/// deactivates that holder in BaseScene), with its pop-ups around the parent's origin: BlackBox (full screen,
		/// z -1, eats touches), the offer at z -2, the panels at z -3, each panel's button at parent (0, -1.5), screen
		/// (640, 252) for a parent at the origin: TapHereOK, InfoNext1..3, AdFailedOK, LimitOK, NextActionOK, RewardOK
		/// (shown when the reward is added). Returns the offer.</summary>
		public static GameObject FreeGoldOffer(Transform parent, float x = 7.4f, float y = 4.2f)
		{
			Transform holder = Obj("FreeGoldOffer", parent).transform;
			GameObject offer = Button("FreeGold", holder, x, y, 1.6f, 1).Z(-2);
			Art("Gold", offer.transform, -0.4f);
			Art("freeGold", offer.transform, 0.3f);
			offer.Animate(Clip("FreeGoldPulse", 1, true));
			// Tapping the offer again first clears the last reward's number and sound.
			DeactivateObjsOnClick clear = offer.Add<DeactivateObjsOnClick>();
			RewardedAd ad = offer.Add<RewardedAd>();
			ad.nextLevelGoldDisplay = Number("NextLevelGold", offer.transform, 0, -0.8f);
			ad.blackBox = Button("BlackBox", holder, 0, 0, 17.8f, 10).Z(-1).Inactive();

			GameObject Panel(string name, string button, string func) {
				GameObject p = Art(name, holder).Z(-3).Inactive();
				if (button != null) Call(button, p.transform, 0, -1.5f, offer, func);
				return p;
			}
			ad.tapHereObj = Panel("TapHere", "TapHereOK", "TapHereOKClicked");
			ad.freeGoldInfo = new[] { 1, 2, 3 }.Each(i => Panel("FreeGoldInfo" + i, "InfoNext" + i, "ActivateNextInfo"));
			ad.adFailedObj = Panel("AdFailed", "AdFailedOK", "HideAdFailed");
			ad.limitReachedObj = Panel("LimitReached", "LimitOK", "HideLimitReached");
			ad.nextActionObj = Panel("NextAction", "NextActionOK", "HideNextAction");

			GameObject reward = ad.randomRewardObj = Panel("RandomReward", null, null);
			reward.Add<AudioSource>(s => s.clip = new AudioClip("RewardTick", 0.1f));
			GameObject add = reward.Child("AddGold", 0, -0.8f).Inactive();
			Number("DisplayNumber", add.transform);
			PlaySound sound = Sound("RewardSound", reward.transform);
			sound.playOnEnable = sound.deactivateAtEnd = true;
			sound.gameObject.Inactive();
			Call("RewardOK", add.transform, 0, -0.7f, offer, "ShowFreeGoldInfo");
			reward.Add<RandomReward>(r => {
				r.displayPrefab = Obj("RewardDigit", Obj("Templates", holder).Inactive().transform).Also(d => d.Add<GUIText>());
				r.numPos = reward.Child("NumPos").transform;
				r.addGoldObj = add;
				r.rewardSound = sound.gameObject;
			});
			clear.objsToDeactivate = new[] { add, sound.gameObject };
			return offer;
		}

		static T[] Each<T>(this int[] items, Func<int, T> make) => Array.ConvertAll(items, i => make(i));

		/// <summary>Castles, AIs and gold-mine counters (GUIText CastlesNum 5, AIsNum 1, MinesNum 2): CastlesMinus
		/// (496, 504), CastlesPlus (784, 504), AIsMinus (496, 396), AIsPlus (784, 396), MinesMinus (496, 288),
		/// MinesPlus (784, 288); Generate (640, 158), RandomLevel (1000, 158), Back (72, 677).</summary>
		public static void CustomLevel()
		{
			Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
			GUIText castles = Counter("Castles", 2, "5"), ais = Counter("AIs", 0.5f, "1"), mines = Counter("Mines", -1, "2");
			NumChangeButton Step(string name, GUIText text, float x, int change, int min, int max) =>
				Btn(name, text.transform.parent, x, 0).Add<NumChangeButton>(n => { n.numText = text; n.changeAmount = change; n.minNum = min; n.maxNum = max; });
			// Castles 2..15 and castles + mines at most 15 (CastlesPlus lowers the mines, MinesPlus the castles).
			NumChangeButton castlesPlus = Step("CastlesPlus", castles, 2, 1, 2, Settings.maxNumOfCastles);
			Step("CastlesMinus", castles, -2, -1, 2, Settings.maxNumOfCastles);
			NumChangeButton minesPlus = Step("MinesPlus", mines, 2, 1, 0, Settings.maxNumOfCastles);
			minesPlus.gameObject.Add<RelativeNumbers>(r => r.relativeNum = castlesPlus);
			minesPlus.gameObject.Add<CallFuncOnClick>(c => { c.receiverObj = minesPlus.gameObject; c.receiverFunc = "CheckNumbers"; });
			Step("MinesMinus", mines, -2, -1, 0, Settings.maxNumOfCastles);
			castlesPlus.relativeNum = minesPlus;
			// AIs 1..4 and at most castles - 1 (AIsPlus steps the AIs down whenever the castles drop).
			NumChangeButton aisPlus = Step("AIsPlus", ais, 2, 1, 1, Settings.maxNumOfAIs);
			aisPlus.useRelMaxNum = true;
			aisPlus.relativeNum = castlesPlus;
			Step("AIsMinus", ais, -2, -1, 1, Settings.maxNumOfAIs);

			Btn("Generate", null, 0, -2.8f, 3, 0.8f).Add<GenerateLevelButton>(g => { g.castlesText = castles; g.aisText = ais; g.goldMinesText = mines; });
			Btn("RandomLevel", null, 5, -2.8f, 2.4f, 0.8f).Add<RandomLevelButton>();
			Back("MainMenu");
		}

		/// <summary>A counter row: its number as a GUIText "&lt;name&gt;Num" placed over the row.</summary>
		static GUIText Counter(string name, float y, string start)
		{
			GameObject row = Art(name, null, 0, y);
			GameObject num = row.Child(name + "Num");
			GUIText text = num.Add<GUIText>(t => { t.text = start; t.fontSize = 24; });
			num.Add<GuiTextHandler>(h => h.thisObjPos = row.transform);
			return text;
		}

		/// <summary>Four pages (each shows "Page/PageNumber: i/4"), shown one by one behind the scroll; OK (640, 108)
		/// appears when a page is open.</summary>
		public static void Tutorial()
		{
			Prefabs.Place(Prefabs.NeedsToBeInEveryScene);
			GameObject tutorial = Obj("Tutorial", null);
			Tutorial script = tutorial.Add<Tutorial>();
			Scroll(script);
			script.tutObjs = new[] { 1, 2, 3, 4 }.Each(i => {
				GameObject page = Art("Page" + i, tutorial.transform).Inactive();
				Number("PageNumber", page.transform, 0, 3.5f).gameObject.Add<SetNumber>(s => { s.isNumSlashNum = true; s.number = i; s.secondNumber = 4; });
				return page;
			});
			script.okButton = Call("OK", tutorial.transform, 0, -3.5f, tutorial, "NextTutorial").Inactive();
		}
	}
}
