/*
 * Shows the glow at the button's position while touched or hovered, and hides it otherwise.
 */
using UnityEngine;

public class ButtonGlow : MonoBehaviour {

	public GameObject glow;
	
	public void OnTouchBegan()
	{
		glow.transform.position = transform.position;
		glow.SetActive(true);
	}

	public void OnTouchMoved()
	{
		glow.transform.position = transform.position;
		glow.SetActive(true);
	}

	public void OnTouchMovedAway()
	{
		glow.SetActive(false);
	}

	public void OnTouchEnded()
	{
		glow.SetActive(false);
	}
}
