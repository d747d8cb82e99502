/*
 * On touch release, sends the configured message name to the receiver object.
 */
using UnityEngine;

public class CallFuncOnClick : MonoBehaviour {

	public GameObject receiverObj;
	public string receiverFunc;
	
	public void OnTouchEnded()
	{
		receiverObj.SendMessage(receiverFunc);
	}
}
