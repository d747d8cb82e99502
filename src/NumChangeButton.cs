/*
 * A plus or minus button that edits a number shown in a GUIText, within minNum..maxNum. When
 * paired with relativeNum, one of two modes applies. Normally the sum of the two numbers must stay
 * within maxNum, and CheckRelativeNum lowers the other number to make room. With useRelMaxNum,
 * Update instead caps this number at the other number plus maxNumOffset.
 */
using UnityEngine;

public class NumChangeButton : MonoBehaviour {

	public GUIText numText;
	public NumChangeButton relativeNum;
	public int changeAmount = 1;
	public int maxNum = 15;
	public int minNum = 2;
	public bool useRelMaxNum;
	public int maxNumOffset = -1;

	int num;

	void Start () {
		int.TryParse(numText.text, out num);
	}
	
	public void OnTouchEnded(){
		// The value is reread from the text on each touch, so edits by other buttons are seen.
		// Text that doesn't parse leaves everything unchanged.
		if(int.TryParse(numText.text, out num)){
			num += changeAmount;
			
			// The sign of changeAmount picks which bound applies. A step that would leave the
			// range is ignored.
			if(changeAmount > 0){
				if(num <= maxNum){
					if(relativeNum && !useRelMaxNum){
						CheckRelativeNum();
					}else{
						numText.text = num.ToString();
					}
				}
			}else{
				if(num >= minNum){
					if(relativeNum && !useRelMaxNum){
						CheckRelativeNum();
					}else{
						numText.text = num.ToString();
					}
				}
			}
		}
	}

	/// <summary>
	/// Example with maxNum 15: this becomes 9 while the other shows 7, a sum of 16. If the other is
	/// above its own minNum it drops to 6 and this shows 9. Otherwise neither text changes.
	/// </summary>
	public void CheckRelativeNum(){
		int relNum = 0;
		int.TryParse(relativeNum.numText.text, out relNum);
		int temp =  num + relNum;
		if(temp > maxNum && relNum > relativeNum.minNum){
			relativeNum.numText.text = (relNum - 1).ToString();
			numText.text = num.ToString();
		}else if(temp <= maxNum){
			numText.text = num.ToString();
		}
	}

	
	void Update () {
		if(useRelMaxNum){
			int relNum = 0;
			int.TryParse(relativeNum.numText.text, out relNum);
			// The on-screen text is the source of truth, as another button may have changed it.
			int.TryParse(numText.text, out num);
			// Lowers by one per frame: with the other at 5 and offset -1 the cap is 4, so a 6
			// becomes 5 and then 4 on the next frame.
			if(num > relNum + maxNumOffset){
				num --;
				numText.text = num.ToString();
			}
		}
	}
}
