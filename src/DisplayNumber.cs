/*
 * Draws integers as rows of digit sprites made as child objects, either as a single number or as
 * two numbers around a slash. Digit objects are reused where they exist, created when more are
 * needed and destroyed when fewer are, so repeated calls only swap sprites. SetNumber also shifts
 * this object's own position so the row stays centred, while the slash form keeps the slash at
 * this object's position.
 */
using UnityEngine;
using System.Collections.Generic;

public class DisplayNumber : MonoBehaviour {
	public int number;
	public int secondNumber;
	public Sprite[] numbers;
	public float numberScale = 1f;
	public float numberW = 0.32f;
	public bool minusInsteadZero = true;
	public Sprite minus;
	public Sprite slash;
	/// <summary>
	/// Index 0 holds the first number's digit objects and index 1 the second's, units digit first
	/// in each.
	/// </summary>
	List<List<GameObject>> sprites = new List<List<GameObject>>() { new List<GameObject>(), new List<GameObject>() };
	public string sortLayerName = "GUI";
	public int sortOrder = 1;

	/// <summary>
	/// Splits n into decimal digits, least significant first; 307 gives [7,0,3], and the do-while
	/// makes 0 give [0] so zero still gets one digit.
	/// </summary>
	private List<int> IntToList(int n)
	{
		int nCopy = n;
		List<int> result = new List<int>();
		do
		{
			result.Add(nCopy%10);
			nCopy/= 10;
		}
		while(nCopy > 0);
		return result;
	}

	public void SetNumber(int num){
		number = num;
		List<int> numberList = IntToList(num);

		// Removes surplus digits from the end and moves this object half a digit width left for
		// each one, undoing the centring shift.
		for(int j=sprites[0].Count-numberList.Count; j>0; j--)
		{
			Destroy(sprites[0][sprites[0].Count - 1]);
			sprites[0].RemoveAt(sprites[0].Count - 1);
			transform.position -= new Vector3(numberW/2*numberScale, 0, 0);
		}

		for(int k=0; k<numberList.Count; k++){
			if(k < sprites[0].Count)
			{
				// With minusInsteadZero, a value of zero shows as the minus sprite instead of the
				// 0 digit.
				if (minusInsteadZero && number == 0)
				{
					sprites[0][k].GetComponent<SpriteRenderer>().sprite = minus;
				}
				else
				{
					sprites[0][k].GetComponent<SpriteRenderer>().sprite = numbers[numberList[k]];
				}
			}
			else
			{
				GameObject go = new GameObject("sprite" + k);
				go.transform.parent = transform;
				// Each new digit sits k widths left of this object, which then moves half a width
				// right; building three digits from nothing leaves them at +1, 0 and -1 widths
				// around the starting spot.
				go.transform.position = transform.position + new Vector3(-numberW*numberScale*k, 0.0f, 0.0f);
				if (k > 0) {
					transform.position += new Vector3(numberW/2*numberScale, 0, 0);
				}
				SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
				if (minusInsteadZero && number == 0)
				{
					spriteRenderer.sprite = minus;
				} 
				else
				{
					spriteRenderer.sprite = numbers[numberList[k]];	
				}
				
				spriteRenderer.sortingLayerName = sortLayerName;
				spriteRenderer.sortingOrder = sortOrder;
				sprites[0].Add(go);
			}
			sprites[0][k].transform.localScale = new Vector3(numberScale, numberScale, numberScale);
		}
	}
	
	public void NextNumber(){
		SetNumber(number+1);
	}
	
	public void PrevNumber(){
		SetNumber(number-1);
	}

	/// <summary>
	/// Lays the first number out leftward from the slash and the second rightward from it, so both
	/// groups sit on either side of this object's position.
	/// </summary>
	public void SetNumberSlashNumber(int firstNum, int secondNum)
	{
		number = firstNum;
		secondNumber = secondNum;

		for (int i = 0; i < 2; i++)
		{
			List<int> numberList = new List<int>();
			if (i == 0)
			{
				numberList = IntToList(firstNum);
			}
			else
			{
				numberList = IntToList(secondNum);
			}
			
			// Surplus digits are dropped without moving this object, unlike in SetNumber.
			for(int j=sprites[i].Count-numberList.Count; j>0; j--)
			{
				Destroy(sprites[i][sprites[i].Count - 1]);
				sprites[i].RemoveAt(sprites[i].Count - 1);
			}
	
			for(int k=0; k<numberList.Count; k++){
				if(k < sprites[i].Count)
				{
					// Each group shows minus sprites when its own number is zero.
					if (minusInsteadZero && (i == 0 ? number : secondNumber) == 0)
					{
						sprites[i][k].GetComponent<SpriteRenderer>().sprite = minus;
					}
					else
					{
						sprites[i][k].GetComponent<SpriteRenderer>().sprite = numbers[numberList[k]];
					}
				}
				else
				{
					GameObject go = new GameObject("sprite" + k);
					go.transform.parent = transform;
					if (i == 0)
					{
						// The first number's units digit sits one width left of the slash, and
						// each higher digit one more width further left.
						go.transform.position = transform.position + new Vector3(-numberW*numberScale*k -numberW*numberScale, 0.0f, 0.0f);
					}
					SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
					if (minusInsteadZero && (i == 0 ? number : secondNumber) == 0)
					{
						spriteRenderer.sprite = minus;
					} 
					else
					{
						spriteRenderer.sprite = numbers[numberList[k]];	
					}
					
					spriteRenderer.sortingLayerName = sortLayerName;
					spriteRenderer.sortingOrder = sortOrder;
					sprites[i].Add(go);
				}
				if (i == 1)
				{
					// Second number's units digit lands at the far right, e.g. 3 digits put
					// k=0 at +3 widths; reused digits move too when the length changes.
					sprites[i][k].transform.position = transform.position + new Vector3(numberW*numberScale*(numberList.Count-k), 0.0f, 0.0f);
				}
				sprites[i][k].transform.localScale = new Vector3(numberScale, numberScale, numberScale);
			}
		}

		// The slash object is made on the first call only.
		if (transform.Find("Slash") != null)
		{
			return;
		}
		GameObject gobj = new GameObject("Slash");
		SpriteRenderer spriteR = gobj.AddComponent<SpriteRenderer>();
		spriteR.sprite = slash;
		
		spriteR.sortingLayerName = sortLayerName;
		spriteR.sortingOrder = sortOrder;
		gobj.transform.parent = transform;
		gobj.transform.position = transform.position;
		gobj.transform.localScale = new Vector3(numberScale, numberScale, numberScale);
	}
}
