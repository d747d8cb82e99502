/*
 * A purchasable upgrade button. Awake turns a literal \n in description into a line break. A tap
 * sends this upgrade upward to ApplyUpgrade when money covers price (100 against 100 is enough),
 * or to ShowInfo otherwise.
 */
using UnityEngine;

public class Upgrade : MonoBehaviour {
	public string description;
	public AudioClip upgSound;
	public bool addArcher;
	public int archerDamage;
	public float archerRange;
	public float archerFireRate;
	public int knightDamage;
	public int maxKnightCount;
	public int knightHealth;

	public int price = 100;

	private void Awake () {
		description = description.Replace ("\\n", "\n");
	}

	public void OnTouchEnded () {
		if (Settings.money >= price) {
			SendMessageUpwards("ApplyUpgrade", this);
		} else {
			SendMessageUpwards("ShowInfo", this);
		}
	}
}
