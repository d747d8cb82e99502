/*
 * Pushes inspector values into the sibling DisplayNumber at Start, setting its sort order first,
 * then drawing one number or a number/number pair.
 */
using UnityEngine;

public class SetNumber : MonoBehaviour {
	public int number;
	public bool isNumSlashNum;
	public int secondNumber;
	public int sortOrder = 16;

	private void Start () {
		DisplayNumber displayNumber = GetComponent<DisplayNumber> ();
		displayNumber.sortOrder = sortOrder;
		if (isNumSlashNum) {
			displayNumber.SetNumberSlashNumber (number, secondNumber);
		} else {
			displayNumber.SetNumber(number);
		}
	}
}
