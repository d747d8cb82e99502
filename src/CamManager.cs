/*
 * Tags this camera MainCamera when no object in the scene carries that tag.
 */
using UnityEngine;

public class CamManager : MonoBehaviour {
    void Awake()
    {
        if (GameObject.FindGameObjectsWithTag("MainCamera").Length == 0)//no MainCam in Scene
            this.tag = "MainCamera";
    }
}
