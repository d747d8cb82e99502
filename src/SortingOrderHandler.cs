/*
 * Gives sprites a draw order based on their height, so lower objects draw over higher ones. Start
 * computes the order once, either for this sprite alone or, with relativeOrder, for every child
 * sprite on the chosen layer. Non-static objects repeat the single-sprite case in LateUpdate each
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class SortingOrderHandler : MonoBehaviour {
	public bool isStatic = true;
	public bool setupOnStart = true;
	public bool relativeOrder;
	public string sortLayer = "SceneObject";
	private List<SpriteRenderer> renderers = new List<SpriteRenderer> ();
	public string[] exceptions;
	private Transform groundContact;
	private SpriteRenderer spriteRenderer;
	public bool usePivotPos;
	private int sortLayerId;

	private void Start () {
		sortLayerId = SortingLayer.NameToID (sortLayer);
		spriteRenderer = GetComponent<SpriteRenderer> ();
		if (transform.Find ("GroundContact") != null) {
			groundContact = transform.Find ("GroundContact");
		}
		if (setupOnStart) {
			if (relativeOrder) {
				SetupSortingOrder (GetComponentsInChildren<SpriteRenderer> (true));
			} else {
				if (groundContact != null) {
					// Scales y by -1000 and truncates, so y = 1.25 gives -1250 and y = -0.5 gives
					// 500. GroundContact takes precedence over the pivot, which takes precedence
					// over the sprite's bottom edge.
					spriteRenderer.sortingOrder = (int)(groundContact.position.y * -1000);
				} else if (usePivotPos) {
					spriteRenderer.sortingOrder = (int)(transform.position.y * -1000);
				} else {
					spriteRenderer.sortingOrder = (int)(spriteRenderer.bounds.min.y * -1000);
				}
			}
		}
		// Static objects switch the component off, so LateUpdate stops running after this first
		// sort.
		if (isStatic) {
			enabled = false;
		}
	}

	public void SetupSortingOrder (SpriteRenderer[] srList) {
		foreach (SpriteRenderer sr in srList) {
			bool skipObj = false;
			foreach (string exc in exceptions) {
				if (exc == sr.name) {
					skipObj = true;
					break;
				}
			}
			if (skipObj) {
				continue;
			}
			if (sr.sortingLayerID == sortLayerId) {
				bool added = false;
				// Keeps renderers ordered by each sprite's order before the height offset is
				// added.
				for (int i = 0; i < renderers.Count; i++) {
					if (sr.sortingOrder <= renderers[i].sortingOrder) {
						renderers.Insert(i, sr);
						added = true;
						break;
					}
				}
				if (!added) {
					renderers.Add(sr);
				}
				// Adds the offset to the child's own order, so relative layering is kept: orders 2
				// and 5 with a GroundContact at y = 0.3 become -298 and -295.
				if (groundContact != null) {
					sr.sortingOrder += (int)(groundContact.position.y * -1000);
				} else {
					sr.sortingOrder += (int)(sr.bounds.min.y * -1000);
				}
			}
		}
	}

	public void RemoveObjectFromList (GameObject obj) {
		SpriteRenderer[] rends = obj.GetComponentsInChildren<SpriteRenderer> (true);
		foreach (SpriteRenderer rend in rends) {
			renderers.Remove(rend);
		}
	}

	private void LateUpdate () {
		if (isStatic) {
			return;
		}
		if (groundContact != null) {
			spriteRenderer.sortingOrder = (int)(groundContact.position.y * -1000);
		} else if (usePivotPos) {
			spriteRenderer.sortingOrder = (int)(transform.position.y * -1000);
		} else {
			spriteRenderer.sortingOrder = (int)(spriteRenderer.bounds.min.y * -1000);
		}
	}
}
