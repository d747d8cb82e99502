/*
 * Moves the object from start to target, covering speed of the path per second, so 0.5 takes two
 * seconds; it stops while paused, and with loop set it jumps back once it reaches target.
 */
using UnityEngine;

public class LerpTo : MonoBehaviour {
	
	public Transform start;
	public Transform target;
	public bool loop;
	float lerpDist = 0;
	public float speed = 1;
	
	void Update() {
		if(!Settings.gamePaused) {
			lerpDist = Mathf.Clamp01(lerpDist + Time.deltaTime * speed);
			transform.position = Vector3.Lerp(start.position, target.position, lerpDist);
			
			if(loop && transform.position == target.position) {
				lerpDist = 0;
			}
		}
	}
}
