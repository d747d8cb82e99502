/*
 * Steps through tutorial pages on a scroll animation. NextTutorial closes the scroll and advances
 * tutId, loading MainMenu after the last page. Animation events then call AnimEventTriggered:
 * after closing, it reopens the scroll and hides the old page; after opening, it shows the current
 * page and the OK button.
 */
using UnityEngine;

public class Tutorial : MonoBehaviour {
	public GameObject hand;
	public GameObject okButton;
	public GameObject[] tutObjs;
	private int tutId;
	private Animator anim;
	private LerpTo lerpTo;

	private void Start () {
		anim = GetComponent<Animator> ();
	}
	
	public void AnimEventTriggered () {
		if (anim.GetBool ("Close")) {
			OpenScroll ();
			if (tutId > 0) {
				tutObjs [tutId - 1].SetActive (false);
			}
			okButton.SetActive (false);
		} else {
			tutObjs[tutId].SetActive(true);
			okButton.SetActive(true);
		}
	}

	private void OpenScroll () {
		anim.SetBool ("Open", true);
		anim.SetBool ("Close", false);
	}

	private void CloseScroll () {
		anim.SetBool ("Open", false);
		anim.SetBool ("Close", true);
	}

	public void NextTutorial () {
		CloseScroll ();
		tutId++;
		if (tutObjs.Length <= tutId) {
			Application.LoadLevel ("MainMenu");
		}
	}
}
