/*
 * Turns touch input into messages sent to the 2D collider under each finger. Every frame, each
 * touch is raycast against hitLayers, and the object hit receives OnTouchBegan, OnTouchMoved or
 * OnTouchEnded. lastTouch remembers the object last dragged over, so that object can be sent
 * OnTouchMovedAway when the finger leaves it. Receivers without a matching handler are ignored.
 */
using UnityEngine;

public class TouchManager : MonoBehaviour {
	public LayerMask hitLayers;
	/// <summary>
	/// One field is shared by all fingers, so two moving touches on different objects switch it
	/// between their targets.
	/// </summary>
	private Transform lastTouch;

	private void TouchAction (TouchPhase phase, Vector2 pos) {
		if (phase == TouchPhase.Began) {
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(pos.x, pos.y, 0));
			// Casts at most 20 units along the camera ray from the touch point.
			RaycastHit2D hit = Physics2D.Raycast (ray.origin, ray.direction, 20, hitLayers);
			if (hit.collider != null) {
				hit.transform.SendMessage ("OnTouchBegan", SendMessageOptions.DontRequireReceiver);
			}
		} else if (phase == TouchPhase.Moved) {
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(pos.x, pos.y, 0));
			RaycastHit2D hit = Physics2D.Raycast (ray.origin, ray.direction, 20, hitLayers);
			if (hit.collider != null) {
				if (lastTouch != null && lastTouch != hit.transform) {
					lastTouch.SendMessage ("OnTouchMovedAway", SendMessageOptions.DontRequireReceiver);
				}
				lastTouch = hit.transform;
				hit.transform.SendMessage ("OnTouchMoved", SendMessageOptions.DontRequireReceiver);
			} else {
				if (lastTouch != null) {
					lastTouch.SendMessage ("OnTouchMovedAway", SendMessageOptions.DontRequireReceiver);
					lastTouch = null;
				}
			}
		} else if (phase == TouchPhase.Ended) {
			Ray ray = Camera.main.ScreenPointToRay(new Vector3(pos.x, pos.y, 0));
			RaycastHit2D hit = Physics2D.Raycast (ray.origin, ray.direction, 20, hitLayers);
			if (hit.collider != null) {
				hit.transform.SendMessage ("OnTouchEnded", SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	private void Update () {
		// Stationary and Canceled touches are not forwarded.
		for (int i = 0; i < Input.touchCount; i++) {
			if (Input.GetTouch (i).phase.Equals (TouchPhase.Began)) {
				TouchAction (TouchPhase.Began, Input.GetTouch(i).position);
			} else if (Input.GetTouch (i).phase.Equals (TouchPhase.Moved)) {
				TouchAction (TouchPhase.Moved, Input.GetTouch(i).position);
			} else if (Input.GetTouch (i).phase.Equals (TouchPhase.Ended)) {
				TouchAction (TouchPhase.Ended, Input.GetTouch(i).position);
			}
		}
	}
}
