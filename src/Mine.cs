/*
 * A mine that pays money to its owning faction through GameMaster and shows a flag for that
 * faction. Captured switches the owner and replaces the flag.
 */
using UnityEngine;

public class Mine : MonoBehaviour {

	public Factions faction;
	public int knightCount = 50;
	public int generationRate = 1;

	public GameObject[] flags;

	public float collRadius;

	float timer;

	GameObject flag;
	
	void Update(){
		timer += Time.deltaTime;
		// Pays generationRate every 1/generationRate seconds, that is generationRate squared per
		// second: a rate of 2 pays 2 every 0.5 s, or 4 per second. Resetting the timer to 0 drops
		// any overshoot.
		if(timer >= 1f/generationRate){
			timer = 0;
			GameMaster.instance.AddMoney(faction, generationRate);
		}
	}

	public void Captured(Factions fac){
		faction = fac;
		ChangeFlag ();
	}

	void ChangeFlag(){
		if(flag){
			Destroy(flag);
		}
		// The flag prefab is chosen by the enum's integer value, so the flags array must follow
		// the Factions order.
		flag = Instantiate(flags[(int)faction], transform.position, Quaternion.identity);
		flag.transform.parent = transform;
		flag.transform.localScale = Vector3.one;
		flag.SetActive (true);
		
	}

}
