/*
 * Sets up a level and keeps its shared state. Awake gives every tagged castle a list of all other
 * castles, sorted by edge-to-edge distance and flagged by whether the straight line between them
 * hits obstacles or mountains, and it sorts castles into per-faction lists. It also sets the
 * player's starting money from saved ad rewards, tracks replay counts and saves progress. Other
 * code reports faction changes and earnings through the public methods, and each faction change
 * checks for a win or a loss.
 */
using UnityEngine;
using System.Collections;

public class GameMaster : MonoBehaviour {
	/// <summary>
	/// Lazily cached: the first access, or any access after the cached object is destroyed,
	/// searches the scene for a GameMaster.
	/// </summary>
	private static GameMaster _instance;
	public System.Collections.Generic.List<Castle> castles = new System.Collections.Generic.List<Castle>();
	public ResultMenu resultMenu;
	public ScaleType scaleType;
	public DisplayNumber levelDisplay;
	public LayerMask obstacleLayers;
	public Upgrades upgrades;
	private DisplayNumber moneyDisplay;
	public GameObject squire;
	public GameObject victoryShout;
	public GameObject defeatShout;
	public GameObject[] fireworks;
	public GameObject blackBox;
	public RewardedAd rewardedAd;
	public GameObject goldMineInfo;

	public Sprite[] snowTrees;
	public Sprite[] desertTrees;
	public Sprite[] deadTrees;
	public Sprite[] deadSnowTrees;
	public GameObject streamSnow;
	public GameObject snowGround;
	public GameObject desertGround;
	public Sprite[] desertMountains;

	System.Collections.Generic.List<Castle> grayCastles = new System.Collections.Generic.List<Castle>();
	System.Collections.Generic.List<Castle> greenCastles = new System.Collections.Generic.List<Castle>();
	System.Collections.Generic.List<Castle> redCastles = new System.Collections.Generic.List<Castle>();
	System.Collections.Generic.List<Castle> blueCastles = new System.Collections.Generic.List<Castle>();
	System.Collections.Generic.List<Castle> purpleCastles = new System.Collections.Generic.List<Castle>();
	System.Collections.Generic.List<Castle> yellowCastles = new System.Collections.Generic.List<Castle>();

	/// <summary>
	/// Money for the computer factions lives only here and starts at zero each level; the player's
	/// Green money is kept in Settings.money.
	/// </summary>
	private int redMoney;
	private int blueMoney;
	private int purpleMoney;
	private int yellowMoney;
	
	public static GameMaster instance
	{
		get
		{
			if(_instance == null)
			{
				_instance = FindObjectOfType<GameMaster>();
			}
			return _instance;
		}
	}

	void Awake () {
		redMoney = 0;
		blueMoney = 0;
		purpleMoney = 0;
		yellowMoney = 0;
		// Requires a child at the path Money/DisplayNumber holding a DisplayNumber.
		moneyDisplay = transform.Find("Money/DisplayNumber").GetComponent<DisplayNumber>();
		squire.SetActive(false);
		// Level numbers count from the last menu scene; a scene before it gives a negative value
		// and leaves the display untouched.
		int level = Application.loadedLevel - Settings.lastMenuLevelId;
		if(level >= 0){
			levelDisplay.SetNumber(level);
		}

		Settings.scaleType = scaleType;

		// Every castle gets one entry for each other castle, so n castles produce n*(n-1) entries.
		GameObject[] castleObjs = GameObject.FindGameObjectsWithTag("Castle");
		for(int i=0; i<castleObjs.Length; i++){
			Castle castle = castleObjs[i].GetComponent<Castle>();
			for(int j=0; j<castleObjs.Length; j++)
			{
				if(i != j)
				{
					Castle other_castle = castleObjs[j].GetComponent<Castle>();
					Vector2 dir = castleObjs[j].transform.position - castleObjs[i].transform.position;

					float dist = dir.magnitude;

					// Any obstacle hit makes the route not free, and a hit on the Mountain layer
					// also clears mountainless.
					var hits = Physics2D.RaycastAll(castleObjs[i].transform.position, dir.normalized, dist, obstacleLayers.value);
					bool free = true;
					bool mountainless = true;
					foreach (var hit in hits)
					{
						if (hit.collider != null)
						{
							free = false;
							if (hit.transform.gameObject.layer == LayerMask.NameToLayer("Mountain")) 
							{
								mountainless = false;
							}
						}
					}

					// The walk runs edge to edge, so both radii are taken off.
					dist -= castle.collRadius + other_castle.collRadius;
					// For example, centres 5 apart with radii 0.5 and 0.7 store a distance of 3.8.
					castle.otherCastles.Add(new OtherCastle(castleObjs[j], other_castle, dist, free, mountainless));
					// Sorted after each add by ascending distance, so the nearest castle comes first.
					castle.otherCastles.Sort(delegate(OtherCastle x, OtherCastle y) { return x.distance.CompareTo(y.distance); });
				}
			}
			AddCastleToLists(castle);
		}
		
		// Outside the base scene, starting money is the saved ad reward, which is then cleared and
		// saved so it is spent only once.
		if(Application.loadedLevelName != "BaseScene")
		{
			Settings.money = Settings.adMoney;
			Settings.adMoney = 0;
			Settings.rewardTimes = 0;
			SaveManager.RewardReceived();
			SaveManager.SaveAdMoney();
			// A third consecutive start of the same level with no money shows the ad prompt;
			// starting a different level resets the count to 1.
			if(Settings.lastPlayedLevel == Application.loadedLevel)
			{
				Settings.lastLevelPlayCnt++;
				if(Settings.lastLevelPlayCnt == 3 && Settings.money == 0)
				{
					rewardedAd.ShowTapHere();
				}
			} 
			else
			{
				Settings.lastLevelPlayCnt = 1;
			}
		}
		else
		{
			// The base scene hides the ad interface and always starts with zero money.
			rewardedAd.transform.parent.gameObject.SetActive(false);
			Settings.money = 0;
		}
		Settings.lastPlayedLevel = Application.loadedLevel;
		SaveManager.SaveLastLevelInfo();
		moneyDisplay.SetNumber(Settings.money);
		// The flag is saved, so the gold mine info opens automatically only on the first level
		// ever started.
		if(!Settings.firstLevelStarted)
		{
			Settings.firstLevelStarted = true;
			SaveManager.FirstLevelStarted();
			ShowGoldMineInfo();
		}
	}

	public void ShowGoldMineInfo()
	{
		goldMineInfo.SetActive(true);
	}

	public void HideGoldMineInfo()
	{
		goldMineInfo.SetActive(false);
	}

	/// <summary>
	/// Green earnings refresh the money display and, when the upgrades panel is open, its setup;
	/// Gray and any faction not listed are ignored.
	/// </summary>
	public void AddMoney(Factions fac, int amount)
	{
		switch(fac)
		{
			case Factions.Green:
				Settings.money += amount;
				moneyDisplay.SetNumber(Settings.money);
				if (upgrades.gameObject.activeSelf)
				{
					upgrades.Setup();
				}
				break;
			case Factions.Red:
				redMoney += amount;
				break;
			case Factions.Blue:
				blueMoney += amount;
				break;
			case Factions.Purple:
				purpleMoney += amount;
				break;
			case Factions.Yellow:
				yellowMoney += amount;
				break;
		}
	}

	/// <summary>
	/// Gray and any faction not listed report zero.
	/// </summary>
	public int GetMoney(Factions fac)
	{
		switch(fac)
		{
			case Factions.Green:
				return Settings.money;
			case Factions.Red:
				return redMoney;
			case Factions.Blue:
				return blueMoney;
			case Factions.Purple:
				return purpleMoney;
			case Factions.Yellow:
				return yellowMoney;
			default:
				return 0;
		}
	}
	
	/// <summary>
	/// Returns the live lists, so changes made by callers alter GameMaster's own state; an unlisted
	/// faction gets the list of all castles.
	/// </summary>
	public System.Collections.Generic.List<Castle> GetFactionCastles(Factions fac)
	{
		switch(fac)
		{
			case Factions.Gray:
				return grayCastles;
			case Factions.Green:
				return greenCastles;
			case Factions.Red:
				return redCastles;
			case Factions.Blue:
				return blueCastles;
			case Factions.Purple:
				return purpleCastles;
			case Factions.Yellow:
				return yellowCastles;
			default:
				return castles;
		}
	}

	private void AddCastleToLists(Castle castle){
		castles.Add(castle);
		switch(castle.faction){
		case Factions.Gray:
			grayCastles.Add(castle);
			break;
		case Factions.Green:
			greenCastles.Add(castle);
			break;
		case Factions.Red:
			redCastles.Add(castle);
			break;
		case Factions.Blue:
			blueCastles.Add(castle);
			break;
		case Factions.Purple:
			purpleCastles.Add(castle);
			break;
		case Factions.Yellow:
			yellowCastles.Add(castle);
			break;
		}
	}
	
	/// <summary>
	/// Removes the castle from the list for castle.faction and adds it to the list for fac, so
	/// castle.faction must still hold the old faction when this is called.
	/// </summary>
	public void CastleFactionChanged(Castle castle, Factions fac){
		switch(castle.faction ){
		case Factions.Gray:
			grayCastles.Remove(castle);
			break;
		case Factions.Green:
			greenCastles.Remove(castle);
			break;
		case Factions.Red:
			redCastles.Remove(castle);
			break;
		case Factions.Blue:
			blueCastles.Remove(castle);
			break;
		case Factions.Purple:
			purpleCastles.Remove(castle);
			break;
		case Factions.Yellow:
			yellowCastles.Remove(castle);
			break;
		}
		switch (fac) {
		case Factions.Gray:
			grayCastles.Add(castle);
			break;
		case Factions.Green:
			greenCastles.Add(castle);
			break;
		case Factions.Red:
			redCastles.Add(castle);
			break;
		case Factions.Blue:
			blueCastles.Add(castle);
			break;
		case Factions.Purple:
			purpleCastles.Add(castle);
			break;
		case Factions.Yellow:
			yellowCastles.Add(castle);
			break;
		}

		CheckForGameOver();
	}

	// method to check for game over.
	private void CheckForGameOver(){
		// Loss is checked first: Green holding no castles loses; otherwise every castle being
		// Green or Gray wins, e.g. 5 castles with 3 Green and 2 Gray.
		if(greenCastles.Count == 0){
			ShowLoseText();
		}else if(greenCastles.Count+grayCastles.Count == castles.Count){
			ShowWinText();
		}
	}

	private void ShowLoseText(){
		if(Settings.talkOn){
			defeatShout.SetActive(true);
		}
		Settings.gamePaused = true;
		resultMenu.playerWin = false;
		squire.SetActive(true);
	}

	public void ShowWinText()
	{
		if(Settings.talkOn){
			victoryShout.SetActive(true);
		}
		blackBox.SetActive(true);
		StartCoroutine(ShowFireworks());
		Settings.gamePaused = true;
		resultMenu.playerWin = true;
		// Saves the number one above the current relative level, i.e. the level this win opens.
		SaveManager.SaveLevel(Application.loadedLevel - Settings.lastMenuLevelId+1);
		squire.SetActive(true);
	}
	
	/// <summary>
	/// Shows the fireworks one at a time, each on a random side in the lower half of the screen;
	/// left-side ones are mirrored with a negative x scale, and each is followed by a random 0.3 to
	/// 1.3 second wait.
	/// </summary>
	private IEnumerator ShowFireworks()
	{
		int i = 0;
		while (i < fireworks.Length)
		{
			if (Random.value < 0.5f)
			{
				fireworks[i].transform.localScale = new Vector3(-1f, 1f, 1f);
				fireworks[i].transform.position = new Vector2(Random.Range(-5f, 0f), Random.Range(-5f, 0f));
			}
			else
			{
				fireworks[i].transform.localScale = new Vector3(1f, 1f, 1f);
				fireworks[i].transform.position = new Vector2(Random.Range(0f, 5f), Random.Range(-5f, 0f));
			}
			
			fireworks[i].SetActive(true);
			yield return new WaitForSeconds(Random.Range(0.3f, 1.3f));
			++i;
		}
	}
}
