/*
 * Pins the object to a screen corner or edge at Start by converting that pixel to world space 10
 * units in front of the main camera and adding the inspector offset.
 */
using UnityEngine;

public class SetPosition : MonoBehaviour {
	public enum Positions {topLeft, top, topRight, left, middle, right, downLeft, down, downRight};
	public Positions pos;
	public float xOffset;
	public float yOffset;

	private void Start () {
		switch (pos) {
		case Positions.topLeft:
			transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (0, Screen.height, 10)) + new Vector3 (xOffset, yOffset, 0);
			break;
		case Positions.topRight:
			transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width, Screen.height, 10)) + new Vector3 (xOffset, yOffset, 0);
			break;
		case Positions.right:
			// Screen.height/2f picks the vertical middle, for example 540 on a 1080-pixel-high
			// screen.
			transform.position = Camera.main.ScreenToWorldPoint (new Vector3 (Screen.width, Screen.height/2f, 10)) + new Vector3 (xOffset, yOffset, 0);
			break;
		}
	}
}
