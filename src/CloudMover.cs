using UnityEngine;

/// <summary>
/// Moves right each frame and wraps by 30 units once x reaches 15, so a cloud at 15 jumps to -15.
/// </summary>
public class CloudMover : MonoBehaviour {

	public float speed = 0.75f;
	
	// Update is called once per frame
	void Update () {
		if(this.transform.position.x < 15f){
			// Speed is applied per frame, not scaled by deltaTime, so drift speed follows frame
			// rate.
			this.transform.position += speed * Vector3.right;
		}else{
			this.transform.position -= 30 * Vector3.right;
		}
	}
}
