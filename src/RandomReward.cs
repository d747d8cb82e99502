/*
 * Shows a slot-machine style reward. Awake creates one GUIText display per digit of maxNumber.
 * Each enable rolls a reward and splits it into digits. Update ticks every unlocked digit each
 * changeTime and, after stopTime, locks the digits one by one from the ones place upward as each
 * reaches its target. Locking the last digit adds the reward to Settings.adMoney, saves it, and
 * shows the gold and sound objects.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomReward : MonoBehaviour {

	public GameObject displayPrefab;
	public Transform numPos;
	public int maxNumber = 99;
	public int minNumber = 1;
	public float stopTime = 2.0f;
	public float changeTime = 0.1f;
	public float numWidth = 0.25f;
	public GameObject addGoldObj;
	public GameObject rewardSound;

	int rewardAmount;

	float timer;
	float stopTimer;
	int maxFirstNum;
	int lastNumId;
	int currNum;

	List<GUIText> displays = new List<GUIText>();
	List<bool> numbersSet = new List<bool>();
	List<int> numAsList = new List<int>();

	AudioSource audioS;

	void Awake () {
		audioS = GetComponent<AudioSource>();
		List<int> maxNumAsList = IntToList(maxNumber);
		// Centres the digits on this object: for 99 there are 2 digits, so numPos shifts left by
		// numWidth/2.
		numPos.position = transform.position - Vector3.right*((maxNumAsList.Count-1)*numWidth/2);
		// The leading digit of maxNumber caps how far the leftmost display may count.
		maxFirstNum = maxNumAsList[maxNumAsList.Count-1];
		// Creation runs from the highest index down, so displays[0] is the rightmost (ones) digit
		// and displays[lastNumId] is the leftmost. This matches the least-significant-first order
		// of the digit lists.
		for(int i = maxNumAsList.Count-1 ; i >= 0 ; i --){
			GameObject go = Instantiate(displayPrefab, numPos.position + Vector3.right*(numWidth*i), Quaternion.identity);
			go.transform.parent = transform;
			displays.Add(go.GetComponent<GUIText>());
		}
		lastNumId = displays.Count-1;
	}

	void OnEnable(){
		AdManager.instance.RequestBanner();
		currNum = 0;
		if(Settings.rewardReceived){
			// The first reward is drawn from the upper half: for maxNumber 99 that is 49 to 99.
			// The +1 includes maxNumber, because the integer Range excludes its maximum.
			rewardAmount = Random.Range (minNumber, maxNumber+1);
		}else{
			rewardAmount = Random.Range(maxNumber/2, maxNumber+1);
		}
		numAsList = new List<int>();
		List<int> newNumAsList = IntToList(rewardAmount);
		List<int> maxNumAsList = IntToList(maxNumber);
		// A shorter number is padded with leading zeros so it fills every display.
		if(newNumAsList.Count < maxNumAsList.Count){
			// Digits are least significant first, so appending zeros adds leading zeros: 7 with
			// maximum 99 becomes [7, 0].
			numAsList.AddRange(newNumAsList);
			while(numAsList.Count < maxNumAsList.Count){
				numAsList.Add (0);
			}
		}else{
			numAsList = newNumAsList;
		}



		numbersSet = new List<bool>();
		// The leftmost display starts at 0 and the others at a random 1 to 9. numbersSet gets one
		// entry per display.
		displays[lastNumId].text = 0.ToString();
		numbersSet.Add (false);
		for(int i = 0 ; i < maxNumAsList.Count-1 ; i ++){ 
			displays[i].text = Random.Range(1,10).ToString();
			numbersSet.Add(false);
		}
	}
	
	void Update () {
		stopTimer += Time.deltaTime;
		timer += Time.deltaTime;
		if(timer >= changeTime){
			timer = 0;
			for(int i = 0 ; i < displays.Count ; i ++){
				int num = 0;
				int.TryParse(displays[i].text, out num);
				if(!numbersSet[i]){
					// Lower digits wrap from 9 to 0, and the leftmost wraps after maxFirstNum.
					if((i < lastNumId && num < 9) || (i == lastNumId && num < maxFirstNum)){
						displays[i].text = (num+1).ToString();
					}else{
						displays[i].text = 0.ToString();
					}
					// num is the value before this tick. A match therefore locks the display back
					// to the target, but only for the digit whose turn currNum marks. Resetting
					// stopTimer makes each next digit spin for at least stopTime more.
					if(stopTimer >= stopTime && (num == numAsList[i]) && currNum == i){
						displays[i].text = numAsList[i].ToString();
						numbersSet[i] = true;
						stopTimer = 0;
						currNum ++;
						if(i == lastNumId){
							Settings.adMoney += rewardAmount;
							SaveManager.SaveAdMoney();

							Settings.rewardReceived = true;
							Settings.rewardTimes ++;
							SaveManager.RewardReceived();

							addGoldObj.SetActive(true);
							// The amount is passed by SendMessage to the DisplayNumber child of
							// addGoldObj.
							addGoldObj.transform.Find ("DisplayNumber").SendMessage("SetNumber", rewardAmount);
							rewardSound.SetActive(true);
						}
						if(Settings.soundOn){
							audioS.pitch = .5f;
							audioS.Play();
						}
					}else if(Settings.soundOn){
						audioS.pitch = 1.5f;
						audioS.Play();
					}
				}
			}
		}
	}

	/// <summary>
	/// Returns digits least significant first, and the do-while turns 0 into [0]: 120 gives [0, 2,
	/// 1].
	/// </summary>
	List<int> IntToList(int n){
		int num = n;
		List<int> numList = new List<int>();
		do{
			numList.Add (num%10);
			num/=10;
		}while(num > 0);
		return numList;
	}
}
