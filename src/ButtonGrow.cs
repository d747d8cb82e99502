/*
 * Enlarges the button while it is touched and restores its size when the touch leaves or ends.
 * Scaling always starts from the size captured in Awake, so repeated moves with multiplier 1.2
 * give 1.2, not 1.44.
 */
using UnityEngine;

public class ButtonGrow : MonoBehaviour {

	public float scaleMultiplier;
	Vector3 normalScale;

	void Awake () {
		normalScale = transform.localScale;
	}

	public void OnTouchBegan()
	{
		transform.localScale = normalScale * scaleMultiplier;
	}

	public void OnTouchMoved()
	{
		transform.localScale = normalScale * scaleMultiplier;
	}

	public void OnTouchMovedAway()
	{
		transform.localScale = normalScale;
	}

	public void OnTouchEnded()
	{
		transform.localScale = normalScale;
	}
}
