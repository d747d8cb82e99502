// Test helpers: a fresh engine, settings and saves for each test (the engine is one static world, so
// tests run one at a time).
using System.IO;
using System.Linq;
using System.Reflection;
using ChartboostSDK;
using UnityEngine;
using UnityEngine.Advertisements;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

static class TestWorld
{
	public static readonly string PrefsFile = Path.Combine(Path.GetTempPath(), "castles-test-prefs.txt");
	static readonly FieldInfo[] settings = typeof(Settings).GetFields(BindingFlags.Public | BindingFlags.Static);
	static readonly object[] atStart = settings.Select(f => f.GetValue(null)).ToArray();

	/// <summary>A new run of the game: nothing in the scene, settings as at start, no saves, no ads.</summary>
	public static void Fresh()
	{
		Host.Reset();
		UnityEngine.Random.seed = 1;
		PlayerPrefs.path = PrefsFile;
		PlayerPrefs.DeleteAll();
		Restart();
		Chartboost.ResetForTest();
		Advertisement.readyForTest = false;
		Advertisement.resultForTest = ShowResult.Finished;
		GoogleMobileAds.Api.BannerView.Created.Clear();
	}

	/// <summary>The static settings as a new start of the program has them (the saves stay).</summary>
	public static void Restart()
	{
		for (int i = 0; i < settings.Length; i++) settings[i].SetValue(null, atStart[i]);
		PlayerPrefs.path = PrefsFile;
	}

	public static LevelGenerator Generator => Example.Prefabs.Generator.GetComponent<LevelGenerator>();

	/// <summary>The GameMaster placed from the example's prefab; it links the castles already there.</summary>
	public static GameObject Master() => Example.Prefabs.Place(Generator.gameMasterPrefab);

	/// <summary>A tap on the screen point over this world point.</summary>
	public static void Tap(Vector3 world)
	{
		Vector3 p = Camera.main.WorldToScreenPoint(world);
		Example.Game.Tap(p.x, p.y);
	}

	/// <summary>Castles of the example's prefab at these places, named and set up as LevelGenerator does
	/// (start type 1, Medium, starts full with 75 knights).</summary>
	public static Castle[] Castles(params (float x, float y, Factions faction, int type)[] sites) => sites.Select((s, i) =>
	{
		GameObject site = Object.Instantiate(Generator.castlePrefab, new Vector3(s.x, s.y, 0), Quaternion.identity);
		site.name = "Castle" + i;
		Castle castle = site.transform.Find("castle").GetComponent<Castle>();
		castle.faction = s.faction;
		castle.startCastleType = s.type;
		return castle;
	}).ToArray();
}
