/*
 * Holds each knight's health, damage and two-part health bar, and is driven by animation events
 * that KnightAnimEvents sends upwards. HitEnemy plays the hit sound, and when its stream faces an
 * enemy stream and damageOn is set, it has the target castle apply damage to that stream.
 * ShowHealthBar sizes the green bar by health over the castle's maximum and hides both bars after
 * a delay.
 */
using UnityEngine;

public class Knight : MonoBehaviour {
	
	public Animator anim;
	public KnightStream knightStream;

	public GameObject greenBar;
	public float greenBarNormalPosX;
	public GameObject redBar;
	public bool active;
	public float lastInvokeTime;
	
	
	public int health = 2;
	public int damage = 1;
	public float invokeTime = 2f;
	public GameObject sound;
	public bool damageOn = true;	
	public SpriteRenderer spriteRenderer;
	/// <summary>
	/// The green bar's full-health X scale, captured on the first ShowHealthBar; 0 means it hasn't
	/// been captured yet.
	/// </summary>
	float origScale;
	
	void OnEnable() {
		// Damage is turned back on each time the object is enabled again.
		damageOn = true;
	}
	
	public void Deactivate() {
		gameObject.SetActive(false);
		// active ends up true only if the knight is still in its stream's knights list.
		if(knightStream.knights.Contains(this)) {
			active = true;
		} else {
			active = false;
		}
	}
	
	public void HitEnemy() {		
		sound.SetActive(true);
		if(knightStream.enemyStream != null && damageOn) {
			knightStream.targetCastle.HitKnight(knightStream.enemyStream, 0, damage, knightStream.faction);
		}
	}
	
	public void SetupHealthBar() {
		// A Y rotation of 0 mirrors the green bar and moves it onto the red bar; otherwise its
		// normal rotation and X offset are restored.
		if(transform.localEulerAngles.y == 0) {
			greenBar.transform.localEulerAngles = new Vector3(0, 180, 0);
			greenBar.transform.position = redBar.transform.position;
		} else {
			greenBar.transform.localEulerAngles = Vector3.zero;
			greenBar.transform.localPosition = new Vector2(greenBarNormalPosX, greenBar.transform.localPosition.y);
		}			
		
		active = true;
	}
	
	public void ShowHealthBar(float hideTime) {
		if(origScale == 0) {
			origScale = greenBar.transform.localScale.x;
		}			
		// Float division keeps fractions: health 1 of a maximum of 2 with origScale 0.8 gives 0.4,
		// where integer division would give 0.
		greenBar.transform.localScale = new Vector3(origScale * ((float)health/(float)knightStream.castle.GetKnightMaxHealth()), greenBar.transform.localScale.y, greenBar.transform.localScale.z);		
		greenBar.SetActive(true);
		redBar.SetActive(true);
		
		lastInvokeTime = Time.time;
		// An earlier timer is cancelled, so only the most recent call hides the bar.
		CancelInvoke("HideHealthBar");
		Invoke("HideHealthBar", hideTime);
	}
	
	public void HideHealthBar() {
		greenBar.SetActive(false);
		redBar.SetActive(false);
	}
}
