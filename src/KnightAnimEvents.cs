/*
 * Relays animation events to the Knight above it through SendMessageUpwards; DeactivateMeNextFrame
 * waits one frame in a coroutine before deactivating.
 */
using UnityEngine;
using System.Collections;

public class KnightAnimEvents : MonoBehaviour {
	
	public void DeactivateKnight() {
		SendMessageUpwards("Deactivate");
	}
	
	public void DeactivateMeNextFrame() {
		StartCoroutine(DeactivateNow());
	}
	
	IEnumerator DeactivateNow() {
		yield return null;
		DeactivateKnight();
	}
	
	public void HitEnemyKnight() {
		SendMessageUpwards("HitEnemy");
	}
}
