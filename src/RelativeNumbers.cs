/*
 * Keeps this button's number plus relativeNum's number within this button's maxNum. One over-limit
 * call lowers one of them by one.
 */
using UnityEngine;

public class RelativeNumbers : MonoBehaviour {

	public NumChangeButton relativeNum;
	NumChangeButton thisNum;

	void Start () {
		thisNum = GetComponent<NumChangeButton> ();
	}

	public void CheckNumbers(){
		
		int num = 0;
		int.TryParse(thisNum.numText.text, out num);
		int relNum = 0;
		int.TryParse(relativeNum.numText.text, out relNum);
		int temp = num+relNum;

		// Example with maxNum 15, this 10 and the other 7: the sum is 17. The other drops to 6 if
		// it is above its minNum, otherwise this drops to 9.
		if(temp > thisNum.maxNum){
			if(relNum > relativeNum.minNum){
				relativeNum.numText.text = (relNum-1).ToString();
			}else{
				thisNum.numText.text = (num-1).ToString();
			}
		}
	}


}
