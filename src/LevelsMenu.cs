/*
 * Builds a paged grid of level buttons once at start and slides the whole menu one screen width
 * per page turn. Start makes pageCount empty page objects and fills each with rowCnt rows of
 * btnsOnRowCnt buttons, numbered in sequence across pages. Page n is placed n screen widths to the
 * right, and each page is parented to this object. ChangePage moves the target position, the page
 * index and the arrows. Update then lerps this object toward the target.
 */
using UnityEngine;
using System.Collections.Generic;

public class LevelsMenu : MonoBehaviour {

	public Transform spawnPos;
	public GameObject levelButton;
	public GameObject nextPageArrow;
	public GameObject prevPageArrow;
	public GameObject buyFullVersion;
	public int btnsOnRowCnt = 8;
	public int rowCnt = 5;
	public float btnW = 1f;
	public float btnH = 0.75f;
	private float extraOffsetY = 0.2f;
	private float offset = 0.2f;

	private bool changingPage;
	private float screenW;
	private float lerpDist;
	private List<GameObject> pages = new List<GameObject>();
	private Vector3 targetPos = Vector3.zero;
	private Vector3 startPos = Vector2.zero;
	private int page = 1;
	private float speed = 3f;
	private int pageCount = 3;

	void Start(){

		for(int p = 0 ; p < pageCount ; p ++){
			pages.Add(new GameObject("Page" + p));
		}

		screenW = Vector3.Distance(Camera.main.ScreenToWorldPoint(new Vector3(0,0,0)), Camera.main.ScreenToWorldPoint(new Vector3(Screen.width,0,0)));
		// Sizes a row to about 70% of the screen width: for a 10-unit-wide view with 8 buttons,
		// scale is 10*0.7/8 = 0.875, so the default button becomes 0.875 by 0.656.
		float scale = (screenW * 0.7f) / btnsOnRowCnt; 
		btnW *= scale;
		btnH *= scale;
		// Places the top-left button so the grid is centred. The top row sits two row heights
		// above the middle, so with 5 rows the middle row lands at y = extraOffsetY. With the
		// default width of 1, the row's centre works out to x = 0.
		spawnPos.position = new Vector3(-((btnsOnRowCnt/2f) * (btnW + offset)) + offset/2 + scale/2, 2*(btnH + offset) + extraOffsetY, 0);
		// num carries on across pages: with 8 by 5 buttons, page 0 holds levels 1 to 40, page 1
		// holds 41 to 80 and page 2 holds 81 to 120.
		int num = 1;
		for(int n = 0 ; n < pages.Count ; n ++){
			for(int r = 0 ; r < rowCnt ; r ++){
				for(int i = 0 ; i < btnsOnRowCnt ; i ++){
					GameObject obj = Instantiate(levelButton , spawnPos.position + new Vector3((btnW+offset)*i ,-(btnH+offset)*r , 0), Quaternion.identity);
					DisplayNumber displayNumber = obj.transform.Find("DisplayNumber").GetComponent<DisplayNumber>();
					displayNumber.transform.parent = null;
					displayNumber.transform.parent = obj.transform;
					LevelButton s = obj.GetComponent<LevelButton>();
					s.levelNumber = num;
					s.buyFullVersion = buyFullVersion;
					obj.transform.parent = pages[n].transform;
					num ++;
				}
			}
			// The page is moved after its buttons are parented, so they shift with it to the
			// page's screen-width slot.
			pages[n].transform.position = new Vector3(n * screenW, 0, 0);
			pages[n].transform.parent = transform;
		}
		nextPageArrow.SetActive(true);
		prevPageArrow.SetActive(false);
	}

	public void ChangePage(bool forward){
		// page is 1-based and stays within 1..pages.Count, so a turn past either end does nothing.
		if(forward && page < pages.Count){
			lerpDist = 0;
			// The slide starts from the current position but moves the previous target by one
			// screen width. A press during a slide therefore still ends exactly on a page
			// boundary.
			startPos = transform.position;
			targetPos = targetPos - Vector3.right * screenW;
			page ++;
			changingPage = true;
			prevPageArrow.SetActive(true);
			if(page == pages.Count){
				nextPageArrow.SetActive(false);
			}
		}else if(!forward && page > 1){
			lerpDist = 0;
			startPos = transform.position;
			targetPos = targetPos + Vector3.right * screenW;
			page --;
			changingPage = true;
			nextPageArrow.SetActive(true);
			if(page == 1){
				prevPageArrow.SetActive(false);
			}
		}
	}

	void Update(){
		if(changingPage){
			// Clamp01 makes lerpDist reach exactly 1, which the equality check below depends on.
			// At speed 3 a turn takes about a third of a second.
			lerpDist = Mathf.Clamp01(lerpDist + Time.deltaTime * speed);
			transform.position = Vector3.Lerp(startPos, targetPos, lerpDist);
			if(lerpDist == 1f){
				changingPage = false;
			}
		}
	}

}
