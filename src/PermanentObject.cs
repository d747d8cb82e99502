/*
 * Keeps its GameObject alive across scene loads by calling DontDestroyOnLoad in Awake.
 */
using UnityEngine;

public class PermanentObject : MonoBehaviour {

	void Awake(){
		DontDestroyOnLoad(gameObject);
	}
}
