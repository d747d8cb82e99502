/*
 * Scales the font by screen height against 640, so size 20 becomes 40 on a screen 1280 pixels
 * tall, and can place the text at a world object's viewport position.
 */
using UnityEngine;

[RequireComponent(typeof(GUIText))]
public class GuiTextHandler : MonoBehaviour {
	
	public Transform thisObjPos;
	
	void Start () {
		float height = 640.0f;
		GetComponent<GUIText>().fontSize = (int)(GetComponent<GUIText>().fontSize * (Screen.height / height));	
		if(thisObjPos != null) {
			transform.position = Camera.main.WorldToViewportPoint(thisObjPos.position);
		}
	}
}
