/*
 * Drives a castle's upgrade panel. Awake gathers the per-kind maximums and stage arrays into lists
 * indexed by UpgTypes, and ShowUpgrades binds a castle. SetupUpgrades then shows, for each kind,
 * the stage picked by castle.upgsPurchased with its price, a grayed look, a lock or nothing.
 * ApplyUpgrade works in two taps: the first tap selects a stage and the second tap on that same
 * stage charges the castle's faction and applies the effect. For Green castles it also moves the
 * apply button, shows the info box with old and new values from ShowInfo, and refreshes the panel.
 */
using UnityEngine;
using System.Collections.Generic;

public class Upgrades : MonoBehaviour
{
	/// <summary>
	/// Highest purchase count at which a kind can still be bought; SetupUpgrades locks the kind
	/// once castle.upgsPurchased goes past it.
	/// </summary>
	public int maxArcherCntUpg = 2;
	public int maxArcherDmgUpg = 1;
	public int maxArcherRngUpg = 3;
	public int maxArcherFireRUpg = 3;
	public int maxKnightDmgUpg = 1;
	public int maxKnightCntUpg = 2;
	public int maxKnightHealthUpg = 2;
	/// <summary>
	/// Built in Awake in UpgTypes order, so index i matches the same kind in upgs and in the UI
	/// arrays.
	/// </summary>
	private List<int> maxUpgs = new List<int>();
	
	/// <summary>
	/// Stages for each kind in purchase order; the castle's purchase count for a kind is the index
	/// of the next stage to offer.
	/// </summary>
	public Upgrade[] archerCntUpgrades;
	public Upgrade[] archerDmgUpgrades;
	public Upgrade[] archerRngUpgrades;
	public Upgrade[] archerFireRUpgrades;
	public Upgrade[] knightDmgUpgrades;
	public Upgrade[] knightCntUpgrades;
	public Upgrade[] knightHealthUpgrades;
	private List<Upgrade[]> upgs = new List<Upgrade[]>();

	/// <summary>
	/// UI objects for each kind, indexed by UpgTypes. SetupUpgrades toggles them to show the
	/// affordable, gray, locked or sold-out state.
	/// </summary>
	public GameObject[] upgObjs;
	public GameObject[] grayObjs;
	public GameObject[] priceBoxes;
	public GameObject[] locks;
	public GameObject applyUpgObj;
	public GameObject infoBox;
	public Transform infoTextPos1;
	public Transform infoTextPos2;
	public GameObject infoText1;
	public GameObject infoText2;

	public AudioSource upgAudioSource;

	public Castle castle = null;
	/// <summary>
	/// Stage picked by a first tap that waits for a second tap to buy it; null when no purchase is
	/// pending.
	/// </summary>
	private Upgrade selectedUpg = null;

	void Awake ()
	{
		maxUpgs.Add(maxArcherCntUpg);
		maxUpgs.Add(maxArcherDmgUpg);
		maxUpgs.Add(maxArcherRngUpg);
		maxUpgs.Add(maxArcherFireRUpg);
		maxUpgs.Add(maxKnightDmgUpg);
		maxUpgs.Add(maxKnightCntUpg);
		maxUpgs.Add(maxKnightHealthUpg);
		
		upgs.Add(archerCntUpgrades);
		upgs.Add(archerDmgUpgrades);
		upgs.Add(archerRngUpgrades);
		upgs.Add(archerFireRUpgrades);
		upgs.Add(knightDmgUpgrades);
		upgs.Add(knightCntUpgrades);
		upgs.Add(knightHealthUpgrades);
	}

	/// <summary>
	/// Clearing the castle makes the next ShowUpgrades treat any castle as new, even the same one,
	/// so the panel is reset and rebuilt after HideUpgrades.
	/// </summary>
	void OnDisable()
	{
		castle = null;
	}
	
	public void ShowUpgrades(Castle cstl)
	{
		gameObject.SetActive(true);

		// Calling this again while already bound to this castle skips the reset, which keeps any
		// pending selection and info box.
		if(castle != cstl)
		{
			applyUpgObj.SetActive(false);

			infoBox.SetActive(false);
			infoText1.SetActive(false);
			infoText2.SetActive(false);

			selectedUpg = null;

			castle = cstl;
			castle.ShowRange();
			
			Setup();
		}
	}

	public void Setup()
	{
		SetupUpgrades();
	}

	public void HideUpgrades()
	{
		if(castle)
		{
			// Removes both the shown range and any upgraded-range preview before the panel closes.
			castle.HideRange();
			castle.HideNextRange();
		}

		gameObject.SetActive(false);
	}
	
	/// <summary>
	/// For each kind, hides every stage and then shows at most the one at the castle's purchase
	/// count. Needs castle to be set.
	/// </summary>
	private void SetupUpgrades()
	{
		for(int i = 0;i < (int)UpgTypes.Count;i++)
		{
			for(int j = 0;j < upgs[i].Length;j++)
			{
				if(upgs[i][j].gameObject.activeSelf)
					upgs[i][j].gameObject.SetActive(false);
			}

			if(castle.upgsPurchased[i] < upgs[i].Length)
			{
				Upgrade upg = upgs[i][castle.upgsPurchased[i]];
				
				// Example: with maxArcherDmgUpg = 1, purchase counts 0 and 1 show a price, while
				// count 2 shows the lock if the array has a third stage.
				if(castle.upgsPurchased[i] <= maxUpgs[i])
				{
					priceBoxes[i].SetActive(true);
					priceBoxes[i].BroadcastMessage("SetNumber", upg.price);
					
					// Affordability is judged against Settings.money.
					if(Settings.money >= upg.price)
					{
						// While a stage is pending, its upgObj stays hidden, because ApplyUpgrade
						// puts the apply button at that object's position.
						if(selectedUpg == upg)
						{
							if(upgObjs[i].activeSelf)
								upgObjs[i].SetActive(false);
						}
						else
							upgObjs[i].SetActive(true);
						grayObjs[i].SetActive(false);
						locks[i].SetActive(false);
					}
					else
					{
						upgObjs[i].SetActive(false);
						grayObjs[i].SetActive(true);
						locks[i].SetActive(false);
					}
					upg.gameObject.SetActive(true);
				}
				else
				{
					upgObjs[i].SetActive(false);
					grayObjs[i].SetActive(false);
					locks[i].SetActive(true);
					priceBoxes[i].SetActive(false);
					
					upg.gameObject.SetActive(false);
				}
			}
			else
			{
				// The kind is used up: the stage at index count-1 is hidden and every marker for
				// the kind is cleared.
				upgs[i][castle.upgsPurchased[i] - 1].gameObject.SetActive(false);
				upgObjs[i].SetActive(false);
				grayObjs[i].SetActive(false);
				locks[i].SetActive(false);
				priceBoxes[i].SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// The kind is taken from the first field that is set, checked in the order addArcher,
	/// archerDamage, archerRange, archerFireRate, knightDamage, maxKnightCount, knightHealth. A
	/// stage with several fields set applies only the first one.
	/// </summary>
	public void ApplyUpgrade(Upgrade upg)
	{
		bool needApplyBtnVisible = false;
		Vector3 applyUpgPos = Vector3.zero;

		// Clears a preview left by an earlier range selection; the range branch may show it again.
		castle.HideNextRange();
		
		if(upg.addArcher)
		{
			if(selectedUpg == upg)
			{
				// Second tap on the same stage: charges the faction the price, applies the effect,
				// clears the pending stage and hides it. The sound plays only when
				// Settings.soundOn is set.
				GameMaster.instance.AddMoney(castle.faction, -upg.price);
				castle.AddArcher();
				
				selectedUpg = null;
				
				upg.gameObject.SetActive(false);
				
				if(Settings.soundOn)
				{
					upgAudioSource.clip = upg.upgSound;
					upgAudioSource.Play();
				}
			}
			else
			{
				// First tap: records where the apply button goes and marks this stage as pending.
				applyUpgPos = upgObjs[(int)UpgTypes.ArcherCnt].transform.position;
				needApplyBtnVisible = true;
				selectedUpg = upg;
			}
		}
		else if(upg.archerDamage > 0)
		{
			if(selectedUpg == upg)
			{
				GameMaster.instance.AddMoney(castle.faction, -upg.price);
				castle.IncreaseArcherDamage(upg.archerDamage);
				
				selectedUpg = null;
				
				upg.gameObject.SetActive(false);
				
				if(Settings.soundOn)
				{
					upgAudioSource.clip = upg.upgSound;
					upgAudioSource.Play();
				}
			}
			else
			{
				applyUpgPos = upgObjs[(int)UpgTypes.ArcherDmg].transform.position;
				needApplyBtnVisible = true;
				selectedUpg = upg;
			}
		}
		else if(upg.archerRange > 0)
		{
			if(selectedUpg == upg)
			{
				GameMaster.instance.AddMoney(castle.faction, -upg.price);
				castle.IncreaseArcherRange(upg.archerRange);
				
				selectedUpg = null;
				
				upg.gameObject.SetActive(false);
				
				if(Settings.soundOn)
				{
					upgAudioSource.clip = upg.upgSound;
					upgAudioSource.Play();
				}
			}
			else
			{
				applyUpgPos = upgObjs[(int)UpgTypes.ArcherRng].transform.position;
				needApplyBtnVisible = true;
				selectedUpg = upg;
				
				// The range preview on selection is shown only for Green castles.
				if(castle.faction == Factions.Green) castle.ShowNextRange(upg.archerRange);
			}
		}
		else if(upg.archerFireRate > 0)
		{
			if(selectedUpg == upg)
			{
				GameMaster.instance.AddMoney(castle.faction, -upg.price);
				castle.IncreaseArcherFireRate(upg.archerFireRate);
				
				selectedUpg = null;
				
				upg.gameObject.SetActive(false);
				
				if(Settings.soundOn)
				{
					upgAudioSource.clip = upg.upgSound;
					upgAudioSource.Play();
				}
			}
			else
			{
				applyUpgPos = upgObjs[(int)UpgTypes.ArcherFireR].transform.position;
				needApplyBtnVisible = true;
				selectedUpg = upg;
			}
		}
		else if(upg.knightDamage > 0)
		{
			if(selectedUpg == upg)
			{
				GameMaster.instance.AddMoney(castle.faction, -upg.price);
				castle.IncreaseKnightDamage(upg.knightDamage);
				
				selectedUpg = null;
				
				upg.gameObject.SetActive(false);
				
				if(Settings.soundOn)
				{
					upgAudioSource.clip = upg.upgSound;
					upgAudioSource.Play();
				}
			}
			else
			{
				applyUpgPos = upgObjs[(int)UpgTypes.KnightDmg].transform.position;
				needApplyBtnVisible = true;
				selectedUpg = upg;
			}
		}
		else if(upg.maxKnightCount > 0)
		{
			if(selectedUpg == upg)
			{
				GameMaster.instance.AddMoney(castle.faction, -upg.price);
				castle.IncreaseKnightCount(upg.maxKnightCount);
				
				selectedUpg = null;
				
				upg.gameObject.SetActive(false);
				
				if(Settings.soundOn)
				{
					upgAudioSource.clip = upg.upgSound;
					upgAudioSource.Play();
				}
			}
			else
			{
				applyUpgPos = upgObjs[(int)UpgTypes.KnightCnt].transform.position;
				needApplyBtnVisible = true;
				selectedUpg = upg;
			}
		}
		else if(upg.knightHealth > 0)
		{
			if(selectedUpg == upg)
			{
				GameMaster.instance.AddMoney(castle.faction, -upg.price);
				castle.IncreaseKnightHealth(upg.knightHealth);
				
				selectedUpg = null;
				
				upg.gameObject.SetActive(false);
				
				if(Settings.soundOn)
				{
					upgAudioSource.clip = upg.upgSound;
					upgAudioSource.Play();
				}
			}
			else
			{
				applyUpgPos = upgObjs[(int)UpgTypes.KnightHealth].transform.position;
				needApplyBtnVisible = true;
				selectedUpg = upg;
			}
		}
		
		// Panel updates happen only for Green castles; for other factions, selections and
		// purchases change state without touching the UI.
		if(castle.faction == Factions.Green)
		{
			applyUpgObj.SetActive(needApplyBtnVisible);
			applyUpgObj.transform.position = applyUpgPos;

			// ShowInfo receives selectedUpg itself, so its reset block does nothing here.
			if(needApplyBtnVisible) ShowInfo(selectedUpg);
			else HideInfo();
			
			// Refreshes the markers for the new selection and the new money total.
			Setup();
		}
	}

	/// <summary>
	/// Offsets from the panel's position for the info box, one for each quadrant.
	/// </summary>
	private Vector3 infoPosTopL = new Vector3(-3f, +1.8f, 0);
	private Vector3 infoPosTopR = new Vector3(+3f, +1.8f, 0);
	private Vector3 infoPosBottomL = new Vector3(-3.4f, -1.2f, 0);
	private Vector3 infoPosBottomR = new Vector3(+3.4f, -1.2f, 0);

	/// <summary>
	/// Works out the castle's current value and the value after buying the stage, places the info
	/// box and fills both texts.
	/// </summary>
	public void ShowInfo(Upgrade upg)
	{
		castle.HideNextRange();

		Vector3 pos = castle.transform.position;

		float valNew = 0f;
		float valOld = 0f;

		// Tapping a different stage while the apply button is up hides the button. If a stage was
		// selected, the selection is cleared and highlights refresh.
		if(applyUpgObj.activeSelf && (selectedUpg != upg))
		{
			applyUpgObj.SetActive(false);
			if(selectedUpg != null)
			{
				selectedUpg = null;
				Setup();
			}
		}
		
		if(upg.addArcher)
		{
			// Example: a castle with 3 archers shows "From 3 to 4".
			valOld = castle.archers.Count;
			valNew = valOld + 1;
		}
		else if(upg.archerDamage > 0)
		{
			valOld = castle.archerDamage;
			valNew = valOld + (float)upg.archerDamage;
		}
		else if(upg.archerRange > 0)
		{
			valOld = castle.archerRange;
			valNew = valOld + upg.archerRange;
			
			// Shows the preview again after the HideNextRange at the top; this happens for any
			// faction.
			castle.ShowNextRange(upg.archerRange);
		}
		else if(upg.archerFireRate > 0)
		{
			valOld = castle.archerFireRate;
			valNew = valOld + upg.archerFireRate;
		}
		else if(upg.knightDamage > 0)
		{
			valOld = castle.knightDamage;
			valNew = valOld + upg.knightDamage;
		}
		else if(upg.maxKnightCount > 0)
		{
			valOld = castle.maxKnightCount;
			valNew = valOld + upg.maxKnightCount;
		}
		else if(upg.knightHealth > 0)
		{
			valOld = castle.knightMaxHealth;
			valNew = valOld + upg.knightHealth;
		}

		// The box goes in the quadrant opposite the castle. Example: a castle at (-2, 1) has x <=
		// 0 and y >= 0, so it uses the bottom-right offset (+3.4, -1.2).
		if(pos.x <= 0)
		{
			if(pos.y >= 0)
				infoBox.transform.position = transform.position + infoPosBottomR;
			else
				infoBox.transform.position = transform.position + infoPosTopR;
		}
		else
		{
			if(pos.y >= 0)
				infoBox.transform.position = transform.position + infoPosBottomL;
			else
				infoBox.transform.position = transform.position + infoPosTopL;
		}
		
		infoBox.SetActive(true);

		// GUIText is placed in viewport coordinates (0 to 1), so the world-space anchors are
		// converted first.
		infoText1.transform.position = Camera.main.WorldToViewportPoint(infoTextPos1.position);
		infoText1.SetActive(true);
		infoText1.GetComponent<GUIText>().text = upg.description;
		
		infoText2.transform.position = Camera.main.WorldToViewportPoint(infoTextPos2.position);
		infoText2.SetActive(true);
		// Rich-text tags bold both values and colour the new one.
		infoText2.GetComponent<GUIText>().text = "From <b>" + valOld + "</b> to <b><color=#ffef00>" + valNew + "</color></b>";
	}
	
	/// <summary>
	/// Also removes any range preview along with the box and texts.
	/// </summary>
	public void HideInfo()
	{
		infoBox.SetActive(false);
		infoText1.SetActive(false);
		infoText2.SetActive(false);

		castle.HideNextRange();
	}
}
