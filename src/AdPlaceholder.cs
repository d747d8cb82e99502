/*
 * Keeps this object as a full-width strip anchored at the screen's bottom-left corner. It is 90
 * screen pixels tall when isTablet is set and 32 otherwise, with pixels converted to world units
 * through the orthographic camera. The layout is recomputed every frame.
 */
using UnityEngine;

// Ad placeholder for not having ad ready.
public class AdPlaceholder : MonoBehaviour {

	public bool isTablet = true;

	private void Start () {
		SetupAdPlaceholder();
	}
	
	public void SetupAdPlaceholder(){
		transform.position = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 10));

		float worldScreenHeight = Camera.main.orthographicSize * 2.0f;
		float worldScreenWidth = worldScreenHeight / Screen.height * Screen.width;
		float pixelHeight = worldScreenHeight / Screen.height;

		if(isTablet){
			transform.localScale = new Vector3(worldScreenWidth, pixelHeight*90.0f, 1.0f);
		} else {
			transform.localScale = new Vector3(worldScreenWidth, pixelHeight*32.0f, 1.0f);
		}
	}

	private void Update () {
		SetupAdPlaceholder();
	}
}
