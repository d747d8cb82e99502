/*
 * Hides its own object at startup when GameMaster lists no castles for the chosen faction.
 */
using UnityEngine;

public class DisableIfNoFaction : MonoBehaviour {

	public Factions faction;

	// Use this for initialization
	void Awake () 
	{
		if(GameMaster.instance.GetFactionCastles(faction).Count == 0)
		{
			gameObject.SetActive(false);
		}
	}
}
