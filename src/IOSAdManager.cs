/*
 * Holds two prefab references set in the Inspector and has no behaviour of its own.
 */
using UnityEngine;

public class IOSAdManager : MonoBehaviour {
	
	public GameObject iAdsPrefab;
	public GameObject googleAdsPrefab;
}
