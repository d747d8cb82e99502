// The start (the host's part, not the game): the battle prefabs under Prefabs.Root (castle, GameMaster
// with its UI, knight, archer, arrow, gold coin, sounds, AI, level pieces) and the BaseScene, which holds
// only the LevelGenerator object with its prefab fields. LevelGenerator and the scripts it spawns do the rest.
using System;
using System.Linq;
using UnityEngine;
using static Example.Build;

namespace Example
{
	public static partial class Prefabs
	{
		/// <summary>The BaseScene's LevelGenerator object, kept as a prefab with every field set.</summary>
		public static GameObject Generator;

		static readonly int Obstacle = LayerMask.NameToLayer("Obstacle"), Mountain = LayerMask.NameToLayer("Mountain"), CastleLayer = LayerMask.NameToLayer("Castle");

		/// <summary>
		/// Prefabs.Build calls this only after it has created Root and NeedsToBeInEveryScene, so
		/// everything here hangs under the inactive root and the generator's
		/// needsToBeInEveryScenePrefab reads an object that already exists.
		/// </summary>
		static partial void BuildBattle()
		{
			// The pooled prefabs come first because the GameMaster's poolers need them.
			GameObject knight = BuildKnight(), archer = BuildArcher(), arrow = Art("Arrow", Root), coin = BuildCoin();
			arrow.Add<Arrow>();
			GameObject arrowSound = Sfx("ArrowSound", Root, 0.3f, p => p.deactivateAtEnd = true);
			GameObject swoosh = Sfx("ArrowSwoosh", Root, 0.3f, p => p.deactivateAtEnd = true);
			// The array order must match PoolerNames and PoolSizes index by index: arrow to
			// ArrowPooler, coin to GoldPooler, knight to KnightPooler, archer to ArcherPooler,
			// then the two arrow sounds.
			GameObject gameMaster = BuildGameMaster(new[] { arrow, coin, knight, archer, arrowSound, swoosh });
			GameObject ai = Obj("AI", Root);
			ai.Add<AI>();
			// Generator sits under the inactive Root, so the fields set in the callback are in
			// place before any copy made by BattleScene.Build wakes.
			Generator = Obj("LevelGenerator", Root);
			Generator.Add<LevelGenerator>(l =>
			{
				l.gameMasterPrefab = gameMaster;
				l.needsToBeInEveryScenePrefab = NeedsToBeInEveryScene;
				l.castlePrefab = BuildCastle();
				l.aiPrefab = ai;
				l.streamPrefab = StreamPart("StreamPart");
				l.snowStreamPrefab = StreamPart("SnowStreamPart");
				l.bridgePrefab = BuildBridge();
				l.pillarPrefab = Art("Pillar", Root);
				// Mountain1, Mountain2 and Mountain3, each with its two colliders from
				// BuildMountain.
				l.mountainPrefabs = Enumerable.Range(1, 3).Select(i => BuildMountain("Mountain" + i)).ToArray();
				l.grassPrefabs = Arts("Grass", 2);
				l.rockPrefabs = Arts("Rock", 2);
				l.logPrefab = Art("Log", Root);
				l.stumpPrefab = Art("Stump", Root);
				l.groundPrefabs = new[] { "Ground1", "Ground2", "Ground3", "Desert", "Snow" }.Select(n => Art(n, Root)).ToArray();
				// Twelve prefabs: Tree1 to Tree7 followed by Spruce1 to Spruce5, all with the same
				// base collider.
				l.treePrefabs = Trees("Tree", 7).Concat(Trees("Spruce", 5)).ToArray();
				l.snowTreePrefabs = Trees("SnowSpruce", 3);
				l.palmTreePrefabs = Trees("Palm", 2);
			});
		}

		// ---- small helpers ----

		static GameObject[] Arts(string name, int count) => Enumerable.Range(1, count).Select(i => Art(name + i, Root)).ToArray();

		/// <summary>A sound object (PlaySound + AudioSource) with its play and end rules.</summary>
		static GameObject Sfx(string name, Transform parent, float length, Action<PlaySound> set, PlaySound.SoundType type = PlaySound.SoundType.Sound)
		{
			// Sound creates the AudioSource and a single clip of the given length. The callback
			// only changes the play and end flags before the object is returned.
			PlaySound p = Sound(name, parent, type, length);
			set(p);
			return p.gameObject;
		}

		/// <summary>A voice line or sound that plays each time it is switched on, then switches itself off.</summary>
		static GameObject Cue(string name, Transform parent, PlaySound.SoundType type = PlaySound.SoundType.Talk) =>
			Sfx(name, parent, 1, p => { p.playOnEnable = true; p.deactivateAtEnd = true; }, type).Inactive();

		/// <summary>An animated object that switches itself off (AnimEvents) at the end of its one clip.</summary>
		static GameObject OneShot(string name, Transform parent, float length, float x = 0, float y = 0)
		{
			GameObject g = Art(name, parent, x, y);
			// The one event is timed at the clip's full length, so for the gold coin (length 1)
			// DeactivateMe fires at 1 second, as the non-looping clip ends.
			g.Animate(Clip(name, length, false, null, 1, Event(length, "DeactivateMe")));
			g.Add<AnimEvents>();
			return g;
		}

		/// <summary>
		/// This returns the added component rather than the object, which is why callers reach back
		/// through .gameObject.
		/// </summary>
		static T Click<T>(string name, Transform parent, float x, float y, Action<T> set = null) where T : Component =>
			Button(name, parent, x, y).Add(set);

		// ---- the castle and what it instantiates ----

		static GameObject BuildCastle()
		{
			// The returned root is the castle prefab. It holds the tagged castle child and, beside
			// it rather than under it, the KnightCount number at 0.8 above the origin.
			GameObject root = Obj("Castle", Root);
			GameObject c = root.Child("castle");
			c.tag = "Castle";
			// The Castle layer is part of the touch manager's hitLayers mask, so a tap can find
			// this collider.
			c.layer = CastleLayer;
			c.Add<CircleCollider2D>(k => k.radius = 0.5f);
			c.Add<SortingOrderHandler>(s => { s.setupOnStart = false; s.exceptions = new string[0]; });
			Number("KnightCount", root.transform, 0, 0.8f);
			Transform t = c.transform;
			// Each (x, y) pair is local to the castle child and becomes ArcherSpawnpoint0 to
			// ArcherSpawnpoint3 in the same order.
			float[][] spawns = { new[] { -0.3f, 0.35f }, new[] { 0.3f, 0.35f }, new[] { -0.12f, 0.5f }, new[] { 0.12f, 0.5f } };
			// Seven icon spots: three down the left, three down the right and one on top. Upgrade
			// icon i takes spot i, so this table needs at least (int)UpgTypes.Count entries or the
			// indexing throws.
			float[][] icons = { new[] { -0.6f, 0.3f }, new[] { -0.65f, 0f }, new[] { -0.6f, -0.3f }, new[] { 0.6f, 0.3f }, new[] { 0.65f, 0f }, new[] { 0.6f, -0.3f }, new[] { 0f, 0.7f } };
			c.Add<Castle>(k =>
			{
				// One inactive sprite for each CastleTypes name, in enum order.
				k.castleTypes = Enum.GetNames(typeof(CastleTypes)).Select(n => Art(n, t).Inactive()).ToArray();
				k.archerSpawnpoints = spawns.Select((p, i) => Obj("ArcherSpawnpoint" + i, t, p[0], p[1]).transform).ToArray();
				// Only the first (int)UpgTypes.Count enum names get an icon, so Count itself and
				// any names after it are skipped.
				k.upgIcons = Enum.GetNames(typeof(UpgTypes)).Take((int)UpgTypes.Count).Select((n, i) => Obj(n + "Icon", t, icons[i][0], icons[i][1]).Inactive()).ToList();
				k.rangeCircle = Art("rangeCircle", t).Inactive();
				k.nextRangeCircle = Art("nextRangeCircle", t).Inactive();
				k.attackSounds = Cue("attackSounds", t);
				k.chargeSounds = Cue("chargeSounds", t);
				// Flags are parented to Root, not the castle. Each is its own prefab, 0.5 up, with
				// a FlagPole child, one per CastleTypes name.
				k.flags = Enum.GetNames(typeof(CastleTypes)).Select(n =>
				{
					GameObject flag = Art("Flag" + n, Root, 0, 0.5f);
					Art("FlagPole", flag.transform);
					return flag;
				}).ToArray();
				k.insignias = Arts("Insignia", 5);
				// It plays on start and destroys itself at the end, so each copy cleans itself up.
				k.castleCaptureSound = Sfx("CastleCaptureSound", Root, 1, p => { p.playOnStart = true; p.destroyAtEnd = true; });
			});
			return root;
		}

		// ---- pooled objects ----

		static GameObject BuildKnight()
		{
			GameObject k = Art("Knight", Root);
			// The stand-in Animator takes the first clip whose parameter holds, else the default (no parameter).
			Animator anim = k.Animate(
				Clip("KnightDead", 0.25f, false, "Dead", 1, Event(0.25f, "DeactivateKnight")),
				Clip("KnightAttack", 0.5f, true, "Attack", 1, Event(0.25f, "HitEnemyKnight")),
				Clip("KnightWalkRight", 0.5f, true));
			// KnightAnimEvents is on the object that carries the Animator, where the
			// DeactivateKnight and HitEnemyKnight events are sent. The hit falls halfway through
			// the 0.5 s attack loop.
			k.Add<KnightAnimEvents>();
			// Both health bars share one spot 0.45 above the knight and start hidden.
			GameObject red = Art("RedBar", k.transform, 0, 0.45f).Inactive();
			GameObject green = Art("GreenBar", k.transform, 0, 0.45f).Inactive();
			k.Add<Knight>(n =>
			{
				n.anim = anim;
				n.greenBar = green;
				n.redBar = red;
				n.sound = Cue("Sound", k.transform, PlaySound.SoundType.Sound);
				n.spriteRenderer = k.GetComponent<SpriteRenderer>();
			});
			return k;
		}

		static GameObject BuildArcher()
		{
			GameObject a = Obj("Archer", Root);
			// Each shooter starts hidden, loops Aim by default and plays Shoot once (0.6 s) while
			// its Shoot parameter holds.
			GameObject Shooter(string name) => Art(name, a.transform).Inactive().Also(g => g.Animate(Clip("Shoot", 0.6f, false, "Shoot"), Clip("Aim", 1, true)));
			a.Add<Archer>(r =>
			{
				r.archerSide = Art("ArcherSide", a.transform);
				// Only the back view starts inactive; the side view and idle object start switched
				// on.
				r.archerBack = Art("ArcherB", a.transform).Inactive();
				r.idleObj = Art("Idle", a.transform);
				r.shootLeftObj = Shooter("ShootLeft");
				r.shootDownObj = Shooter("ShootDown");
			});
			return a;
		}

		static GameObject BuildCoin()
		{
			GameObject coin = OneShot("GoldCoin", Root, 1);
			// Nine hidden sprites, +1 to +9, sit 0.3 to the right; numbers[k] shows k + 1.
			coin.Add<GoldGenerated>(g => g.numbers = Enumerable.Range(1, 9).Select(i => Art("+" + i, coin.transform, 0.3f).Inactive()).ToArray());
			return coin;
		}

		// ---- the GameMaster and its UI ----

		static readonly string[] PoolerNames = { "ArrowPooler", "GoldPooler", "KnightPooler", "ArcherPooler", "ArrowSoundPooler", "ArrowSwooshPooler" };
		/// <summary>
		/// For example, index 2 gives KnightPooler 20 copies of the knight.
		/// </summary>
		static readonly int[] PoolSizes = { 6, 4, 20, 4, 3, 3 };

		static GameObject BuildGameMaster(GameObject[] pooled)
		{
			GameObject gm = Obj("GameMaster", Root);
			Transform t = gm.transform;
			// (-7.6, 4.4) is the top-left corner, about screen (93, 677).
			Number("DisplayNumber", Obj("Money", t, -7.6f, 4.4f).transform);
			GameObject poolers = gm.Child("Poolers");
			for (int i = 0; i < PoolerNames.Length; i++)
			{
				int n = i;
				// isKnightPooler is true only for the child named KnightPooler.
				poolers.Child(PoolerNames[i]).Add<ObjectPooler>(p => { p.pooledObject = pooled[n]; p.pooledAmount = PoolSizes[n]; p.isKnightPooler = PoolerNames[n] == "KnightPooler"; });
			}
			DisplayNumber level = Number("DisplayNumber", Obj("Level", t, 0, 4.4f).transform);
			Upgrades upgrades = BuildUpgrades(t);

			// Placed at z -1, in front of the play field.
			GameObject pause = Button("Pause", t, 8.2f, 4.4f, 0.8f, 0.8f).Z(-1);
			// The result menu is built before PauseMenu so both PauseMenu and ResultMenu can refer
			// to it, and it is handed the pause button.
			GameObject result = BuildResultMenu(t, pause);
			GameObject menu = Obj("PauseMenu", t).Inactive();
			Transform round = Obj("RoundButtons", menu.transform, 0, -0.5f).transform;
			// Resume sends OnTouchEnded to the pause button, the same call a tap on that button
			// gets.
			Click<CallFuncOnClick>("Resume", round, -2, 0, c => { c.receiverObj = pause; c.receiverFunc = "OnTouchEnded"; });
			Click<LoadSceneButton>("Restart", round, 0, 0, b => b.loadThisLevel = true);
			Click<LoadSceneButton>("Menu", round, 2, 0, b => b.SceneToLoad = "MainMenu");
			Transform pausedText = Art("PausedText", menu.transform, 0, 1).transform;
			pause.Add<PauseMenu>(p => { p.menu = menu; p.resultMenu = result; p.upgrades = upgrades; p.roundButtons = round; p.pausedText = pausedText; });

			// The squire walks in at the end: its clip opens the result menu, then shows victory or defeat.
			GameObject squire = Art("Squire", t, -6, -3).Z(-3).Inactive();
			// At 1 s ActivateObjects switches the result menu on; 0.2 s later CallFunction sends
			// ActivateText to it.
			squire.Animate(Clip("SquireEnters", 1.5f, false, null, 1, Event(1, "ActivateObjects"), Event(1.2f, "CallFunction")));
			squire.Add<AnimEvents>(a => { a.objsToActivate = new[] { result }; a.receiverObj = result; a.receiverFunc = "ActivateText"; });

			GameObject goldMineInfo = Art("GoldMineInfo", t).Z(-3).Inactive();
			Click<CallFuncOnClick>("GoldMineInfoOK", goldMineInfo.transform, 0, -3, c => { c.receiverObj = gm; c.receiverFunc = "HideGoldMineInfo"; });
			// The offer sits at x 6.2 instead of the default 7.4, at the default height of 4.2;
			// only its RewardedAd is kept.
			RewardedAd offer = MenuScenes.FreeGoldOffer(t, 6.2f).GetComponent<RewardedAd>();

			BuildTouchManager(t, upgrades.gameObject);
			// Each banner sits at x -8.4, and its y drops by 0.5 per step in the faction's enum
			// value, starting from 3.6.
			foreach (Factions f in new[] { Factions.Red, Factions.Blue, Factions.Purple, Factions.Yellow })
				Art(f + "Banner", t, -8.4f, 3.6f - 0.5f * (int)f).Add<DisableIfNoFaction>(d => d.faction = f);

			gm.Add<GameMaster>(g =>
			{
				g.resultMenu = result.GetComponent<ResultMenu>();
				g.levelDisplay = level;
				// The mask holds both Obstacle and Mountain bits, while the touch manager's
				// obstacleLayers holds Obstacle alone.
				g.obstacleLayers = (1 << Obstacle) | (1 << Mountain);
				g.upgrades = upgrades;
				g.squire = squire;
				g.victoryShout = Cue("VictoryShout", t);
				g.defeatShout = Cue("DefeatShout", t);
				g.fireworks = Enumerable.Range(1, 3).Select(i => OneShot("Firework" + i, t, 1.2f).Inactive()).ToArray();
				// At z -2.5 the black box lies between the upgrades panel (-2) and the squire and
				// result menu (-3).
				g.blackBox = Art("BlackBox", t).Z(-2.5f).Inactive();
				g.rewardedAd = offer;
				g.goldMineInfo = goldMineInfo;
			});
			return gm;
		}

		static GameObject BuildResultMenu(Transform parent, GameObject pause)
		{
			GameObject r = Obj("ResultMenu", parent).Z(-3).Inactive();
			Transform t = r.transform;
			// (-3, -1.5) is screen (424, 252).
			Click<LoadSceneButton>("Menu", t, -3, -1.5f, b => b.SceneToLoad = "MainMenu");
			// Restart and Replay share the spot (-1, -1.5) and both start hidden; either one
			// reloads the current level.
			GameObject restart = Click<LoadSceneButton>("Restart", t, -1, -1.5f, b => b.loadThisLevel = true).gameObject.Inactive();
			GameObject replay = Click<LoadSceneButton>("Replay", t, -1, -1.5f, b => b.loadThisLevel = true).gameObject.Inactive();
			GameObject next = Click<NextRandomLevel>("Next", t, 3, -1.5f).gameObject.Inactive();
			// No SceneToLoad is set on Continue here.
			GameObject cont = Click<LoadSceneButton>("Continue", t, 1, -1.5f).gameObject.Inactive();
			r.Add<ResultMenu>(m =>
			{
				m.restartArrow = restart;
				m.replayButton = replay;
				m.nextLevelBtn = next;
				m.continueButton = cont;
				m.victory = Art("Victory", t, 0, 1).Inactive();
				m.defeat = Art("Defeat", t, 0, 1).Inactive();
				m.buyFullVersion = Art("BuyFullVersion", t, 0, -3).Inactive();
				m.pauseButton = pause;
			});
			return r;
		}

		static readonly string[] UpgradeInfo = { "One more archer", "Archers hit harder", "Archers shoot farther", "Archers shoot faster", "Knights hit harder", "Room for more knights", "Knights last longer" };
		/// <summary>
		/// Both tables follow UpgTypes order. Stage j (counting from 0) costs FirstPrice * (j + 1),
		/// so the third column costs 10, 20, 30, 40 and 50, which is 150 for all five.
		/// </summary>
		static readonly int[] FirstPrice = { 20, 30, 10, 20, 30, 10, 25 };

		/// <summary>The panel: per category a column with its stages (UI buttons, 5 each), highlight,
		/// grey and lock images and a price box holding a DisplayNumber.</summary>
		static Upgrades BuildUpgrades(Transform parent)
		{
			GameObject panel = Obj("Upgrades", parent).Z(-2).Inactive();
			Transform t = panel.transform;
			string[] names = Enum.GetNames(typeof(UpgTypes)).Take((int)UpgTypes.Count).ToArray();
			var stages = new Upgrade[names.Length][];
			// Four parallel arrays, one entry per column, handed to Upgrades in column order.
			GameObject[] upg = new GameObject[names.Length], gray = new GameObject[names.Length], locks = new GameObject[names.Length], prices = new GameObject[names.Length];
			for (int i = 0; i < names.Length; i++)
			{
				int n = i;
				// Columns sit at x = (i - 3) * 0.9, so seven columns run from -2.7 to 2.7 around
				// the panel centre.
				Transform col = Obj(names[i], t, (i - 3) * 0.9f, 0).transform;
				upg[i] = Art("Available", col).Inactive();
				gray[i] = Art("Gray", col).Inactive();
				locks[i] = Art("Lock", col).Inactive();
				prices[i] = Art("PriceBox", col, 0, -0.6f).Inactive();
				Number("DisplayNumber", prices[i].transform);
				// All five stage buttons share the column origin, start hidden and are 0.8 by 0.8.
				stages[i] = Enumerable.Range(0, 5).Select(j => Button(names[n] + (j + 1), col, 0, 0, 0.8f, 0.8f).Inactive().Add<Upgrade>(u =>
				{
					u.description = UpgradeInfo[n];
					u.upgSound = new AudioClip("Upgrade", 0.5f);
					u.price = FirstPrice[n] * (j + 1);
					// Each stage sets exactly one effect field, the same value at every stage of a
					// column: for example archerRange is 0.3 and maxKnightCount is 25. Any index
					// not listed falls through to knightHealth.
					switch ((UpgTypes)n)
					{
						case UpgTypes.ArcherCnt: u.addArcher = true; break;
						case UpgTypes.ArcherDmg: u.archerDamage = 1; break;
						case UpgTypes.ArcherRng: u.archerRange = 0.3f; break;
						case UpgTypes.ArcherFireR: u.archerFireRate = 0.25f; break;
						case UpgTypes.KnightDmg: u.knightDamage = 1; break;
						case UpgTypes.KnightCnt: u.maxKnightCount = 25; break;
						default: u.knightHealth = 1; break;
					}
				})).ToArray();
			}
			GameObject info = Art("UpgradeInfo", t, 0, 1.2f).Inactive();
			// These text objects are empty GUIText holders directly under the panel, starting
			// hidden.
			GameObject Text(string name) => Obj(name, t).Inactive().Also(g => g.Add<GUIText>());
			return panel.Add<Upgrades>(u =>
			{
				// The stage arrays are read back by UpgTypes index, which matches the column index
				// i only because the names came from that same enum.
				u.archerCntUpgrades = stages[(int)UpgTypes.ArcherCnt]; u.archerDmgUpgrades = stages[(int)UpgTypes.ArcherDmg]; u.archerRngUpgrades = stages[(int)UpgTypes.ArcherRng]; u.archerFireRUpgrades = stages[(int)UpgTypes.ArcherFireR];
				u.knightDmgUpgrades = stages[(int)UpgTypes.KnightDmg]; u.knightCntUpgrades = stages[(int)UpgTypes.KnightCnt]; u.knightHealthUpgrades = stages[(int)UpgTypes.KnightHealth];
				u.upgObjs = upg; u.grayObjs = gray; u.locks = locks; u.priceBoxes = prices;
				u.applyUpgObj = Art("Apply", t).Inactive();
				u.infoBox = info;
				// The two text anchors sit 0.2 above and 0.2 below the info box centre, which
				// itself is 1.2 above the panel.
				u.infoTextPos1 = Obj("TextPos1", info.transform, 0, 0.2f).transform;
				u.infoTextPos2 = Obj("TextPos2", info.transform, 0, -0.2f).transform;
				u.infoText1 = Text("InfoText1");
				u.infoText2 = Text("InfoText2");
				u.upgAudioSource = panel.Add<AudioSource>();
			});
		}

		static void BuildTouchManager(Transform parent, GameObject upgrades)
		{
			GameObject g = Obj("GameSceneTouchManager", parent);
			// The drag arrow is a prefab under Root made of a line and a Tip, with no sprite of
			// its own.
			GameObject arrow = Obj("DragArrow", Root);
			Art("line", arrow.transform);
			Art("Tip", arrow.transform);
			GameObject infoBox = Art("InfoBox", Root);
			// Unlike OneShot, whose event is DeactivateMe, this clip ends with DestroyMe at 1.5 s.
			infoBox.Animate(Clip("InfoBox", 1.5f, false, null, 1, Event(1.5f, "DestroyMe")));
			infoBox.Add<AnimEvents>();
			// The highlights are hidden children of the manager, each looping a 1 s clip.
			GameObject Highlight(string name) => Art(name, g.transform).Inactive().Also(h => h.Animate(Clip(name, 1, true)));
			g.Add<GameSceneTouchManager>(m =>
			{
				m.arrowPrefab = arrow;
				m.cutLinePrefab = Art("CutLine", Root);
				m.highlight = Highlight("Highlight");
				m.blockedHighlight = Highlight("BlockedHighlight");
				m.cutSound = Sfx("CutSound", Root, 0.5f, p => { p.playOnStart = true; p.destroyAtEnd = true; });
				// Taps test the Castle and UI layers; drags test Obstacle alone.
				m.hitLayers = (1 << CastleLayer) | (1 << UI);
				m.obstacleLayers = 1 << Obstacle;
				m.infoBox = infoBox;
				m.upgradesObj = upgrades;
				m.upgOffsetX = 3.3f;
				m.upgOffsetTop = 0.6f;
				m.upgOffsetBottom = 1;
				m.castleSelectedSound = Cue("CastleSelectedSound", g.transform);
			});
		}

		// ---- level pieces ----

		/// <summary>One stretch of water, flowing along -up: its collider "Stream" and "StreamEnd" at the far end.
		/// Long stretches and a narrow bridge deck (below) keep two bridges from straddling one joint between
		/// stretches, which the generator cannot cut around (LevelGenerator.cs:1655).</summary>
		static GameObject StreamPart(string name)
		{
			// With length 4, the collider is 0.55 wide and 4 long, offset by -2, so it spans local
			// y 0 to -4, ending exactly at StreamEnd.
			const float length = 4;
			GameObject s = Obj(name, Root);
			Art("Stream", s.transform).Box(Obstacle, 0.55f, length, 0, -length / 2);
			Obj("StreamEnd", s.transform, 0, -length);
			return s;
		}

		/// <summary>A bridge deck along its up axis (the way across), with its corners.</summary>
		static GameObject BuildBridge()
		{
			GameObject b = Art("Bridge", Root);
			// The corners at ±0.05 and ±0.25 mark a deck 0.1 wide and 0.5 long.
			foreach (var (name, x, y) in new[] { ("TopL", -0.05f, 0.25f), ("TopR", 0.05f, 0.25f), ("BottomL", -0.05f, -0.25f), ("BottomR", 0.05f, -0.25f) })
				Obj(name, b.transform, x, y);
			return b;
		}

		/// <summary>A mountain: it blocks walking (Obstacle) and shooting (Mountain), inside the generator's footprint.</summary>
		static GameObject BuildMountain(string name)
		{
			GameObject m = Art(name, Root);
			// Box also sets the layer: the base (Obstacle) covers y 0.05 to 0.55, and the Peak
			// child (Mountain) is 0.6 by 0.4 centred at y 0.35.
			m.Box(Obstacle, 0.9f, 0.5f, -0.05f, 0.3f);
			m.Child("Peak").Box(Mountain, 0.6f, 0.4f, -0.05f, 0.35f);
			return m;
		}

		/// <summary>
		/// Only the trunk's base blocks: 0.2 wide, spanning y 0.02 to 0.18, on the Obstacle layer.
		/// </summary>
		static GameObject[] Trees(string name, int count) =>
			Enumerable.Range(1, count).Select(i => Art(name + i, Root).Also(g => g.Box(Obstacle, 0.2f, 0.16f, 0, 0.1f))).ToArray();
	}

	public static class BattleScene
	{
		/// <summary>BaseScene: only the LevelGenerator; its Awake builds the level from Settings (randomLevel,
		/// replayLevel or customLevel with levelSeed). Castles: "Castle&lt;i&gt;/castle" (tag Castle), screen point
		/// Camera.main.WorldToScreenPoint. Pause (1230, 677); pause menu Resume (496, 302), Restart (640, 302),
		/// Menu (784, 302). A tap on a green castle opens "GameMaster/Upgrades": stage buttons "&lt;UpgTypes&gt;&lt;n&gt;"
		/// (KnightCnt1...) in a row 0.9 apart, prices 0.6 below. Result menu: Menu (424, 252), Restart or Replay
		/// (568, 252), Continue (712, 252), Next (856, 252). GoldMineInfoOK (640, 144). A blocked drag leaves
		/// "InfoBox(Clone)" at the obstacle.</summary>
		public static void Build() => Prefabs.Place(Prefabs.Generator);
	}
}
