/*
 * On touch release, deactivates every object in the configured array.
 */
using UnityEngine;

public class DeactivateObjsOnClick : MonoBehaviour {
	public GameObject[] objsToDeactivate;
	
	void OnTouchEnded () {
		for(int i=0; i<objsToDeactivate.Length; i++){
			objsToDeactivate[i].SetActive(false);
		}
	}
}
