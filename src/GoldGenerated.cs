/*
 * Shows only the child for num: num 1 turns on numbers[0], and a num outside 1..Length hides them
 * all.
 */
using UnityEngine;

public class GoldGenerated : MonoBehaviour {
	
	public GameObject[] numbers;
	
	public void ChooseNumber(int num) {
		for(int i=0; i<numbers.Length; i++) {
			if(i+1 == num) {
				numbers[i].SetActive(true);
			} else {
				numbers[i].SetActive(false);
			}
		}
	}
}
