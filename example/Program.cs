// The start (the host's part, not the game): registers the scenes in build order, runs frames, feeds
// touches and prints the screen. Commands on standard input: tap X Y, drag X1 Y1 X2 Y2, wait S, show, quit.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Example
{
	public static class Game
	{
		static bool started;

		/// <summary>Registers the scenes and the prefabs once, then loads the given scene.</summary>
		public static void Start(int scene = 0)
		{
			if (!started)
			{
				started = true;
				Host.Scenes.Add(("MainMenu", MenuScenes.MainMenu));
				Host.Scenes.Add(("LevelGenerator", MenuScenes.CustomLevel));
				Host.Scenes.Add(("BaseScene", BattleScene.Build));
				Host.Scenes.Add(("LevelMenu", MenuScenes.LevelMenu));
				for (int i = 1; i <= Settings.levelCount; i++)
				{
					string level = i.ToString();
					Host.Scenes.Add((level, () => Debug.Log("Level " + level + " is an authored scene: its content is not in this repository")));
				}
				Host.Scenes.Add(("Tutorial", MenuScenes.Tutorial));
			}
			Prefabs.Build();
			Host.LoadScene(scene);
			Host.Frame();
		}

		public static void Tap(float x, float y)
		{
			Host.Frame(new Touch(TouchPhase.Began, new Vector2(x, y)));
			Host.Frame(new Touch(TouchPhase.Ended, new Vector2(x, y)));
		}

		/// <summary>A drag moves over ten frames between its began and ended touches.</summary>
		public static void Drag(float x1, float y1, float x2, float y2)
		{
			Host.Frame(new Touch(TouchPhase.Began, new Vector2(x1, y1)));
			for (int i = 1; i <= 10; i++)
				Host.Frame(new Touch(TouchPhase.Moved, Vector2.Lerp(new Vector2(x1, y1), new Vector2(x2, y2), i / 10f)));
			Host.Frame(new Touch(TouchPhase.Ended, new Vector2(x2, y2)));
		}

		public static void Wait(float seconds) => Host.Run(seconds);

		static string At(Vector3 world)
		{
			Vector3 p = Camera.main ? Camera.main.WorldToScreenPoint(world) : world;
			return $"({p.x:F0}, {p.y:F0})";
		}

		/// <summary>The number a DisplayNumber shows, read from the names of its digit sprites.</summary>
		public static string Shown(DisplayNumber display) => string.Concat(display.GetComponentsInChildren<SpriteRenderer>()
			.Where(r => r.gameObject != display.gameObject && r.sprite)
			.OrderBy(r => r.transform.position.x).Select(r => r.sprite.name));

		static string Name(Castle c) => c.transform.parent?.name ?? c.name;

		/// <summary>What the screen holds: touch targets, castles, knight streams, info boxes, numbers, texts and the gold.</summary>
		public static string Show()
		{
			var text = new StringBuilder("scene " + Application.loadedLevelName + "\n");
			foreach (Castle c in UnityEngine.Object.FindObjectsOfType(typeof(Castle)).Cast<Castle>())
				text.AppendLine($"castle {Name(c)} {c.faction}{(c.isGoldMine ? " gold mine" : "")} knights {c.knightCount} at {At(c.transform.position)}");
			// A stream's head is its own position; a part cut off to go home has no target.
			foreach (KnightStream s in UnityEngine.Object.FindObjectsOfType(typeof(KnightStream)).Cast<KnightStream>())
				text.AppendLine($"stream {Name(s.castle)} {(s.targetCastle ? "to " + Name(s.targetCastle) : "cut")} knights {s.knights.Count} at {At(s.transform.position)}");
			foreach (GameObject g in UnityEngine.Object.FindObjectsOfType(typeof(GameObject)).Cast<GameObject>().Where(g => g.name == "InfoBox(Clone)"))
				text.AppendLine($"info box at {At(g.transform.position)}");
			foreach (Collider2D c in UnityEngine.Object.FindObjectsOfType(typeof(Collider2D)).Cast<Collider2D>().Where(c => c.enabled && c.gameObject.layer == Build.UI))
				text.AppendLine($"target {c.name} at {At(c.transform.position)}");
			foreach (DisplayNumber d in UnityEngine.Object.FindObjectsOfType(typeof(DisplayNumber)).Cast<DisplayNumber>().Where(d => Shown(d) != ""))
				text.AppendLine($"number {(d.transform.parent ? d.transform.parent.name + "/" : "")}{d.name}: {Shown(d)} at {At(d.transform.position)}");
			foreach (GUIText t in UnityEngine.Object.FindObjectsOfType(typeof(GUIText)).Cast<GUIText>().Where(t => t.text != ""))
				text.AppendLine($"text {t.name}: {t.text}");
			if (GameMaster.instance) text.AppendLine("gold " + GameMaster.instance.GetMoney(Factions.Green));
			return text.ToString();
		}

		public static void Main()
		{
			Start();
			Console.Write(Show());
			string line;
			while (!Application.quitRequested && (line = Console.ReadLine()) != null)
			{
				string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
				if (w.Length == 0) continue;
				float[] n = w.Skip(1).Select(s => float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float f) ? f : 0).ToArray();
				switch (w[0])
				{
					case "tap" when n.Length == 2: Tap(n[0], n[1]); break;
					case "drag" when n.Length == 4: Drag(n[0], n[1], n[2], n[3]); break;
					case "wait" when n.Length == 1: Wait(n[0]); break;
					case "show": Console.Write(Show()); break;
					// The device asks the game to close: the game answers with its confirmation.
					case "quit": Host.RequestQuit(); Host.Frame(); break;
					default: Console.WriteLine("commands: tap X Y | drag X1 Y1 X2 Y2 | wait S | show | quit"); break;
				}
			}
		}
	}
}
