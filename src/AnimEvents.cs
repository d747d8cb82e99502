/*
 * Holds targets for animation events. Some forward a message through SendMessage to one of two
 * inspector-set receivers, skipping a missing receiver. Others destroy or deactivate this object,
 * activate a list of objects, or set a random Animator integer. The Animator is fetched in Start.
 */
using UnityEngine;
using System.Collections;

// Animation events, deactivation, random
public class AnimEvents : MonoBehaviour {

	public GameObject receiverObj;
	public string receiverFunc;
	public GameObject receiverObj2;
	public string receiverFunc2;

	public GameObject[] objsToActivate;

	private Animator anim;

	private void Start () {

		anim = GetComponent<Animator>();
	}
	
	public void SetDisplayNumber(int num){
		if(receiverObj){
			receiverObj.SendMessage("SetNumber", num);
		}
	}

	public void DestroyMe(){
		anim.enabled = false;
		Destroy(gameObject);
	}

	public void DeactivateMe() {
		gameObject.SetActive(false);
	}

	public void DeactivateMeNextFrame() {
		StartCoroutine(DeactivateNow());
	}

	IEnumerator DeactivateNow() {
		// Yielding null resumes on the next frame, so the object deactivates one frame after the
		// event.
		yield return null;
		DeactivateMe();
	}

	public void RandomAnim() {
		// The integer Random.Range excludes its upper bound, so the value is 0 to 3.
		anim.SetInteger("Random", Random.Range(0,4));
	}

	public void CallFunction(){
		if(receiverObj){
			receiverObj.SendMessage(receiverFunc);
		}
	}

	public void CallFunction2(){
		if(receiverObj2){
			receiverObj2.SendMessage(receiverFunc2);
		}
	}

	public void ActivateObjects() {
		foreach(GameObject go in objsToActivate) {
			go.SetActive(true);
		}
	}

	public void UpdateNextLevelMoney() {
		receiverObj.SendMessage("SetNumber", Settings.adMoney);
	}
}
