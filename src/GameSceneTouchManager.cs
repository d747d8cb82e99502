/*
 * Turns touches into two gestures. A drag that starts on a Green castle draws an arrow: releasing
 * it over another castle with a clear path sends a knight stream there, and releasing it on the
 * same castle opens the upgrades panel. A drag that starts anywhere else off the UI layer draws a
 * cut line, which severs any Green knight streams it crosses. Update passes the Began, Moved and
 * Ended phase of each touch to TouchAction while the game is not paused. All touches share the
 * arrow, start and cutLine fields, and whether arrow or cutLine exists decides which gesture the
 * later phases continue.
 */
using UnityEngine;

public class GameSceneTouchManager : MonoBehaviour {
	
	public GameObject arrowPrefab;
	public GameObject cutLinePrefab;
	public GameObject highlight;
	public GameObject blockedHighlight;
	public GameObject cutSound;	
	public LayerMask hitLayers;
	public LayerMask obstacleLayers;
	public GameObject infoBox;
	public GameObject upgradesObj;	
	Upgrades upgrades;	
	public float upgOffsetX;
	public float upgOffsetTop;
	public float upgOffsetBottom;	
	public GameObject castleSelectedSound;

	GameObject arrow;	
	Transform arrowLine;	
	Transform arrowTip;
	
	/// <summary>
	/// Turns a drag length in world units into the line sprite's local Y scale; a 5-unit drag gives
	/// 5 * 0.3915001, about 1.96.
	/// </summary>
	float scaleMultiplier = 0.3915001f;
	
	/// <summary>
	/// The castle the current arrow drag began on; target is set only on a release over a different
	/// castle.
	/// </summary>
	GameObject start;	
	GameObject target;
	
	/// <summary>
	/// The cut line for the current swipe; it is destroyed when a new swipe starts or the touch
	/// ends.
	/// </summary>
	public GameObject cutLine;	
	Vector2 cutStartPos;
	
	Animator highlightAnim;	
	Animator blockedHighlightAnim;
	
	/// <summary>
	/// World-space screen corners, cached once in Start and used to keep the upgrades panel on
	/// screen.
	/// </summary>
	Vector2 bottomLeft;
	Vector2 topRight;
	/// <summary>
	/// Margins from the top and bottom of the screen; inside them the panel is moved to the other
	/// side of the castle.
	/// </summary>
	float minOffsetTop = 1.92f;
	float minOffsetBottom = 1.4f;
	
	void Start() {
		bottomLeft = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
		topRight = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, 0));
		highlightAnim = highlight.GetComponent<Animator>();
		blockedHighlightAnim = blockedHighlight.GetComponent<Animator>();
		// Unparenting lets the highlights be placed anywhere in world space, free of their
		// parent's transform.
		highlight.transform.parent = null;
		blockedHighlight.transform.parent = null;
		
		upgrades = upgradesObj.GetComponent<Upgrades>();	
	}
	
	void EnableHighlight(Vector3 pos) {
		highlightAnim.enabled = true;
		highlight.transform.position = pos;
		highlight.SetActive(true);
	}
	
	void EnableBlockedHighlight(Vector3 pos) {
		blockedHighlightAnim.enabled = true;
		blockedHighlight.transform.position = pos;
		blockedHighlight.SetActive(true);
		// Hiding the normal highlight keeps only one of the two highlights visible on a castle.
		DisableHighlight();
	}
	
	void DisableHighlight() {
		highlightAnim.enabled = false;
		highlight.SetActive(false);
	}
	
	void DisableBlockedHighlight() {
		blockedHighlightAnim.enabled = false;
		blockedHighlight.SetActive(false);
	}
	
	/// <summary>
	/// Handles one phase of one touch; pos is in screen pixels and is turned into a world point or
	/// ray through the main camera.
	/// </summary>
	void TouchAction(TouchPhase phase, Vector2 pos) {
		if(phase == TouchPhase.Began) {
			Ray ray = Camera.main.ScreenPointToRay(pos);
			RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, hitLayers);
		    if(hit.collider != null && hit.transform.tag == "Castle" && hit.transform.GetComponent<Castle>().faction == Factions.Green) {
				// Tapping the selected castle again while its panel is open keeps the panel and
				// skips making an arrow; tapping a different castle closes the panel.
				if(start == hit.transform.gameObject && upgradesObj.activeSelf) {
					return;
				}else if(start != hit.transform.gameObject) {
					upgrades.HideUpgrades();
				}
				
				start = hit.transform.gameObject;
				// Only one arrow exists at a time, so the old one is destroyed before a new one is
				// created.
				if(arrow != null) {
					Destroy(arrow);
				}
				
				arrow = Instantiate(arrowPrefab, start.transform.position, Quaternion.identity);		
				arrowLine = arrow.transform.Find("line");
				arrowTip = arrow.transform.Find("Tip");
				
				EnableHighlight(start.transform.position);
				if(Settings.talkOn) {
					castleSelectedSound.SetActive(true);
				}
			} else if(hit.collider == null || hit.transform.gameObject.layer != LayerMask.NameToLayer("UI")) {
				upgrades.HideUpgrades();
				if(cutLine != null) {
					Destroy(cutLine);
				}
				
				cutStartPos = Camera.main.ScreenToWorldPoint(pos);
				cutLine = Instantiate(cutLinePrefab, cutStartPos, Quaternion.identity);	
			}
		}
		if(phase == TouchPhase.Moved) {	
			if(arrow != null) {		
				Vector2 touchPos = Camera.main.ScreenToWorldPoint(pos);
				
				Vector2 diff = (touchPos) - (Vector2)start.transform.position;			
				float dist = diff.magnitude;
				diff = diff.normalized;
				
				// The angle from up, signed by x, makes the arrow point at the finger; dragging
				// straight right gives diff (1,0), an angle of 90 with sign +1, and a Z rotation
				// of -90.
				float sign = (diff.x < 0f) ? -1.0f : 1.0f;
				float angle = Vector2.Angle(Vector2.up, diff) * sign;
				
				arrow.transform.eulerAngles = new Vector3(0, 0, -angle);
				arrowTip.position = (Vector2)start.transform.position + dist * diff;
				
				arrowLine.transform.localScale = new Vector3(arrowLine.transform.localScale.x, dist * scaleMultiplier, arrowLine.transform.localScale.z);
				
				Ray ray = Camera.main.ScreenPointToRay(pos);
				RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, hitLayers);
				// Over empty space both highlights are cleared; over the start castle or over
				// something that isn't a castle they stay as they were.
				if(hit.collider != null) {
					if(hit.transform.tag == "Castle" && hit.transform.gameObject != start) {
						
						Vector2 vector = (Vector2)(start.transform.position - hit.transform.position);
						// The castle under the finger is highlighted when no obstacle lies between
						// it and the start castle, and shows the blocked highlight otherwise.
						RaycastHit2D raycastHit = Physics2D.Raycast(hit.transform.position, vector, vector.magnitude, obstacleLayers);
				
						if(!raycastHit){
							EnableHighlight(hit.transform.position);
							DisableBlockedHighlight();
						} else {
							EnableBlockedHighlight(hit.transform.position);
						}
					}
				} else {
					DisableHighlight();
					DisableBlockedHighlight();
				}
			} else if(cutLine != null) {
				Vector2 touchPos = Camera.main.ScreenToWorldPoint(pos);
				
				Vector2 diff = (touchPos) - cutStartPos;			
				float dist = diff.magnitude;
				diff = diff.normalized;
				
				// The cut line is rotated and stretched the same way as the arrow, but it has no
				// tip.
				float sign = (diff.x < 0f) ? -1.0f : 1.0f;
				float angle = Vector2.Angle(Vector2.up, diff) * sign;
				
				cutLine.transform.eulerAngles = new Vector3(0, 0, -angle);
				cutLine.transform.localScale = new Vector3(cutLine.transform.localScale.x, dist * scaleMultiplier, cutLine.transform.localScale.z);	
			}		
		}
		if(phase == TouchPhase.Ended) {
			if(arrow != null) {
				Ray ray = Camera.main.ScreenPointToRay(pos);
				RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction, Mathf.Infinity, hitLayers);
	
				// The release counts only over a castle, and the start castle must still be Green.
				if(hit.collider != null 
				&& hit.transform.tag == "Castle" 
				&&  start.GetComponent<Castle>().faction == Factions.Green) {
					
					if(hit.transform.gameObject != start) {
						target = hit.transform.gameObject;
						Vector2 vector = (Vector2)(target.transform.position - start.transform.position);
						float magnitude = vector.magnitude;
						// This check uses the layer named "Obstacle" instead of obstacleLayers and
						// casts from start toward target; when it hits, infoBox appears at the
						// blocking point and no stream is made.
						RaycastHit2D raycastHit = Physics2D.Raycast(start.transform.position, vector.normalized, magnitude, 1 << LayerMask.NameToLayer("Obstacle"));
				
						if(raycastHit.collider == null) {
							start.GetComponent<Castle>().CreateKnightStream(target);
						} else {
							Instantiate(infoBox, raycastHit.point, Quaternion.identity);
						}
					} 
					else if(!start.GetComponent<Castle>().isGoldMine) {
						// The panel goes 1.9 above the castle; near the bottom it moves up another
						// 2.4, to 4.3 above; near the top it drops 4.58, to 2.68 below. It is then
						// clamped by the upg offsets.
						Vector3 pos1 = (start.transform.position + new Vector3(0,1.9f,0));
						if(pos1.y < bottomLeft.y + minOffsetBottom) {
							pos1 += new Vector3(0,2.4f, 0);
						} else if(pos1.y > topRight.y - minOffsetTop) {
							pos1 -= new Vector3(0,4.58f,0);
						}
						
						upgradesObj.transform.position = new Vector3(Mathf.Clamp(pos1.x, bottomLeft.x + upgOffsetX, topRight.x - upgOffsetX), Mathf.Clamp(pos1.y, bottomLeft.y + upgOffsetBottom, topRight.y - upgOffsetTop), upgradesObj.transform.position.z);
						upgrades.ShowUpgrades(start.GetComponent<Castle>());
					}
					
				}
				
				// The arrow and both highlights are cleared on every release, whether or not a
				// stream was sent.
				Destroy(arrow);	
				DisableHighlight();		
				DisableBlockedHighlight();
			} else if(cutLine != null) {
				Vector2 touchPos = Camera.main.ScreenToWorldPoint(pos);
				Vector2 diff = (touchPos) - cutStartPos;			
				float dist = diff.magnitude;
				
				// RaycastAll uses the default layers along the swipe, and each Green stream it
				// crosses is cut at the hit point by its owning castle.
				RaycastHit2D[] raycastHits = Physics2D.RaycastAll(cutStartPos, diff.normalized, dist);
				
				// The cut sound plays once per swipe, however many streams are cut.
				bool soundPlayed = false;
				foreach(RaycastHit2D hit in raycastHits) {
					if(hit.transform.tag == "Stream" && hit.transform.GetComponent<KnightStream>().faction == Factions.Green) {					
						hit.transform.GetComponent<KnightStream>().castle.CutKnightStreamFromPoint(hit.transform.gameObject, hit.point);
						
						if(!soundPlayed && Settings.soundOn) {
							Instantiate(cutSound, Vector3.zero, Quaternion.identity);
							soundPlayed = true;
						}
					}
				}
				Destroy(cutLine);	
			}	
		}
	}
	
	/// <summary>
	/// Stationary and Canceled touch phases are not passed on.
	/// </summary>
	void Update() {
		if(!Settings.gamePaused) {
			for(int i = 0; i<Input.touchCount;i++){
		        if(Input.GetTouch(i).phase.Equals (TouchPhase.Began)){
		           TouchAction(TouchPhase.Began, Input.GetTouch(i).position);
		        } 
			    else if(Input.GetTouch(i).phase.Equals (TouchPhase.Moved)){
			        TouchAction(TouchPhase.Moved, Input.GetTouch(i).position);
		        }
			    else if(Input.GetTouch(i).phase.Equals (TouchPhase.Ended)){
			        TouchAction(TouchPhase.Ended, Input.GetTouch(i).position);
				}
			}
		}
	}
}
