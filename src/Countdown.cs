/*
 * Shows a whole-second countdown in a GUIText and sends a named message to a receiver object once
 * the count reaches zero.
 */
using UnityEngine;

public class Countdown : MonoBehaviour {

	public int startSeconds = 5;
	public GameObject receiverObj;
	public string receiverFunc;

	private float timer;
	private GUIText myGuiText;
	private int counter;
	
	/// <summary>
	/// Each enable resets the counter and the text, but the timer keeps any leftover fraction of a
	/// second.
	/// </summary>
	private void OnEnable()
	{
		counter = startSeconds;
		myGuiText = GetComponent<GUIText>();
		myGuiText.text = counter.ToString();
	}
	
	// Update is called once per frame
	void Update () 
	{
		timer += Time.deltaTime;
		
		if (timer >= 1)
		{
			timer = 0;
			counter -= 1;
			myGuiText.text = counter.ToString();
			
			// The check is <= and the counter keeps falling, so each later second sends the
			// message again while the component stays enabled.
			if (counter <= 0)
			{
				receiverObj.SendMessage(receiverFunc);
			}
		}
		
	}
}
