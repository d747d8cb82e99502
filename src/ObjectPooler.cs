/*
 * Keeps a list of reusable instances of a prefab. Awake creates pooledAmount instances and pauses
 * the game; a coroutine deactivates them a frame later and sets ready. Callers can set scale,
 * sorting layer and colour, then call ApplySettings to push these onto existing instances and
 * their renderer children. GetPooledObject hands out an inactive instance (for knights, one whose
 * Knight is not active). If there is none, it grows the pool with a new instance set up the same
 * way.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectPooler : MonoBehaviour {

	public GameObject pooledObject;
	public int pooledAmount;
	public bool willGrow = true;
	public bool ready;
	public bool autoIncSortOrder;
	public bool isKnightPooler;

	/// <summary>
	/// Filled only for knight pools, in step with pooledObjects, so index i refers to the same
	/// object in both lists.
	/// </summary>
	List<Knight> knightScripts = new List<Knight>();
	List<GameObject> pooledObjects = new List<GameObject>();

	float objScale = 1.0f;
	string sortLayer;
	/// <summary>
	/// The default Color is all zeros, which equals Color.clear, so clear means no colour override.
	/// </summary>
	Color objColor;

	void Awake(){
		for (int i = 0; i < pooledAmount; i++) {

			GameObject newObj = Instantiate(pooledObject, new Vector3(0,50,0), Quaternion.identity);
			newObj.name = pooledObject.name;
			if(isKnightPooler){
				knightScripts.Add (newObj.GetComponent<Knight>());
			}
			if(autoIncSortOrder){
				// With autoIncSortOrder the instances stack in creation order, sorting order 0, 1,
				// 2, and so on.
				newObj.GetComponent<Renderer>().sortingOrder = i;
			}
			pooledObjects.Add(newObj);

			Settings.gamePaused = true;
			// A coroutine is started per instance, and each one deactivates every pooled object.
			StartCoroutine(DeactivateAll());
		}
	}

	IEnumerator DeactivateAll(){
		// Waits one frame so the new instances stay active for their first frame before being
		// hidden.
		yield return null;
		for(int i = 0 ; i < pooledObjects.Count ; i ++){
			pooledObjects[i].SetActive (false);
		}
		// doNotUnpause keeps the game paused when another part of the game requires it.
		if(!Settings.doNotUnpause){
			Settings.gamePaused = false;
		}
		ready = true;
	}

	public void ApplySettings(){
		foreach(GameObject go in pooledObjects){
			// Scale multiplies the current scale, so each call compounds: with objScale 2, two
			// calls give 4 times the size.
			go.transform.localScale *= objScale;
			if(go.GetComponent<Renderer>()){
				if(sortLayer != null){
					go.GetComponent<Renderer>().sortingLayerName = sortLayer;
				}
				// A colour is applied through a cast to SpriteRenderer, so coloured pools need
				// sprite renderers.
				if(objColor != Color.clear){
					((SpriteRenderer)go.GetComponent<Renderer>()).color = objColor;
				}
			}
			// Children are walked only when there is a layer or colour to set.
			if(sortLayer != null || objColor != Color.clear){
				SetupChildren(go.transform);
			}
		}
	}

	public void SetSortLayer(string sortLayerName){
		sortLayer = sortLayerName;
	}

	public void SetScale(float newScale){
		objScale = newScale;
	}

	public void SetColor(Color newColor){
		objColor = newColor;
	}

	/// <summary>
	/// Recurses depth-first, so every descendant renderer gets the same layer and colour.
	/// </summary>
	void SetupChildren(Transform tr){
		foreach(Transform child in tr){
			if(child.GetComponent<Renderer>()){
				if(sortLayer != null){
					child.GetComponent<Renderer>().sortingLayerName = sortLayer;
				}
				if(objColor != Color.clear){
					((SpriteRenderer)child.GetComponent<Renderer>()).color = objColor;
				}
			}
			SetupChildren(child);
		}
	}

	public GameObject GetPooledObject (){

		for(int i = 0 ; i < pooledObjects.Count ; i ++){
			// A knight whose active flag is set is skipped even when its object is inactive.
			if(isKnightPooler && knightScripts[i].active){
				continue;
			}

			if(!pooledObjects[i].activeInHierarchy){
				// Resets rotation and scale to the prefab values with the pool's scale applied, as
				// ApplySettings and growing give.
				pooledObjects[i].transform.rotation = pooledObject.transform.rotation;
				pooledObjects[i].transform.localScale = pooledObject.transform.localScale * objScale;
				return pooledObjects[i];
			}
		}

		// Growth path: a new instance is built and given the same layer, colour and scale as the
		// rest.
		GameObject newObj = Instantiate(pooledObject);
		newObj.name = pooledObject.name;
		if(isKnightPooler){
			knightScripts.Add (newObj.GetComponent<Knight>());
		}
		if(sortLayer != null){
			if(newObj.GetComponent<Renderer>()){
				newObj.GetComponent<Renderer>().sortingLayerName = sortLayer;
				// Puts the new instance one sorting order above the last pooled one, so it draws
				// on top of it.
				newObj.GetComponent<Renderer>().sortingOrder = pooledObjects[pooledObjects.Count-1].GetComponent<Renderer>().sortingOrder + 1;
				if(objColor != Color.clear){
					((SpriteRenderer)newObj.GetComponent<Renderer>()).color = objColor;
				}
			}
			SetupChildren(newObj.transform);
		}
		newObj.transform.localScale *= objScale;
		// Returned inactive like reused instances; the caller activates it. pooledAmount then
		// tracks the new pool size.
		newObj.SetActive (false);
		pooledObjects.Add (newObj);
		pooledAmount ++;
		return newObj;
	}
}
