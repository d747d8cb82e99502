using UnityEngine;

// Only one per scene.
public class AlwaysOnlyOne : MonoBehaviour {

	void Awake () {
		// Counts this object too, so a newly loaded copy destroys itself and the first one
		// survives.
		if (GameObject.FindGameObjectsWithTag ("Permanent").Length > 1) {
			Destroy (gameObject); 	
		}
	}
}
