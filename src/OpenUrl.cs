/*
 * Opens the configured url through Application.OpenURL when touched.
 */
using UnityEngine;

public class OpenUrl : MonoBehaviour {

	public string url;

	public void OnTouchEnded(){
		Application.OpenURL (url);
	}

}
